/*
 * Runs one Blu-ray job: encodes the queued movies (and menu pages when a theme is chosen), then
 * either leaves the result in a target folder or erases the drive's disc when needed and burns to
 * it. The constructor fills the shared progress list in a fixed order: movie rows, then
 * intermediate menu rows, then menu page rows, then the burn row. Run must come after
 * construction. The encoder reports progress through two callbacks, which map encoder ids onto
 * that row order and poll the abort handler. CompleteProgress combines encode and burn progress
 * into one value.
 */
namespace MovieShrinkBurn.Classes
{
    using Common.Logging.Classes;
    using MovieShrinkBurn.Classes.Adav;
    using MovieShrinkBurn.Interfaces;
    using MovieStudio.Interop.ItemData;
    using MovieStudio.Interop.Video;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Threading;
    using Adav2.Interop;
    using MovieStudio.Interop;
    using Peru;
    using System.Collections.ObjectModel;
    using Ash_Lang2.Interop;
    using MovieStudio.Interop.Profile;
    using Uri = Peru.Uri;

    public class ProgressBurnBlurayProject : IProgressProject
    {
        /// <summary>
        /// Backing field for the IsProgressAbort event. The callbacks invoke it directly; with
        /// several subscribers, only the last one's return value counts.
        /// </summary>
        private ProgressAbortHandler IsProgressAbortHandler;
        /// <summary>
        /// Rows are appended by the constructor, and the encoder callback indexes into them by
        /// position, so row order is part of the id mapping.
        /// </summary>
        private ObservableCollection<IProgressBaseItem> m_ProgressList;
        private ObservableCollection<MovieItem> m_MovieItems;
        /// <summary>
        /// Once set, the callbacks stop updating rows and keep returning false, and Run skips the
        /// burn step.
        /// </summary>
        private bool m_RunAbort;
        private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        private bool m_bIsPal;
        private bool m_bIs1080;
        private string m_sTitle;
        private string m_sDiscTitle;
        private Drive m_selectedDrive;
        /// <summary>
        /// Stays at the enum's default value when no drive or no disc is present.
        /// </summary>
        private VideoEncoder.BlurayMediaSize m_mediaSize;
        private Uri m_TempTargetFolderURI;
        private double m_fWriteSpeed;
        private string m_sTargetFolderNative;
        private bool m_bCopyToFolder;
        /// <summary>
        /// Set only when burning to disc; in copy-to-folder mode it stays null.
        /// </summary>
        private ProgressBaseItem m_BurnProgressItem;
        /// <summary>
        /// Used for a ceiling division in getMenuPageCount, so changing it changes both the page
        /// rows and the id mapping.
        /// </summary>
        private static int m_nMenuItemsPerPage = 3;
        private Uri m_MenuThemeUri;
        /// <summary>
        /// Both are fractions read by CompleteProgress; Run forces the encode value to 1 once
        /// burning starts.
        /// </summary>
        private double m_CompleteEncodeProgress;
        private double m_CompleteBurnProgress;

        /// <summary>
        /// Lock-free add and remove: the field is read, combined with the handler, and swapped in
        /// only if no other thread changed it meanwhile; otherwise the loop retries with the newer
        /// value.
        /// </summary>
        public event ProgressAbortHandler IsProgressAbort
        {
            add
            {
                ProgressAbortHandler snapshot;
                ProgressAbortHandler isProgressAbortHandler = this.IsProgressAbortHandler;
                do
                {
                    snapshot = isProgressAbortHandler;
                    ProgressAbortHandler combined = (ProgressAbortHandler)Delegate.Combine(snapshot, value);
                    isProgressAbortHandler = Interlocked.CompareExchange<ProgressAbortHandler>(ref this.IsProgressAbortHandler, combined, snapshot);
                }
                while (isProgressAbortHandler != snapshot);
            }
            remove
            {
                ProgressAbortHandler snapshot;
                ProgressAbortHandler isProgressAbortHandler = this.IsProgressAbortHandler;
                do
                {
                    snapshot = isProgressAbortHandler;
                    ProgressAbortHandler remaining = (ProgressAbortHandler)Delegate.Remove(snapshot, value);
                    isProgressAbortHandler = Interlocked.CompareExchange<ProgressAbortHandler>(ref this.IsProgressAbortHandler, remaining, snapshot);
                }
                while (isProgressAbortHandler != snapshot);
            }
        }

