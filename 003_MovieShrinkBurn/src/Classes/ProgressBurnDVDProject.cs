/*
 * Runs one encode job, then either burns the result to disc or writes it to a folder. The
 * constructor takes a snapshot of BurningData, picks PAL and 16:9 by majority vote of the movie
 * items, creates a unique temp folder, and appends progress rows in a fixed order: one per movie,
 * one per menu page, a muxing row, and a burn row when burning. Run builds the encoder inputs and
 * calls EncodeDVD, writing to the temp folder or to the target's VIDEO_TS folder. It then creates
 * AUDIO_TS or erases and burns the disc. The encoder callbacks map progress ids onto rows, update
 * the progress fields that CompleteProgress reads, and poll IsProgressAbort after each update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MovieShrinkBurn.Interfaces;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MovieShrinkBurn.Classes.Adav;
using MovieStudio.Interop.ItemData;
using Adav2.Interop;
using MovieStudio.Interop.MovieGoodies;
using MovieShrinkBurn.Enumerations;

namespace MovieShrinkBurn.Classes
{
    class ProgressBurnDVDProject : IProgressProject 
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Handlers return true to request an abort.
        /// </summary>
        public delegate bool ProgressAbortHandler();
        /// <summary>
        /// Invoked directly from both encoder callbacks, so a handler must be attached before Run.
        /// </summary>
        public event ProgressAbortHandler IsProgressAbort;

        /// <summary>
        /// Shared with the caller; the encoder callback indexes it by progress id, so row positions
        /// must match the indices given in the constructor.
        /// </summary>
        private ObservableCollection<IProgressBaseItem> m_ProgressList;
        private ObservableCollection<MovieItem> m_MovieItems;
        /// <summary>
        /// Once true, the callbacks stop updating rows and return false, and any later Run returns
        /// false at once.
        /// </summary>
        private bool m_RunAbort;
        private bool m_bIsPal;
        private bool m_bIs169;
        private string m_sTitle;
        private string m_sDiscTitle;
        private Adav2.Interop.Drive m_selectedDrive;
        /// <summary>
        /// Set only from the selected disc's capacity in the constructor; otherwise it keeps the
        /// enum's default value.
        /// </summary>
        private MovieStudio.Interop.Video.VideoEncoder.DVDMediaSize m_mediaSize;
        private Peru.Uri m_TempTargetFolderURI;
        private double m_fWriteSpeed;
        private String m_sTargetFolderNative;
        private bool m_bCopyToFolder;
        /// <summary>
        /// Created only when burning; Run and the burn callback use it on the burn path.
        /// </summary>
        private ProgressBaseItem m_BurnProgressItem;
        private ProgressBaseItem m_muxingItem;
        private Peru.Uri m_MenuThemeUri;
        /// <summary>
        /// Taken from the encoder callback, then forced to 1 when the burn phase starts.
        /// </summary>
        private double m_CompleteEncodeProgress;
        private double m_CompleteBurnProgress;

        // constructors

        public ProgressBurnDVDProject(ObservableCollection<MovieItem> movieItems, ObservableCollection<IProgressBaseItem> progressList, BurningData burningData)
        {
            m_bCopyToFolder = burningData.IsSaveToTargetChecked;
            m_sTargetFolderNative = burningData.SaveToTargetNativePath;
            m_ProgressList = progressList;
            m_MovieItems = movieItems;
            
            if (burningData.SelectedDrive != null)
            {
                // Every later member access on m_selectedDrive assumes that a drive was selected.
                m_selectedDrive = burningData.SelectedDrive.ADAVDrive;
                if (m_selectedDrive.Disc != null)
                {
                    long lCapacity = m_selectedDrive.Disc.CapacityBytes;
                    // For example, a capacity of 8,000,000,000 bytes exceeds 5368709120 and
                    // selects DLDVDSize; 4,700,000,000 falls between the thresholds and selects
                    // DVDSize; 2147483648 or less leaves the default.
                    if (lCapacity > 5368709120L) m_mediaSize = MovieStudio.Interop.Video.VideoEncoder.DVDMediaSize.DLDVDSize;
                    else if (lCapacity > 2147483648L) m_mediaSize = MovieStudio.Interop.Video.VideoEncoder.DVDMediaSize.DVDSize;
                }
            }
 
            m_fWriteSpeed = burningData.SelectedWriteSpeed;
            m_sTitle = burningData.DiscTitleMenu;
            m_sDiscTitle = burningData.DiscTitle;
            // With the none-theme flag set or no theme selected, m_MenuThemeUri stays null, so no
            // menu page rows are added and EncodeDVD receives a null theme.
            if ((!burningData.IsNoneThemeChecked) && (burningData.SelectedMenuTheme != null))
                {m_MenuThemeUri = burningData.SelectedMenuTheme.ThemeUri;}

            int iPALItems = 0;
            int iNTSCItems = 0;
            int i169Items = 0;
            int i43Items = 0;
            m_bIsPal = false;
            m_bIs169 = false;

            int iOverallMovieItems = 0;
            foreach (MovieItem availItem in m_MovieItems)
            {
                // An item counts as PAL only when FrameRateNum is 1 and FrameRateDen is 25; every
                // other item counts as NTSC.
                if ((availItem.FrameRateNum == 1) && (availItem.FrameRateDen == 25)) iPALItems++;
                else iNTSCItems++;
                if (availItem.Is169) i169Items++; else i43Items++;
                // Each movie row's index equals its position in m_MovieItems, which is the id the
                // encoder reports for that movie.
                ProgressBaseItem item = new ProgressBaseItem(availItem, iOverallMovieItems);
                m_ProgressList.Add(item);
                iOverallMovieItems++;
            }
            // Ties go to PAL and to 16:9; with no movie items, 0 >= 0 makes both true.
            if (iPALItems >= iNTSCItems) m_bIsPal = true;
            if (i169Items >= i43Items) m_bIs169 = true;

            Peru.Uri baseUri = MovieStudio.Interop.Moviestudio.Instance.TempBaseURI;
            // Created for every project, but Run encodes into it only when burning.
            m_TempTargetFolderURI = Peru.System.CreateFolderWithUniqueName(baseUri, "ash_", "_dvd");

            //Menu-Pages:
            if (m_MenuThemeUri != null)
            {
                int iMenuPages = m_MovieItems.Count / 3; //so gesehen im Menu pro Menupage drei Videos
                // Pages round up, e.g. 7 movies give 7/3 = 2, plus 1 for the remainder, so 3
                // pages; 0 movies give none.
                if (m_MovieItems.Count % 3 != 0) iMenuPages++;
                string sMenuPageNumberText = Ash_Lang2.Interop.Lang._("MovieShrinkBurn.ProgressBurnDVD.MenuThemeItem", "Menu page %NUMBER%");
                for (int i = 1; i <= iMenuPages; i++)
                {
                    string sThisMenuPageNumberText = sMenuPageNumberText;
                    sThisMenuPageNumberText = sThisMenuPageNumberText.Replace("%NUMBER%", i.ToString());
                    // Menu rows follow the movie rows, so with 4 movies and 2 pages they sit at
                    // indices 4 and 5.
                    ProgressBaseItem item = new ProgressBaseItem(null, sThisMenuPageNumberText, iOverallMovieItems);
                    m_ProgressList.Add(item);
                    iOverallMovieItems++;
                }
            }

            //MuxingItem:
            m_muxingItem = new ProgressBaseItem(null, Ash_Lang2.Interop.Lang._("MovieShrinkBurn.ProgressBurnDVD.CreateDVDStructures", "Creating DVD Structures"), iOverallMovieItems);
            // The muxing row comes after all movie and menu rows; the burn row, when present,
            // takes the index after it.
            m_ProgressList.Add(m_muxingItem);
            iOverallMovieItems++;

            //BurnProgressItem:
            if (!m_bCopyToFolder)
            {
                m_BurnProgressItem = new ProgressBaseItem(null, burningData.DiscTitle, iOverallMovieItems);
                m_ProgressList.Add(m_BurnProgressItem);
            }
        }

        public bool Run(DoWorkEventArgs e)
        {
            // A job that was aborted earlier is not started again.
            if (m_RunAbort) return false;

            MovieStudio.Interop.Video.VideoEncoder encoder = new MovieStudio.Interop.Video.VideoEncoder(); 
            // The handlers are attached to a new encoder on every Run, so progress always comes
            // back to this object.
            encoder.VideoEncoderCallback += new MovieStudio.Interop.Video.VideoEncoder.VideoEncoderCallbackEvent(encoder_VideoEncoderCallback);
            encoder.VideoEncoderBurnCallback += new MovieStudio.Interop.Video.VideoEncoder.VideoEncoderBurnCallbackEvent(encoder_VideoEncoderBurnCallback);

            List<MovieStudio.Interop.Video.VideoEncoderInput> input = new List<MovieStudio.Interop.Video.VideoEncoderInput>();
            foreach (MovieItem itemSource in m_MovieItems)
            {
                MovieStudio.Interop.Video.VideoEncoderInput iItem = new MovieStudio.Interop.Video.VideoEncoderInput();

                VideoItemData iPart = new VideoItemData();
                // Each input holds one VideoItemData that covers the whole source for its
                // Duration.
                iPart.Init(itemSource.SourceUri, itemSource.Duration);
                iItem.addItemData(iPart);

                iItem.Title = itemSource.Label;
                // Labels longer than 30 characters are cut to 30 and given "...", so a
                // 40-character label becomes 33 characters.
                if (iItem.Title.Length > 30) iItem.Title = iItem.Title.Substring(0, 30) + "...";

                input.Add(iItem);
            }
            Peru.Uri targetFolderUri = m_TempTargetFolderURI;
            // In folder mode the encoder writes straight into VIDEO_TS/ under the target path, and
            // the temp folder is bypassed.
            if (m_bCopyToFolder) targetFolderUri = new Peru.Uri(Peru.Pathes.NativePathToUri(m_sTargetFolderNative), new Peru.Uri("VIDEO_TS/"));
            
            // On success, further steps run only if no abort was polled during encoding.
            bool bSucces = encoder.EncodeDVD(input, MovieStudio.Interop.Moviestudio.Instance.ProfileBaseURI, targetFolderUri, m_MenuThemeUri, m_sTitle, m_bIsPal, m_bIs169, m_mediaSize);
            
            //AUDIO_TS erstellen:
            if ((bSucces) && (!m_RunAbort))
            {
                try
                {
                    if (m_bCopyToFolder)
                    {
                        // AUDIO_TS is created beside VIDEO_TS in the target folder.
                        Peru.System.CreateFolder(Peru.Pathes.NativePathToUri(m_sTargetFolderNative + "\\AUDIO_TS\\"), false);
                    }
                    else
                    {
                        // Autoplay is cancelled around the burn; the finally below restores it, also
                        // when the check, EraseDisc or BurnDVD throws.
                        MovieStudio.Interop.Moviestudio.Instance.StartCancelAutoplay();

                        m_BurnProgressItem.StartBurnPhase();

                        // Forcing encode progress to 1 makes CompleteProgress report 0.8 when
                        // burning begins, even if the last encoder report was lower.
                        m_CompleteEncodeProgress = 1;
                        bool bExists;
                        AdavHandler.CheckWritableDisc(m_selectedDrive, AdavHandler.GetBurnDVDTypes(), out bExists);
                        // The disc is erased first only when CheckWritableDisc reports it through
                        // bExists.
                        if (bExists) encoder.EraseDisc(Adav2.Interop.ADAV.ADAVObject, m_selectedDrive.ADAVDriveObject);
                        // Burns from the temp folder, using the disc title and the write speed
                        // captured in the constructor.
                        encoder.BurnDVD(Adav2.Interop.ADAV.ADAVObject, m_selectedDrive.ADAVDriveObject, m_TempTargetFolderURI, m_sDiscTitle, m_fWriteSpeed);
                    }
                }
                catch (Exception Ex)
                {
                    log.Exception(Ex);
                    // Any exception in AUDIO_TS creation, erase or burn is logged and turns the
                    // result into false.
                    bSucces = false;
                }
                finally
                {
                    if (!m_bCopyToFolder)
                        MovieStudio.Interop.Moviestudio.Instance.StopCancelAutoplay();
                }
            }

            // The inputs are disposed after encoding and burning, whether or not they succeeded.
            foreach (MovieStudio.Interop.Video.VideoEncoderInput iItem in input)
            {
                iItem.Dispose();
            }
            input = null;

            return bSucces;
        }



        /// <summary>
        /// Negative burn progress is clamped to 0, e.g. -1 is shown as 0; returns false once an
        /// abort has been polled.
        /// </summary>
        bool encoder_VideoEncoderBurnCallback(MovieStudio.Interop.Video.VideoEncoder encoder, double fProgress)
        {
            if (!m_RunAbort)
            {
                double progress = fProgress;
                if (progress < 0) progress = 0;
                m_BurnProgressItem.Progress = progress;
                m_CompleteBurnProgress = progress;

                m_RunAbort = IsProgressAbort();
            }
            return !m_RunAbort;
        }

        bool encoder_VideoEncoderCallback(MovieStudio.Interop.Video.VideoEncoder encoder, MovieStudio.Interop.Video.VideoEncoderProgress progress)
        {
            if (!m_RunAbort)
            {
                // Overall encode progress is stored before the switch, so every report type
                // updates it.
                m_CompleteEncodeProgress = progress.Progress;
                switch (progress.ProgressType)
                {
                    case MovieStudio.Interop.Video.VideoEncoderProgress.ProgressTypeEnum.ProgressTypeMuxingStart:
                        m_muxingItem.IsActiveProgress = true;
                        // Muxing reports no fraction, so its row is shown as indeterminate.
                        m_muxingItem.IsProgressIndeterminate = true;
                        m_muxingItem.Phase = EncoderPhases.EncoderPhase.Encoding;
                        break;
                    case MovieStudio.Interop.Video.VideoEncoderProgress.ProgressTypeEnum.ProgressTypeMuxingFinish:
                        m_muxingItem.RunFinish();
                        break;
                    default:
                        int iObjectNumber = progress.Id; //ItemNumber für den Progress
                        IProgressBaseItem iBaseItem = null;
                        // A non-negative id is a direct index into m_ProgressList, i.e. a movie
                        // row.
                        if (iObjectNumber >= 0)
                        {
                            //ItemProgress
                            iBaseItem = m_ProgressList[iObjectNumber];
                            if (progress.ProgressType == MovieStudio.Interop.Video.VideoEncoderProgress.ProgressTypeEnum.ProgressTypeJobStart)
                            {
                                iBaseItem.IsActiveProgress = true;
                                iBaseItem.Phase = EncoderPhases.EncoderPhase.Encoding;
                            }
                            if (progress.ProgressType == MovieStudio.Interop.Video.VideoEncoderProgress.ProgressTypeEnum.ProgressTypeJobFinish) iBaseItem.RunFinish();
                        }
                        else
                        {
                            //MenuThemeProgress
                            int iLastItemNumber = m_MovieItems.Count - 1;
                            iObjectNumber *= -1; //invertieren
                            // A negative id maps onto menu rows: with 4 movies, -1 becomes 1 + 3 =
                            // 4, the first menu page, and -2 becomes 5.
                            iObjectNumber += iLastItemNumber;
                            // Ids that map past the end of the list are ignored, and no row is
                            // updated.
                            if (iObjectNumber < m_ProgressList.Count)
                            {
                                iBaseItem = m_ProgressList[iObjectNumber];
                                if (progress.ProgressType == MovieStudio.Interop.Video.VideoEncoderProgress.ProgressTypeEnum.ProgressTypeJobStart)
                                {
                                    iBaseItem.IsActiveProgress = true;
                                    iBaseItem.Phase = EncoderPhases.EncoderPhase.Encoding;
                                }
                                if (progress.ProgressType == MovieStudio.Interop.Video.VideoEncoderProgress.ProgressTypeEnum.ProgressTypeJobFinish) 
                                    iBaseItem.RunFinish();
                            }
                        }

                        // Only rows made active by a JobStart receive pictures and progress
                        // values.
                        if ((iBaseItem != null) && (iBaseItem.IsActiveProgress))
                        {
                            switch (progress.ProgressType)
                            {
                                case MovieStudio.Interop.Video.VideoEncoderProgress.ProgressTypeEnum.ProgressTypePicture:
                                    using (MovieStudio.Interop.Video.VideoPicture
                                        vp = progress.Picture)			//Use c#-using block for disposing unmanaged resources!!!
                                    {
                                        // The bitmap is created while vp is alive; the using block
                                        // releases the picture right after.
                                        iBaseItem.ProgressPicture = vp.CreateBitmapSource(); // 1x Interop + CreateBitmapSource everytime
                                    }
                                    break;
                                case MovieStudio.Interop.Video.VideoEncoderProgress.ProgressTypeEnum.ProgressTypeProgress:
                                    iBaseItem.Progress = progress.IndividualProgress;
                                    break;
                            }
                        }
                        break;
                }
                // Abort is polled after every report handled while not aborted.
                m_RunAbort = IsProgressAbort();
            }
            return !m_RunAbort;
        }

        public double CompleteProgress
        {
            get
            {
                double completeProgress = 0D;
                // In folder mode only encoding counts; when burning, encoding counts 80% and
                // burning 20%, e.g. encode 1 and burn 0.5 give 0.8 + 0.1 = 0.9.
                if (m_bCopyToFolder) completeProgress = m_CompleteEncodeProgress;
                else
                {
                    completeProgress += 0.8 * m_CompleteEncodeProgress;
                    completeProgress += 0.2 * m_CompleteBurnProgress;
                }
                return completeProgress;
            }
        }
    }
}
