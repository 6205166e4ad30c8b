/*
 * Holds one output format profile for display (texts, icon, index and type) together with a
 * quality value, and estimates the target file size for that quality. Setting Quality recalculates
 * the estimate from the current movie list. It averages the movies' frame rates, counts 16:9 items
 * against 4:3 items, takes the highest audio channel count, and picks a frame rate from a fixed
 * table with GetOptimalFramerate. The interop BitrateCalculator then supplies the minimum and
 * maximum sizes. EstimateSize and IconName raise change notifications; the other properties do
 * not.
 */
using System.ComponentModel;
using System.Linq;
using Common.Logging.Classes;

namespace MovieShrinkBurn.Classes
{
    public class FormatProfile : INotifyPropertyChanged   
    {
        private double m_Quality;
        private bool m_IsQualitySet;
        public FormatProfile(string originalText, string translatedText, string iconName, int profileIndex, double quality, MovieStudio.Interop.Profile.Profile.ProfileTypeEnum profileType, bool isQualitySet = true)
        {
            m_Quality = quality;
            m_IsQualitySet = isQualitySet;
            m_OriginalText = originalText;
            m_TranslatedText = translatedText;
            m_ProfileIndex = profileIndex;
            m_ProfileType = profileType;
            m_IconName = iconName;
            // icons for dark theme are named the same but suffixed with '_dark'
            m_IconNameOriginal = iconName;
            // The dark icon name gets "_dark" inserted before the last dot, so "profile.png"
            // becomes "profile_dark.png"; both names are stored so that updateIcon can switch
            // between them.
            int lastIndex = m_IconName.LastIndexOf('.');
            m_IconNameDark = m_IconName.Insert(lastIndex, "_dark");
        }
		
        public double Quality
        {
            get { return m_Quality; }
            set
            {
                // No notification is raised for Quality itself; the recalculation updates
                // EstimateSize, which does notify.
                m_Quality = value;
                
                //Update the estimated target size what is shown in the QualitySlider
                CalculateEstimateSize(AppInfo.Instance.MSBObject.Format);                
            }
        }
        public string QualityLabel
        {
            get
            {
                return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.ContentPage.Quality", "Quality");
            }
        }
        public bool IsQualitySet
        {
            get { return m_IsQualitySet; }
            set { m_IsQualitySet = value; }
        }
        public string TranslatedText
        {
            get { return m_TranslatedText; }
        }
        public string OriginalText
        {
            get { return m_OriginalText; }
        }
        public string IconName
        {
            get { return m_IconName; }
        }
        public int ProfileIndex
        {
            get { return m_ProfileIndex; }
        }
        public MovieStudio.Interop.Profile.Profile.ProfileTypeEnum ProfileType
        {
            get { return m_ProfileType; }
        }

      	private long m_EstimateSize;
        public long EstimateSize
        {
            get { return m_EstimateSize; }
            set
            {
                m_EstimateSize = value;
                OnPropertyChanged("EstimateSize");
            }
        }

        public string EstimateSizeLabel
        {
            get
            {
                return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.FormatProfile.EstimateSizeLabel", "Estimated target size:");
            }
        }