        /// <summary>
        /// Reads settings from burningData, decides PAL/NTSC and 1080, creates a uniquely named
        /// temp folder and builds every progress row that the callbacks address later.
        /// </summary>
        public ProgressBurnBlurayProject(ObservableCollection<MovieItem> movieItems, ObservableCollection<IProgressBaseItem> progressList, FormatProfile profile, Classes.Adav.BurningData burningData)
        {
            m_bCopyToFolder = burningData.IsSaveToTargetChecked;
            m_sTargetFolderNative = burningData.SaveToTargetNativePath;

            m_MovieItems = movieItems;
            m_ProgressList = progressList;

            if (burningData.SelectedDrive != null)
            {
                m_selectedDrive = burningData.SelectedDrive.ADAVDrive;
                if (m_selectedDrive.Disc != null)
                {
                    long capacity = m_selectedDrive.Disc.CapacityBytes;
                    // A disc capacity above this fixed byte count selects dual-layer media; any
                    // capacity at or below it selects single-layer.
                    if (capacity > 37580963840)
                        m_mediaSize = VideoEncoder.BlurayMediaSize.blurayMediaSizeDual;
                    else
                        m_mediaSize = VideoEncoder.BlurayMediaSize.blurayMediaSizeSingle;
                }
            }
            m_fWriteSpeed = burningData.SelectedWriteSpeed;


            m_sTitle = burningData.DiscTitleMenu;
            m_sDiscTitle = burningData.DiscTitle;
            if (burningData.SelectedMenuTheme != null)
                m_MenuThemeUri = burningData.SelectedMenuTheme.ThemeUri;

            //check pal/ntsc
            //more pal -> pal
            int palCount = 0;
            int ntscCount = 0;
            m_bIsPal = false;
            int count = 0;
            foreach (MovieItem mi in m_MovieItems)
            {
                // Only items with FrameRateNum 1 and FrameRateDen 25 count as PAL. A tie also goes
                // to PAL, so an empty list yields PAL.
                if (mi.FrameRateNum == 1 && mi.FrameRateDen == 25)
                    palCount++;
                else
                    ntscCount++;

                //Create ProgressItemList
                ProgressBaseItem progressBaseItem = new ProgressBaseItem(mi, count);
                m_ProgressList.Add(progressBaseItem);

                count++;
            }
            if (palCount >= ntscCount)
                m_bIsPal = true;

            // Only this one profile type sets the 1080 flag.
            m_bIs1080 = profile.ProfileType == Profile.ProfileTypeEnum.Profile_NTSC_Blu_ray_1080;

            //Create temp folder 
            Uri tempBaseURI = Moviestudio.Instance.TempBaseURI;
            // Created in both modes, although only the disc burn reads from it.
            m_TempTargetFolderURI = Peru.System.CreateFolderWithUniqueName(tempBaseURI, "ash_", "_bluray");

            //Create Menu ProgressItemList only if menu is necessary
            if (m_MenuThemeUri != null)
            {
                //intermediate
                int menuPageCount = getMenuPageCount();
                string msgIntermediateFormat = Lang._("MovieShrinkBurn.ProgressBurnDVD.MenuThemeItem.Intermediate", "%ITEM% for menu page");
                // One intermediate row per movie, labelled with that movie's label, placed
                // directly after the movie rows.
                for (int i = 0; i < m_MovieItems.Count; i++)
                {
                    string msg = msgIntermediateFormat.Replace("%ITEM%", m_MovieItems[i].Label);
                    ProgressBaseItem progressBaseItem = new ProgressBaseItem(null, msg, count);
                    m_ProgressList.Add(progressBaseItem);
                    count++;
                }

                //menu page
                string msgPageFormat = Lang._("MovieShrinkBurn.ProgressBurnDVD.MenuThemeItem", "Menu page %NUMBER%");
                // Pages are numbered from 1, so the row text reads "Menu page 1" and onward.
                for (int i = 1; i <= menuPageCount; i++)
                {
                    string msg = msgPageFormat.Replace("%NUMBER%", i.ToString());
                    ProgressBaseItem progressBaseItem = new ProgressBaseItem(null, msg, count);
                    m_ProgressList.Add(progressBaseItem);
                    count++;
                }
            }

            //Burn
            count++;
            // The burn row exists only when burning to disc. Its number is skipped ahead by one,
            // so it is not equal to its list position.
            if (m_bCopyToFolder == false)
            {
                m_BurnProgressItem = new ProgressBaseItem(null, burningData.DiscTitle, count);
                m_ProgressList.Add(m_BurnProgressItem);
            }
        }

        /// <summary>
        /// Ceiling division of movie count by items per page: 7 movies give 7/3 = 2 with remainder
        /// 1, so 3 pages; 0 movies give 0.
        /// </summary>
        private int getMenuPageCount()
        {
            int menuPageCount = m_MovieItems.Count / m_nMenuItemsPerPage;
            if (m_MovieItems.Count % m_nMenuItemsPerPage != 0)
                menuPageCount++;
            return menuPageCount;
        }

