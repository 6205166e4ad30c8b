using System;
using System.Collections.ObjectModel;

namespace MovieShrinkBurn.Classes
{
    /// <summary>
    /// Tells how well the movies, with the menu of the chosen theme, fit a DVD of each size and a
    /// Blu-ray at 720p or 1080p. The result has the scale of FormatProfile.Quality: the room the
    /// disc leaves for them, placed between the minimum and maximum size that the disc format's
    /// profile gives for their duration (the BitrateCalculator rules of
    /// FormatProfile.CalculateEstimateSize). 0 means they do not fit even at the lowest bitrate,
    /// 1 that they fit at the highest.
    /// </summary>
    public class DiscQualityCalculator : IDisposable
    {
        /// <summary>
        /// Usable megabytes (1024 * 1024 bytes, the unit of BitrateCalculator) of each medium,
        /// after 3 % for the disc structures.
        /// </summary>
        private const double DVD_SINGLE_LAYER_MB = 4.7e9 / 1048576.0 * 0.97;
        private const double DVD_DOUBLE_LAYER_MB = 8.5e9 / 1048576.0 * 0.97;
        private const double BLURAY_SINGLE_LAYER_MB = 25.0e9 / 1048576.0 * 0.97;

        /// <summary>
        /// As in the DVD and Blu-ray projects, a menu page shows three movies; each page is
        /// encoded as a clip of this length.
        /// </summary>
        private const int MENU_ITEMS_PER_PAGE = 3;
        private const double MENU_PAGE_SECONDS = 30.0;

        private ObservableCollection<MovieItem> m_Movies;
        private double m_Duration = 0;
        private MovieStudio.Interop.Profile.MediaFormat m_DvdFormat = null;
        private MovieStudio.Interop.Profile.MediaFormat m_BlurayFormat = null;

        /// <summary>
        /// The disc title is shown on the menu pages and adds no page of its own, so the size
        /// depends on the movies and on whether a theme gives the disc a menu.
        /// </summary>
        public DiscQualityCalculator(ObservableCollection<MovieItem> movies, ThemeItem menuTheme, string discTitle)
        {
            m_Movies = movies;

            foreach (MovieItem movie in m_Movies)
            {
                m_Duration += movie.Duration;
            }
            if (menuTheme != null)
            {
                int menuPages = (m_Movies.Count + MENU_ITEMS_PER_PAGE - 1) / MENU_ITEMS_PER_PAGE;
                m_Duration += menuPages * MENU_PAGE_SECONDS;
            }

            // The first format of each disc subtype, read as FormatManager reads them.
            using (MovieStudio.Interop.Profile.MediaFormats formats = new MovieStudio.Interop.Profile.MediaFormats(AppInfo.Instance.ProfileBasePath))
            {
                for (int i = 0; i < formats.FormatCount; i++)
                {
                    MovieStudio.Interop.Profile.MediaFormat format = formats.GetFormat(i);
                    if (m_DvdFormat == null && format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.Mp2Ac3Disc)
                        m_DvdFormat = format;
                    else if (m_BlurayFormat == null && format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.H264BlueRay)
                        m_BlurayFormat = format;
                    else
                        format.Dispose();
                }
            }
        }

        public double GetDVDQuality(MovieStudio.Interop.Video.VideoEncoder.DVDMediaSize mediaSize)
        {
            double sizeMB = (mediaSize == MovieStudio.Interop.Video.VideoEncoder.DVDMediaSize.DVDSize) ? DVD_SINGLE_LAYER_MB : DVD_DOUBLE_LAYER_MB;
            return getQuality(m_DvdFormat, 0, sizeMB);
        }

        /// <summary>
        /// 720p uses the format's AvcHD profile, 1080p its other one; without such a profile the
        /// first one.
        /// </summary>
        public double GetBlurayQuality(bool is720p)
        {
            if (m_BlurayFormat == null)
                return 0;

            int profileIndex = 0;
            for (int i = 0; i < m_BlurayFormat.ProfileCount; i++)
            {
                using (MovieStudio.Interop.Profile.Profile profile = m_BlurayFormat.GetProfile(i))
                {
                    if ((profile.ProfileType == MovieStudio.Interop.Profile.Profile.ProfileTypeEnum.AvcHD) == is720p)
                    {
                        profileIndex = i;
                        break;
                    }
                }
            }
            return getQuality(m_BlurayFormat, profileIndex, BLURAY_SINGLE_LAYER_MB);
        }

        /// <summary>
        /// Averages aspect, frame rate and audio channels over the movies as
        /// CalculateEstimateSize does, and inverts its MinSize + (MaxSize - MinSize) * Quality
        /// for the room on the disc.
        /// </summary>
        private double getQuality(MovieStudio.Interop.Profile.MediaFormat format, int profileIndex, double mediaSizeMB)
        {
            if (format == null || format.ProfileCount <= profileIndex || m_Movies.Count == 0)
                return 0;

            int nNo169 = 0;
            int nNo43 = 0;
            double fAvgFrameRate = 0;
            int nMaxAudioCount = 0;
            foreach (MovieItem movieItem in m_Movies)
            {
                if (movieItem.Is169)
                    nNo169++;
                else
                    nNo43++;

                fAvgFrameRate += (double)movieItem.FrameRateNum / (double)movieItem.FrameRateDen;
                if (MovieStudio.Interop.Moviestudio.Instance.GetFeatures().EnableMultiChannelEncoding)
                    nMaxAudioCount = Math.Min(6, Math.Max(nMaxAudioCount, movieItem.AudioChannelCount));
            }
            fAvgFrameRate /= m_Movies.Count;

            int useFrameRateNum;
            int useFrameRateDen;
            FormatProfile.GetOptimalFramerate(fAvgFrameRate, -1, out useFrameRateNum, out useFrameRateDen);

            using (MovieStudio.Interop.Profile.Profile profile = format.GetProfile(profileIndex))
            using (MovieStudio.Interop.Profile.Video video = profile.Video)
            using (MovieStudio.Interop.Profile.Audio audio = profile.Audio)
            using (MovieStudio.Interop.Profile.VideoAspect aspect = (nNo169 >= nNo43 ? video.Aspect169 : null) ?? video.Aspect43 ?? video.Aspect169)
            using (MovieStudio.Interop.Profile.BitrateCalculator calculator = new MovieStudio.Interop.Profile.BitrateCalculator(aspect, audio, m_Duration, useFrameRateNum, useFrameRateDen, nMaxAudioCount))
            {
                if (mediaSizeMB < calculator.MinSize)
                    return 0;
                if (calculator.MaxSize <= calculator.MinSize)
                    return 1;

                // Movies that fit only at the lowest bitrate still count as fitting, so above 0.
                double quality = (mediaSizeMB - calculator.MinSize) / (calculator.MaxSize - calculator.MinSize);
                return Math.Max(0.01, Math.Min(1.0, quality));
            }
        }

        public void Dispose()
        {
            if (m_DvdFormat != null)
                m_DvdFormat.Dispose();
            if (m_BlurayFormat != null)
                m_BlurayFormat.Dispose();
            m_DvdFormat = null;
            m_BlurayFormat = null;
        }
    }
}
