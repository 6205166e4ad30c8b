using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using MovieShrinkBurn.Enumerations;
using MovieShrinkBurn.Interfaces;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.Profile;
using MovieStudio.Interop.Video;
using Peru;


namespace MovieShrinkBurn.Classes
{
    /// <summary>
    /// Progress row for one movie. It exposes encode progress, a preview picture, the phase and the
    /// priority for binding, and runs the conversion through VideoEncoder.
    /// </summary>
    public class ProgressBaseItem : IProgressBaseItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Queried on every encoder callback without a null check, so a handler must be attached
        /// before Convert runs.
        /// </summary>
        public delegate bool ProgressAbortHandler();
        public event ProgressAbortHandler IsProgressAbort;

        /// <summary>
        /// Protected so that UploadItem can blend it with upload progress.
        /// </summary>
        protected double m_Progress;

        /// <summary>
        /// Starts as "Active". RunFinish switches it to "Finishing".
        /// </summary>
        private string m_ItemFinished = "Active";
        
        private BitmapSource m_ProgressPicture;
        private EncoderPhases.EncoderPhase m_Phase;
        private bool m_IsActiveProgress;
        private int m_IndexPriority;
        /// <summary>
        /// Once true it stays true. The encoder callback then stops updating and keeps returning
        /// false.
        /// </summary>
        private bool m_RunAbort = false;
        private bool m_IsProgressIndeterminate;

        
        /// <summary>
        /// movie must not be null, because its Label is read here. Convert lowers the priority from
        /// 10 to 5.
        /// </summary>
        public ProgressBaseItem(MovieItem movie, int indexPriority = 10)
        {
            IsProgressIndeterminate = false;
            
            MovieItem = movie;
            Label = movie.Label;
            Progress = 0.0;
            ProgressPicture = null;
            Phase = EncoderPhases.EncoderPhase.Waiting;
            IsActiveProgress = false;
            IndexPriority = indexPriority;
        }

        public ProgressBaseItem(MovieItem movie, string label, int indexPriority)
        {
            IsProgressIndeterminate = false;

            MovieItem = movie;
            Label = label;
            Progress = 0.0;
            ProgressPicture = null;
            Phase = EncoderPhases.EncoderPhase.Waiting;
            IsActiveProgress = false;
            IndexPriority = indexPriority;
        }


        #region # properties
        /// <summary>
        /// Current percentage of encoding.
        /// </summary>
        public double Progress 
        {
            get
            {
                return m_Progress;
            }
            set
            {
                m_Progress = value;
                OnPropertyChanged("Progress");
            }
        }
        /// <summary>
        /// Label name of the video.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Zero without a MovieItem, so such an item adds nothing to duration-weighted totals.
        /// </summary>
        public double ItemDuration
        {
            get
            {
                if (MovieItem == null)
                {
                    return 0.0;
                }
                else
                {
                    return MovieItem.Duration;
                }
            }
        }

        public BitmapSource ProgressPicture
        {
            get
            {
                return m_ProgressPicture;
            }
            set
            {
                m_ProgressPicture = value;
                OnPropertyChanged("ProgressPicture");
            }
        }

        /// <summary>
        /// Current phase of encoding.
        /// </summary>
        public EncoderPhases.EncoderPhase Phase
        {
            get
            {
                return m_Phase;
            }
            set
            {
                m_Phase = value;
                OnPropertyChanged("Phase");
            }
        }

        public bool IsActiveProgress
        {
            get
            {
                return m_IsActiveProgress;
            }
            set
            {
                m_IsActiveProgress = value;
                OnPropertyChanged("IsActiveProgress");
            }
        }

        public bool IsProgressIndeterminate
        {
            get
            {
                return m_IsProgressIndeterminate;
            }
            set
            {
                m_IsProgressIndeterminate = value;
                OnPropertyChanged("IsProgressIndeterminate");
            }
        }

        public string ItemFinished
        {
            get
            {
                return m_ItemFinished;
            }
            set
            {
                // null is stored as an empty string. Assigning the current value raises no
                // notification.
                string temp = (value == null) ? "" : value;
                System.Console.WriteLine("-> ItemFinished = " + value + " (" + temp + " / " + m_ItemFinished + ")");

                if (m_ItemFinished == temp)
                {
                    return;
                }
                m_ItemFinished = temp;
                OnPropertyChanged("ItemFinished");
            }
        }
        /// <summary>
        ///  Coresponding / related MovieItem 
        /// </summary>
        public MovieItem MovieItem { get; set; }
        #endregion

        public void RunFinish()
        {
            ItemFinished = "Finishing";
        }

        #region # INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region # IProgressBaseItem # - Change the priority value to move it in the GUI.
        public int IndexPriority
        {
            get
            {
                return m_IndexPriority;
            }
            set
            {
                m_IndexPriority = value;
                OnPropertyChanged("IndexPriority");
            }
        }
        #endregion