        /// <summary>
        /// Returns true only when encoding succeeded and, in disc mode, erase and burn finished
        /// without an exception. An abort raised during encoding leaves the encoder's result as the
        /// return value.
        /// </summary>
        public bool Run(DoWorkEventArgs e)
        {
            if (m_RunAbort == true)
                return false;

            VideoEncoder encoder = new VideoEncoder();
            encoder.VideoEncoderCallback += new VideoEncoder.VideoEncoderCallbackEvent(encoder_VideoEncoderCallback);
            encoder.VideoEncoderBurnCallback += new VideoEncoder.VideoEncoderBurnCallbackEvent(encoder_VideoEncoderBurnCallback);

            List<VideoEncoderInput> videoEncoderInputList = new List<VideoEncoderInput>();
            foreach (MovieItem mi in m_MovieItems)
            {
                VideoEncoderInput video = new VideoEncoderInput();
                VideoItemData videoData = new VideoItemData();

                videoData.Init(mi.SourceUri, mi.Duration);

                video.addItemData(videoData);
                video.Title = mi.Label;
                // Titles longer than 30 characters are cut to 30 plus "...", so a 40-character
                // label becomes 33 characters.
                if (video.Title.Length > 30)
                    video.Title = video.Title.Substring(0, 30) + "...";
                videoEncoderInputList.Add(video);
            }

            Uri resultTarget = m_TempTargetFolderURI;
            // In copy-to-folder mode the encoder writes straight into the user's folder, and no
            // burn follows.
            if (m_bCopyToFolder)
                resultTarget = Pathes.NativePathToUri(m_sTargetFolderNative);


            bool encodingOk = encoder.EncodeBluray(videoEncoderInputList,
                MovieStudio.Interop.Moviestudio.Instance.ProfileBaseURI,
                resultTarget,
                this.m_MenuThemeUri,
                m_sTitle,
                m_bIsPal,
                m_bIs1080,
                m_mediaSize);

            // An abort during encoding skips erasing and burning, but the inputs are still
            // disposed below.
            if (encodingOk == true && m_RunAbort == false)
            {
                try
                {
                    if (m_bCopyToFolder == false)
                    {
                        // Autoplay cancelling stays active only while the disc is erased and
                        // burned; the finally below stops it, also when an exception is thrown.
                        MovieStudio.Interop.Moviestudio.Instance.StartCancelAutoplay();

                        // m_BurnProgressItem is non-null here because the constructor creates it
                        // whenever m_bCopyToFolder is false.
                        m_BurnProgressItem.StartBurnPhase();

                        // Encoding is done, so CompleteProgress now starts from 0.8 and only the
                        // burn share grows.
                        m_CompleteEncodeProgress = 1; 

                        bool isDisc;
                        // When isDisc comes back true, EraseDisc runs before BurnBluray writes the
                        // temp folder's content.
                        Classes.Adav.AdavHandler.CheckWritableDisc(m_selectedDrive, Classes.Adav.AdavHandler.GetBurnBlurayTypes(), out isDisc);
                        if (isDisc)
                        {
                            //need to erase disc
                            encoder.EraseDisc(Adav2.Interop.ADAV.ADAVObject, m_selectedDrive.ADAVDriveObject);
                        }
                        encoder.BurnBluray(Adav2.Interop.ADAV.ADAVObject, m_selectedDrive.ADAVDriveObject, m_TempTargetFolderURI, m_sDiscTitle, m_fWriteSpeed);
                    }
                }
                catch (Exception exp)
                {
                    // An exception from erasing or burning is logged and turned into a false
                    // result instead of leaving Run.
                    log.Exception(exp);
                    encodingOk = false;
                }
                finally
                {
                    if (m_bCopyToFolder == false)
                        MovieStudio.Interop.Moviestudio.Instance.StopCancelAutoplay();
                }
            }

            //
            // release data
            // 
            foreach (VideoEncoderInput item in videoEncoderInputList)
                item.Dispose();
            // Each input is disposed after the encoder and burner are done with them.
            videoEncoderInputList = null;


            return encodingOk;
        }

