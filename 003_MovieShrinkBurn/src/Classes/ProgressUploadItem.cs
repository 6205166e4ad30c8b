/*
 * Encodes a list of movies with one format profile and uploads each result to a video portal
 * chosen by name, exposing per-item and overall progress. The constructor wraps each movie in an
 * UploadItem and appends it to the caller's shared progress list. Run then works through that
 * list, and CompleteProgress weights each item's progress by its duration. Abort queries from
 * items and upload callbacks all end in this object's IsProgressAbort event, so a handler must be
 * attached before Run. Item completion is reported on the WPF dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

using MovieShrinkBurn.Enumerations;
using MovieShrinkBurn.Interfaces;

using MovieStudio.Interop;

using Peru;

using Portal;
using static Portal.Types;
using Portal.Youtube;

namespace MovieShrinkBurn.Classes
{
    class ProgressUploadItem : IProgressProject
    {
        public delegate bool ProgressAbortHandler();
        public event ProgressAbortHandler IsProgressAbort;

        #region --- private class UploadItem ---------
        /// <summary>
        /// private class for encoding a single item
        /// </summary>
        private class UploadItem : ProgressBaseItem
        {
            private double m_fUploadProgress;

            public UploadItem(MovieItem item) : base(item, 10)
            {
                m_fUploadProgress = 0.0;
            }

            /// <summary>
            /// Expects a fraction from 0 to 1, as the portal callbacks compute CurrentBytes divided
            /// by TotalBytes; the change notice for Progress lets bound views recompute the
            /// combined value.
            /// </summary>
            public void SetUploadProgress(double fProgress)
            {
                m_fUploadProgress = fProgress;

                OnPropertyChanged("Progress");
            }

            public new double Progress
            {
                get
                {
                    // Encoding and upload each count for half, e.g. encoding done (1.0) and 40%
                    // uploaded (0.4) gives 0.5 + 0.2 = 0.7.
                    return m_Progress*0.5 + m_fUploadProgress*0.5;
                }
                set
                {
                    m_Progress = value;

                    OnPropertyChanged("Progress");
                }
            }
        }
        #endregion

        private FormatProfile m_Profile;

        private ObservableCollection<IProgressBaseItem> m_ProgressList = null;
        private Peru.Uri m_TargetUri = null;
        private bool m_RunAbort = false;

        private string m_portal;
        private Video m_uploadedVideo;

        public ProgressUploadItem(string portal, ObservableCollection<MovieItem> movieItems, ObservableCollection<IProgressBaseItem> progressList, FormatProfile profile, Peru.Uri targetUri)
        {
            m_ProgressList = progressList;
            m_Profile = profile;
            m_TargetUri = targetUri;
            m_portal = portal;

            // Items are appended to the list passed in, so existing entries stay and are processed
            // too; CompleteProgress and the sequential branch of Run cast every entry to
            // UploadItem.
            foreach (MovieItem movie in movieItems)
            {
                UploadItem item = new UploadItem(movie);
                item.IsProgressAbort += new ProgressBaseItem.ProgressAbortHandler(item_IsProgressAbort);
                m_ProgressList.Add(item);
            }
        }

        /// <summary>
        /// Forwards an item's abort query to this object's handler and records the answer in
        /// m_RunAbort.
        /// </summary>
        private bool item_IsProgressAbort()
        {
            m_RunAbort = IsProgressAbort();
            return m_RunAbort;
        }

        public bool Run(DoWorkEventArgs e)
        {
            bool bResult = false;
            
            // With a boxed encoder, items run concurrently and each is converted and then
            // uploaded; otherwise they are only converted, one after another, into m_TargetUri.
            if (Moviestudio.Instance.IsBoxedEncoder)
            {
                // parallel
                var po = new ParallelOptions();
                // At most four items run at once, and abort is checked only when an item starts,
                // so items already running carry on.
                po.MaxDegreeOfParallelism = 4;

                Parallel.ForEach(m_ProgressList, po, (progress) =>
                {
                    if (IsProgressAbort())
                    {
                        e.Cancel = true;

                        return;
                    }
                    
                    bool bDeleteTargetUri = false;
                    Peru.Uri targetUri = m_TargetUri;
                    // Without a target folder, each item gets its own temporary folder, which is
                    // deleted only after the upload because the upload reads the converted file
                    // from it.
                    if (targetUri == null)
                    {
                        bDeleteTargetUri = true;

                        targetUri = Peru.System.CreateTempFolder("ash", "msb");
                    }

                    string output;
                    // Each item keeps its own result while it runs; the shared bResult is only
                    // written once the item is done.
                    bool bItemResult = progress.Convert(m_Profile, targetUri, out output);
                    // Each item uploads its own converted file.
                    Peru.Uri outputUri = new Peru.Uri(output);

                    if (bItemResult)
                    {
                        progress.Phase = EncoderPhases.EncoderPhase.Uploading;

                        // Portal names are compared exactly and case-sensitively; any other name
                        // leaves bItemResult as the conversion result with no upload, and
                        // exceptions thrown by the helpers reach the caller wrapped in an
                        // AggregateException.
                        if (m_portal.Equals("youtube"))
                        {
                            doYoutubeUpload(ref bItemResult, progress, outputUri);
                        }
                        else if (m_portal.Equals("dailymotion"))
                        {
                            doDailymotionUpload(ref bItemResult, progress, outputUri);
                        }
                    }
                    bResult = bItemResult;

                    if (bDeleteTargetUri)
                    {
                        Peru.System.DeleteNonEmptyFolder(targetUri);
                    }

                    // Invoke blocks this worker until RunFinish has run on the UI thread.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => 
                    {
                        progress.RunFinish();
                    }));
                });
            }
            else
            {
                // The loop stops at the first abort, and the returned value is the result of the
                // last converted item.
                foreach (UploadItem progress in m_ProgressList)
                {
                    if (IsProgressAbort())
                    {
                        e.Cancel = true;

                        break;
                    }

                    bResult = progress.Convert(m_Profile, m_TargetUri);

                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => 
                    {
                        progress.RunFinish();
                    }));
                }
            }

            return bResult;
        }

        private void doYoutubeUpload(ref bool bResult, IProgressBaseItem progress, Peru.Uri fileUri)
        {
            // CreatePortalByName must return a Youtube instance for this name; any other result,
            // null included, throws.
            Youtube portal = PortalManager.CreatePortalByName(m_portal) as Youtube;
            if (portal == null)
            {
                throw new Exception("unknown portal string: " + m_portal);
            }
            portal.SetParam(Param.ParamOAuthParamScope, GlobalDefines.YOUTUBE_OAUTH_SCOPE);
            portal.SetParam(Param.ParamOAuthClientID, GlobalDefines.YOUTUBE_CLIENT_ID);
            portal.SetParam(Param.ParamOAuthClientSecret, GlobalDefines.YOUTUBE_CLIENT_SECRET);
            portal.SetParam(Param.ParamOAuthParamCallbackURL, GlobalDefines.YOUTUBE_CALLBACK_URI);

            // Each report stores the uploaded fraction on the item, e.g. 25 of 100 bytes gives
            // 0.25, and answers false once an abort is requested.
            portal.Callback += (sender, e) =>
            {
                (progress as UploadItem).SetUploadProgress((double)e.Data.CurrentBytes / (double)e.Data.TotalBytes);

                e.Result = !IsProgressAbort();
            };


            bool bLoginSuccessful = false;
            // Login runs on the dispatcher thread, and Invoke is synchronous, so bLoginSuccessful
            // is set before it is read below.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                bLoginSuccessful = portal.Login(IntPtr.Zero);
            }));

            // A failed or cancelled login means no upload, so the item fails.
            bResult = bLoginSuccessful;
            if (bLoginSuccessful)
            {
                List<string> tags = new List<string>();
                tags.Add(Codeman.ApplicationName);
                m_uploadedVideo = portal.uploadVideo(fileUri, progress.Label, "", tags);
                // The video returned by the portal is kept in m_uploadedVideo, and a null result
                // marks the item as failed.
                bResult = m_uploadedVideo == null ? false : true;
            }
        }
        /// <summary>
        /// Same steps as the YouTube upload with the Dailymotion settings, except that uploadVideo
        /// itself returns the success flag.
        /// </summary>
        private void doDailymotionUpload(ref bool bResult, IProgressBaseItem progress, Peru.Uri fileUri)
        {
            Portal.Dailymotion.Dailymotion portal = PortalManager.CreatePortalByName(m_portal) as Portal.Dailymotion.Dailymotion;
            if (portal == null)
            {
                throw new Exception("unknown portal string: " + m_portal);
            }
            portal.SetParam(Param.ParamOAuthParamScope, GlobalDefines.DAILYMOTION_OAUTH_SCOPE);
            portal.SetParam(Param.ParamOAuthClientID, GlobalDefines.DAILYMOTION_CLIENT_ID);
            portal.SetParam(Param.ParamOAuthClientSecret, GlobalDefines.DAILYMOTION_CLIENT_SECRET);
            portal.SetParam(Param.ParamOAuthParamCallbackURL, GlobalDefines.DAILYMOTION_CALLBACK_URI);

            portal.Callback += (sender, e) =>
            {
                (progress as UploadItem).SetUploadProgress((double)e.Data.CurrentBytes / (double)e.Data.TotalBytes);

                e.Result = !IsProgressAbort();
            };

            bool bLoginSuccessful = false;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                bLoginSuccessful = portal.Login(IntPtr.Zero);
            }));

            bResult = bLoginSuccessful;
            if (bLoginSuccessful)
            {
                List<string> tags = new List<string>();
                tags.Add(Codeman.ApplicationName);
                bResult = portal.uploadVideo(fileUri, progress.Label, "");
            }
        }

        public double CompleteProgress
        {
            get
            {
                double complete = -1.0;

                double runningDuration = 0.0;
                foreach (UploadItem progress in m_ProgressList)
                {
                    runningDuration += progress.ItemDuration * progress.Progress;
                }
                // Sum of duration times progress, divided by the total: items of 60 and 40 with
                // progress 0.5 and 1.0 give (30 + 40) / 100 = 0.7 when CompleteDuration is 100. A
                // zero total gives infinity or NaN rather than an exception.
                complete = runningDuration / AppInfo.Instance.CompleteDuration;

                return complete;
            }
        }
    }
}