        public void CalculateEstimateSize(MovieStudio.Interop.Profile.MediaFormat format)
        {
            // No estimate is computed for the DVD/Blu-ray category, so EstimateSize keeps its
            // previous value.
            if (AppInfo.Instance.MSBObject.Category == Enumerations.Categories.Category.msb_DVD_BluRay)
                return;

            int nNo169 = 0;
            int nNo43 = 0;
            bool useFormat169 = false;
            double fAvgWidth = 0;
            double fAvgFrameRate = 0;
            int nMaxAudioCount = 0;
            int count = 0;
            long estimatedTotalSize = 0;

            //Look over all MovieItems to get the average value
            foreach (MovieItem movieItem in AppInfo.Instance.MSBObject.MovieItemList)
            {
                if (movieItem != null)
                {
                    // Items are counted by aspect ratio; a tie later favours 16:9.
                    if (movieItem.Is169)
                        nNo169++;
                    else
                        nNo43++;

                    double pixelAspect = (double)(movieItem.PixelAspectNum * movieItem.Height) / (double)(movieItem.PixelAspectDen * movieItem.Width);
                    fAvgWidth += movieItem.Width * pixelAspect / movieItem.Height;
                    // Each frame rate is the numerator over the denominator, so 30000/1001 gives
                    // about 29.97; the values are summed here and divided by count below.
                    fAvgFrameRate += (double)movieItem.FrameRateNum/ (double)movieItem.FrameRateDen;
                    if (MovieStudio.Interop.Moviestudio.Instance.GetFeatures().EnableMultiChannelEncoding)
                    {
                        // Only applies when multi-channel encoding is enabled: it keeps the
                        // largest channel count seen, capped at 6; otherwise nMaxAudioCount stays
                        // 0.
                        nMaxAudioCount = System.Math.Min(6, System.Math.Max(nMaxAudioCount, movieItem.AudioChannelCount));
                    }
                    count++;
                }
            }

            if (nNo169 >= nNo43)
                useFormat169 = true;
            else
                useFormat169 = false;

            fAvgWidth /= count;
            fAvgFrameRate /= count;

            int useFrameRateNum;
            int useFrameRateDen;

            // An fMinDelta of -1 disables the distance limit, so one table entry is always chosen.
            GetOptimalFramerate(fAvgFrameRate, -1, out useFrameRateNum, out useFrameRateDen);

            using (MovieStudio.Interop.Profile.Profile profile = format.GetProfile(m_ProfileIndex))
            {
                //For now, select the aspect ratio 
                MovieStudio.Interop.Profile.VideoAspect aspect;
                using (MovieStudio.Interop.Profile.Video video = profile.Video)
                using (MovieStudio.Interop.Profile.VideoAspect aspect16x9 = video.Aspect169)
                {
                    // The 16:9 aspect is used when 16:9 items are the majority and the profile has
                    // one; otherwise 4:3 is used if present, with 16:9 as the fallback. The probe
                    // objects are disposed by their using blocks, while the chosen aspect is read
                    // from the video property again and disposed explicitly after the calculator
                    // has finished.
                    if (useFormat169 && aspect16x9 != null)
                        aspect = video.Aspect169;
                    else
                    {
                        using (MovieStudio.Interop.Profile.VideoAspect aspect4x3 = video.Aspect43)
                        {
                            if (aspect4x3 != null)
                                aspect = video.Aspect43;
                            else
                                aspect = video.Aspect169;
                        }
                    }
                }
                using (MovieStudio.Interop.Profile.Audio audio = profile.Audio)
                using (MovieStudio.Interop.Profile.BitrateCalculator calculator = new MovieStudio.Interop.Profile.BitrateCalculator(aspect, audio, AppInfo.Instance.CompleteDuration, useFrameRateNum, useFrameRateDen, nMaxAudioCount))
                {
                    // Quality interpolates between the calculator's sizes, so 0 gives MinSize and
                    // 1 gives MaxSize. For example, with MinSize 100, MaxSize 500 and Quality 0.5,
                    // fsize is 300, rounding keeps 300, and the estimate is 300 × 1024 × 1024 =
                    // 314572800.
                    double fsize = calculator.MinSize + (calculator.MaxSize - calculator.MinSize) * Quality;
                    estimatedTotalSize = (long)(0.5 + fsize) * 1024 * 1024;
                    // A zero result becomes 1, so a computed estimate is never zero.
                    if (estimatedTotalSize == 0)
                        estimatedTotalSize = 1;
                }

                aspect.Dispose();
            }
            EstimateSize = estimatedTotalSize;
        }

        /// <summary>
        /// Chooses the table entry whose numerator/denominator quotient lies nearest to the given
        /// value; when fMinDelta is positive, entries farther away than fMinDelta are skipped. For
        /// an input of 0.04 the nearest quotient is 1/25, so it returns 1 and 25. If no entry
        /// qualified, it returns false along with the first entry's values.
        /// </summary>
        public static bool GetOptimalFramerate(double fAverageTimePerFrame, double fMinDelta, out int nFrameRateNum, out int nFrameRateDen)
        {
            //Framerates numerator and denominator
            int[] nNum = { 1001, 1001, 1, 1 };
            int[] nDen = { 24000, 30000, 25, 24 };

            int nUseIndex = 0;
            double fBestDistance = 999999;
            bool bValueUsed = false;

            for (int i = 0; i < nNum.Length; i++)
            {
                //Fratrate unter mindeltafarmrate are not allowed
                double fTmpDistance = System.Math.Abs(fAverageTimePerFrame - ((double)nNum[i] / (double)nDen[i]));

                if (fMinDelta > 0 && fTmpDistance > fMinDelta)
                    continue;

                if (fTmpDistance < fBestDistance)
                {
                    fBestDistance = fTmpDistance;
                    nUseIndex = i;
                    bValueUsed = true;
                }
            }

            nFrameRateNum = nNum[nUseIndex];
            nFrameRateDen = nDen[nUseIndex];

            return bValueUsed;
        }

        private readonly string m_IconNameDark;
        private readonly string m_IconNameOriginal;

        private string m_IconName;
        private readonly int m_ProfileIndex;
        private readonly MovieStudio.Interop.Profile.Profile.ProfileTypeEnum m_ProfileType;



        private readonly string m_OriginalText;
        private readonly string m_TranslatedText;  

        //change the icon to _dark icon
        public void updateIcon(bool isSelected)
        {
           // Switches between the two names built in the constructor and notifies so that bound
           // images reload.
           if(isSelected)
               m_IconName = m_IconNameDark;
           else
               m_IconName = m_IconNameOriginal;           

           OnPropertyChanged("IconName");
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                // Unlike BaseBindingItem, this creates a new event-args object for every
                // notification.
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