        /// <summary>
        /// Negative burn progress is clamped to 0 before it reaches the row and the overall value.
        /// Returning false asks the encoder to stop.
        /// </summary>
        private bool encoder_VideoEncoderBurnCallback(VideoEncoder encoder, double fProgress)
        {
            if (m_RunAbort == false)
            {
                double progress = fProgress;
                if (progress < 0)
                    progress = 0;

                m_BurnProgressItem.Progress = progress;
                m_CompleteBurnProgress = progress;

                // Checked on every callback, so an abort takes effect at the next progress report.
                m_RunAbort = IsProgressAbortHandler();
            }

            return !m_RunAbort;
        }
        /// <summary>
        /// Non-negative ids address movie rows directly by index. Negative ids address menu rows
        /// and are converted to positions after the movie rows.
        /// </summary>
        private bool encoder_VideoEncoderCallback(VideoEncoder encoder, VideoEncoderProgress progress)
        {
            if (m_RunAbort == false)
            {
                // Overall encode progress is stored before the id is resolved, so it updates even
                // for ids that map to no row.
                m_CompleteEncodeProgress = progress.Progress;

                VideoEncoderProgress.ProgressTypeEnum progressType = progress.ProgressType;

                int progressId = progress.Id;

                IProgressBaseItem progressBaseItem = null;
                if (progressId >= 0)
                {
                    progressBaseItem = m_ProgressList[progressId];
                    if (progressType == VideoEncoderProgress.ProgressTypeEnum.ProgressTypeJobStart)
                    {
                        progressBaseItem.IsActiveProgress = true;
                        progressBaseItem.Phase = Enumerations.EncoderPhases.EncoderPhase.Encoding;
                    }
                    if (progressType == VideoEncoderProgress.ProgressTypeEnum.ProgressTypeJobFinish)
                    {
                        progressBaseItem.RunFinish();
                    }
                }
                else
                {
                    //menu progress item
                    int progressIdCorrected = progressId;
                    // Ids below -pageCount are intermediate menu items. For example, with 4 movies
                    // and 2 pages, id -3 becomes 3 - 2 + 3 = 4, the first row after the movies.
                    if (progressIdCorrected < (-getMenuPageCount()))
                    {
                        //intermediate menu -> convert index
                        progressIdCorrected *= -1;//invert
                        progressIdCorrected -= (getMenuPageCount());//move to first menu item index
                        progressIdCorrected += m_MovieItems.Count - 1;//move to information after movies
                    }
                    else
                    {
                        //menu progress item
                        int movieOffset = m_MovieItems.Count * 2 - 1;

                        // Page ids run from -1 to -pageCount; with 4 movies, id -1 becomes 1 + 7 =
                        // 8, the first page row after the 8 movie and intermediate rows.
                        progressIdCorrected *= -1;//invert
                        progressIdCorrected += movieOffset;//move to menu item index
                    }


                    // Converted ids beyond the list are ignored, so no row changes for them.
                    if (progressIdCorrected < m_ProgressList.Count)
                    {
                        progressBaseItem = m_ProgressList[progressIdCorrected];
                        if (progressType == VideoEncoderProgress.ProgressTypeEnum.ProgressTypeJobStart)
                        {
                            progressBaseItem.IsActiveProgress = true;
                            progressBaseItem.Phase = Enumerations.EncoderPhases.EncoderPhase.Encoding;
                        }
                        if (progressType == VideoEncoderProgress.ProgressTypeEnum.ProgressTypeJobFinish)
                        {
                            progressBaseItem.RunFinish();
                        }
                    }
                }

                // Picture and progress updates apply only to rows already marked active by a
                // JobStart report.
                if (progressBaseItem != null && progressBaseItem.IsActiveProgress == true)
                {
                    switch (progressType)
                    {
                        case VideoEncoderProgress.ProgressTypeEnum.ProgressTypePicture:
                            // The picture is disposed after a bitmap source is made from it; the
                            // row keeps only the bitmap.
                            using (VideoPicture pic = progress.Picture)
                                progressBaseItem.ProgressPicture = pic.CreateBitmapSource();
                            break;
                        case VideoEncoderProgress.ProgressTypeEnum.ProgressTypeProgress:
                            progressBaseItem.Progress = progress.IndividualProgress;
                            break;

                    }
                }

                m_RunAbort = IsProgressAbortHandler();
            }

            return !m_RunAbort;
        }

        /// <summary>
        /// In copy mode this is the encode progress alone. Otherwise encoding weighs 80% and
        /// burning 20%: encode 1 and burn 0.5 give 0.8 + 0.1 = 0.9.
        /// </summary>
        public double CompleteProgress
        {
            get
            {
                double progress = 0;
                if (m_bCopyToFolder)
                {
                    progress = m_CompleteEncodeProgress;
                }
                else
                {
                    progress += 0.8 * m_CompleteEncodeProgress;
                    progress += 0.2 * m_CompleteBurnProgress;
                }
                return progress;
            }
        }

        /// <summary>
        /// Returns true when the job should stop; both callbacks store the result in m_RunAbort.
        /// </summary>
        public delegate bool ProgressAbortHandler();
    }
}