        #region # encode methods
        public bool Convert(FormatProfile selectedProfile, Peru.Uri targetUri)
        {
            string output;
            return Convert(selectedProfile, targetUri, out output);
        }
        /// <summary>
        /// Encodes MovieItem once. The target size is placed between the calculator's minimum and
        /// maximum according to the profile Quality. sOutputUri is set even if encoding fails.
        /// Returns false on encoder failure or after an abort.
        /// </summary>
        public bool Convert(FormatProfile selectedProfile, Peru.Uri targetUri, out string sOutputUri)
        {
            double movieDuration = MovieItem.Duration;
            int frameRateNum;
            int frameRateDen;
            // Example: a source of 30000/1001 gives 29.97. GetOptimalFramerate writes back the
            // numerator and denominator used for both the bitrate and the encode.
            FormatProfile.GetOptimalFramerate((double)(MovieItem.FrameRateNum)/(double)(MovieItem.FrameRateDen), -1, out frameRateNum, out frameRateDen);

            int nChannelCount = MovieItem.AudioChannelCount;

            BitrateCalculatorResult bitrateResult = null;            

            sOutputUri = null;
            bool outcome = false;

            Phase = EncoderPhases.EncoderPhase.Encoding;
            IsActiveProgress = true;
            IndexPriority = 5;


            #region # get profile, video and audio object
            using (Profile profile = AppInfo.Instance.MSBObject.Format.GetProfile(selectedProfile.ProfileIndex))
            {
                VideoAspect videoAspect = null;

                using (Video video = profile.Video)
                using (VideoAspect Aspect169 = video.Aspect169)
                {
                    // 16:9 is used only when the movie is 16:9 and the profile offers it.
                    // Otherwise 4:3 is used, falling back to 16:9 when the profile has no 4:3.
                    // videoAspect is separate from the using variables and is disposed after
                    // encoding.
                    if (MovieItem.Is169 && Aspect169 != null)
                    {
                        videoAspect = video.Aspect169;
                    }
                    else 
                    {
                        using (VideoAspect Aspect43 = video.Aspect43)
                        {
                            if (Aspect43 != null)
                            {
                                videoAspect = video.Aspect43;
                            }
                            else
                            {
                                videoAspect = video.Aspect169;
                            }
                        }
                    }
                }

                using (Audio audio = profile.Audio)
                using (BitrateCalculator calculator = new BitrateCalculator(videoAspect, audio, movieDuration, frameRateNum, frameRateDen, nChannelCount))
                {
                    // Quality interpolates the size. MinSize 100, MaxSize 500 and Quality 0.25
                    // give 100 + 400 × 0.25 = 200.
                    double fileSize = calculator.MinSize + (calculator.MaxSize - calculator.MinSize) * selectedProfile.Quality;

                    bitrateResult = calculator.GetResultForSize(fileSize, videoAspect, audio);

                    int nTotalMB = (int)(0.5 + fileSize);
                    if (nTotalMB == 0)
                    {
                        nTotalMB = 1;
                    }

                    int nQuality = bitrateResult.Quality;
                }
                #endregion

                // create VideoItemData object
                VideoItemData itemData = new VideoItemData();
                itemData.Init(MovieItem.SourceUri, MovieItem.Duration);

                // create collection with VideoItemData
                List<ItemData> itemDataList = new List<ItemData>();
                itemDataList.Add(itemData);

                // create target Uri 
                Peru.Uri soutput = utils.GetOutputURI(MovieItem.Label, profile.Extension, targetUri);
                sOutputUri = soutput.ToString();

                // encode collection
                VideoEncoder encoder = new VideoEncoder();
                encoder.VideoEncoderCallback += new VideoEncoder.VideoEncoderCallbackEvent(encoder_VideoEncoderCallback);
                using (Video video = profile.Video)
                using (Audio audio = profile.Audio)
                {
                    outcome = encoder.Encode(itemDataList, soutput, video, audio, bitrateResult, frameRateNum, frameRateDen);
                }

                itemData.Dispose();
                videoAspect.Dispose();
                bitrateResult.Dispose();
            }
            
            // After an abort, the result is false even when the encoder reported success.
            if (m_RunAbort)
            {
                if (outcome)
                {
                    outcome = false;
                }
            }

            return outcome;
        }



        // callback function, while encoding a video
        private bool encoder_VideoEncoderCallback(VideoEncoder encoder, VideoEncoderProgress progress)
        {
            // After an abort, updates are skipped and the return value stays false.
            if (m_RunAbort == false)
            {
                double fProgress = progress.Progress;
                // Negative progress values are clamped to 0.
                if (fProgress < 0)
                {
                    fProgress = 0.0;
                }

                Progress = fProgress;

                // The picture is disposed right after it is turned into a BitmapSource.
                using (VideoPicture progressImage = progress.Picture)
                {
                    ProgressPicture = progressImage.CreateBitmapSource();
                }

                m_RunAbort = IsProgressAbort();
            }
            
            return !m_RunAbort;
        }
        #endregion

        #region # public methods
        public void StartBurnPhase()
        {
            Phase = EncoderPhases.EncoderPhase.Burning;
            IsActiveProgress = true;
        }
        #endregion
    }
}
