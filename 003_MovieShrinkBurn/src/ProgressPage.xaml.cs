/*
 * Runs the movie job picked earlier in the wizard (convert, device, upload or disc burn) on a
 * background worker and shows its progress as a wizard page. OnEnter resets the page, reports an
 * analytics feature for the category and format, and builds the matching progress project over the
 * shared m_ProgressList, which the list box displays. OnEntered then starts the one-second timer
 * and the worker; the timer polls the project's CompleteProgress, and the worker optionally erases
 * a disc before running the project. The abort button and the project share m_Abort through the
 * IsProgressAbort callback. On completion the page records success or failure and always moves the
 * wizard on, and OnLeave unhooks handlers and clears the list, so OnEnter must run before
 * OnEntered.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Markup;
using Ash_Lang2.Interop;
using Ash_Inet;
using MovieShrinkBurn.Classes;
using MovieShrinkBurn.Interfaces;
using MovieShrinkBurn.Enumerations;
using static MovieShrinkBurn.Enumerations.Categories;
using MovieShrinkBurn.Controls.Dialog;
using Common;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Peru;
using Adav2.Interop;

namespace MovieShrinkBurn
{
    /// <summary>
    /// Interaktionslogik für ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : UserControl, IWizardPage, INotifyPropertyChanged
    {
        /********************************************************************
        * local class attributes
        * *****************************************************************/
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Created anew in OnEntered and set back to null at the end of DoWork, so the abort button
        /// only acts while work is still running.
        /// </summary>
        private AshBackgroundWorker worker = null;
        /// <summary>
        /// Set by the abort button and reset in OnEntered; running projects read it through
        /// project_IsProgressAbort, and while it is false the main window refuses to close.
        /// </summary>
        private Boolean m_Abort = false;
        /// <summary>
        /// Fires once per second while work runs, refreshing progress and the elapsed and remaining
        /// times.
        /// </summary>
        private DispatcherTimer m_ProgressInfoTimer = null;
        /// <summary>
        /// TimeManager.TimeMillis taken in OnEntered; each tick subtracts it to get elapsed time.
        /// </summary>
        private long m_StartProgressTime = 0;
        /// <summary>
        /// Percent in 0..100, unlike the project's CompleteProgress, which the tick multiplies by
        /// 100.
        /// </summary>
        private double m_Progress = 0.0;
        private double m_CurrentTimeSeconds = 0.0;
        private double m_RemainingTimeSeconds = 0.0;
        /// <summary>
        /// Shared with the progress project, which adds its items here, and bound to
        /// progressListBox; emptied in OnLeave.
        /// </summary>
        private Classes.ProgressItemObservableCollection m_ProgressList = new Classes.ProgressItemObservableCollection();
        /// <summary>
        /// Shown only after an abort, and hidden again when the worker completes.
        /// </summary>
        private StatusWindow statusWin = null;
        private int m_ProgressCounter = 0;
        /// <summary>
        /// Set to the number of movies in OnEnter.
        /// </summary>
        private int m_ProgressDenominator = 0;
        /// <summary>
        /// Passed as the status window's Maximum; reset to zero in OnEnter and on completion.
        /// </summary>
        private int m_StatusWinCount = 0;
        /// <summary>
        /// Chosen in OnEnter from the category; stays null if the category matches none of the
        /// handled ones, and the worker then reports failure.
        /// </summary>
        private IProgressProject m_ProgressProject = null;
        /// <summary>
        /// Kept so OnLeave can detach the same delegate it attached.
        /// </summary>
        private EventHandler m_IndexPriorityChangedCallback = null;
        /// <summary>
        /// Built once in the constructor so that the += in OnEntered and the -= in OnLeave refer to
        /// the same delegate instance.
        /// </summary>
        private CancelEventHandler mainWindowClosing;
        private string m_PageTitle = ""; //Title on TitleControl

          /********************************************************************
        * properties
        * *****************************************************************/
        public double CurrentTimeSeconds
        {
            get
            {
                return m_CurrentTimeSeconds;
            }
            set
            {
                m_CurrentTimeSeconds = value;
                OnPropertyChanged("CurrentTimeSeconds");
            }
        }

        public double RemainingTimeSeconds
        {
            get
            {
                return m_RemainingTimeSeconds;
            }
            set
            {
                m_RemainingTimeSeconds = value;
                OnPropertyChanged("RemainingTimeSeconds");
            }
        }

        public double Progress
        {
            get
            {
                return m_Progress;
            }
            set
            {
                // The taskbar takes a fraction in 0..1 while this property holds percent, so 42.5
                // becomes 0.425.
                Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = value / 100;
                m_Progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public int ProgressCounter
        {
            get
            {
                return m_ProgressCounter;
            }
            set            
            {
                m_ProgressCounter = value;
                OnPropertyChanged("ProgressCounter");
            }
        }

        public int ProgressDenominator
        {
            get
            {
                return m_ProgressDenominator;
            }
            set
            {
                m_ProgressDenominator = value;
                OnPropertyChanged("ProgressDenominator");
            }
        }
     
        /********************************************************************
        * Constructor
        * *****************************************************************/
        public ProgressPage()
        {
            InitializeComponent();
            // The second argument is the text used when the language key has no translation.
            m_PageTitle = Lang._("MovieShrinkBurn.TitleControl.ProgressPage", "Please wait...");
            m_Progress = 0.0;
            m_CurrentTimeSeconds = 0.0;
            m_RemainingTimeSeconds = 0.0;
            m_ProgressCounter = 0;
            m_ProgressDenominator = 0;
            m_ProgressProject = null;            
            // The list box shows the same collection the progress projects fill.
            progressListBox.ItemsSource = m_ProgressList;
            this.abortProgress.Click += new RoutedEventHandler(abortProgress_Click);
            this.m_ProgressInfoTimer = new DispatcherTimer();
            this.m_ProgressInfoTimer.Tick += new EventHandler(m_ProgressInfoTimer_Tick);
            // One-second interval; the tick's 5 s and 60 s thresholds count in these seconds.
            this.m_ProgressInfoTimer.Interval = new TimeSpan(0, 0, 1);
            
            // XAML bindings to Progress, the time values and the counter resolve against this
            // page.
            this.DataContext = this;
            utils.ClearOutputURIs();
            // The handler is only attached while the page is active, from OnEntered until OnLeave.
            this.mainWindowClosing = new CancelEventHandler(MainWindow_Closing);

        }

        /********************************************************************
        * private methods
        * *****************************************************************/
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // While a job runs and the user has not aborted, closing is cancelled and a message
            // asks to stop the process first; after an abort the close goes through.
            if (false == m_Abort)
            {
                e.Cancel = true;
                log.Info("ProgressPage- MainWindow_Closing");
                MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow, Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                                                     Lang._("MovieShrinkBurn.ProgressPage.Message.IsInProcess.text", "A process is running. Please stop the process first."),
                                                     false);
            }
        }

        void m_ProgressInfoTimer_Tick(object sender, EventArgs e)
        {
            // Elapsed seconds since OnEntered, from millisecond timestamps.
            double currTime = (TimeManager.TimeMillis - m_StartProgressTime) / 1000.0;
            double remainingTime = 0.0;
            // Stays at -1 when fewer than 5 seconds have passed; the remaining-time branch only
            // runs past 60 seconds, so it never sees this value.
            double progress = -1.0;
            const double minimumTime = 5.0;
            const double minimumTimeForRemainingTime = 60.0;

            // For the first 5 seconds the project is not polled and the bar stays at its current
            // value.
            if(currTime >= minimumTime)
            {
                // CompleteProgress is treated as a fraction in 0..1, scaled to percent for the
                // bar.
                progress = m_ProgressProject.CompleteProgress;
                this.Progress = progress * 100.0;
            }
            // Remaining time is estimated only after 60 seconds, as total estimate minus elapsed:
            // at 90 s with progress 0.3 the total is 300 s, so 210 s remain. Elapsed time on
            // screen also only starts updating here.
            if (currTime > minimumTimeForRemainingTime)
            {
                remainingTime = (currTime / progress) - currTime;
                if(currTime >= 0)
                {
                    this.CurrentTimeSeconds = currTime;
                }
                // Progress 0 gives an infinite estimate and a progress above 1 a negative one;
                // both show as 0.
                if(remainingTime >= 0 && !double.IsInfinity(remainingTime))
                {
                    this.RemainingTimeSeconds = remainingTime;
                }
                else
                {
                    this.RemainingTimeSeconds = 0.0;
                }
            }
        }

        /// <summary>
        /// Adding a SortDescription on the items view makes the list re-sort by IndexPriority
        /// ascending; the dispatcher call moves this onto the UI thread because the event may come
        /// from the worker.
        /// </summary>
        private void m_ProgressList_IndexPriorityChanged(object sender, EventArgs e)
        {
            //let the collectionview to resort the list -> we must do that in the ui thread
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                this.progressListBox.Items.SortDescriptions.Add(
                    new SortDescription("IndexPriority", ListSortDirection.Ascending))));
        }

        private void abortProgress_Click(object sender, RoutedEventArgs e)
        {
            // A null worker means nothing is running or DoWork has already finished, so the click
            // does nothing.
            if (null != this.worker)
            {
                log.Info("User has abort the process");
                // The flag is set before CancelAsync so the project's IsProgressAbort poll and the
                // closing check see the abort at once.
                m_Abort = true;
                // Stopping the timer freezes the displayed progress while cancellation finishes.
                this.m_ProgressInfoTimer.Stop();
                this.worker.CancelAsync();
                // The status window has no close button and stays up until
                // backWorker_RunWorkerCompleted hides it.
                this.statusWin = new StatusWindow(AppInfo.Instance.MainWindow);
                this.statusWin.Owner = Application.Current.MainWindow;
                this.statusWin.Maximum = m_StatusWinCount;
                this.statusWin.IsCloseButtonVisible = false;
                this.statusWin.ShowWindow();
            }
        }


        /********************************************************************
        * implement IWizardPage
        * *****************************************************************/
        public bool CanLeavePage(bool nextPage)
        {
            // No checks are made; the page can always be left in either direction.
            return true;
        }

        public string HelpTopic
        {
            get { return GlobalDefines.HelpIDProgressPage; }
        }

        public IWizardPage Next
        {
            get;
            set;
        }

        public void OnEnter(bool nextPage)
        {
            // Hides the wizard navigation and disables the home button, so the page is left only
            // through backWorker_RunWorkerCompleted calling NextPage.
            AppInfo.Instance.MainWindowTitleControl.PageTitle = m_PageTitle;
            AppInfo.Instance.Wizard.HideNavigationControl(false);
            AppInfo.Instance.MainWindowTitleControl.IsHomeButtonEnabled = false;
            m_StatusWinCount = 0;
            // Writing the backing fields directly raises no PropertyChanged and does not touch the
            // taskbar, so bound views keep their values until the timer next sets the properties.
            m_Progress = 0.0;
            m_CurrentTimeSeconds = 0.0;
            m_RemainingTimeSeconds = 0.0;
            progressCounterLabel.Visibility = Visibility.Hidden;
            // Setting through the properties notifies the bound counter label, which is hidden
            // here.
            ProgressDenominator = AppInfo.Instance.MSBObject.MovieItemList.Count;
            ProgressCounter = 0;
            // Normal state makes the taskbar button show the value that the Progress setter
            // writes.
            Application.Current.MainWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
            Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = 0;

            // Collect data for analytics
            if (AppInfo.Instance.MSBObject.Category == MovieShrinkBurn.Enumerations.Categories.Category.msb_DVD_BluRay)
            {
                // Format text is compared exactly and case-sensitively; an unmatched format is
                // only logged, and the project is still built below.
                if (AppInfo.Instance.MSBObject.Format.Text.Equals("DVD"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_DISC_DVD);
                }
                else if (AppInfo.Instance.MSBObject.Format.Text.Equals("Blu-ray"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_DISC_BD);
                }
                else
                {
                    log.Error(string.Format("Unknown format '{0}' for disc project", AppInfo.Instance.MSBObject.Format.Text));
                }
            }
            else if (AppInfo.Instance.MSBObject.Category == MovieShrinkBurn.Enumerations.Categories.Category.msb_Devices)
            {
                if (AppInfo.Instance.MSBObject.Format.Text.Equals("Apple"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_DEVICE_APPLE);
                }
                else if (AppInfo.Instance.MSBObject.Format.Text.Equals("Sony"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_DEVICE_SONY);
                }
                else if (AppInfo.Instance.MSBObject.Format.Text.Equals("Android"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_DEVICE_ANDROID);
                }
                else if (AppInfo.Instance.MSBObject.Format.Text.Equals("Microsoft"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_DEVICE_MICROSOFT);
                }
                else
                {
                    log.Error(string.Format("Unknown format '{0}' for device project", AppInfo.Instance.MSBObject.Format.Text));
                }
            }
            else if (AppInfo.Instance.MSBObject.Category == MovieShrinkBurn.Enumerations.Categories.Category.msb_Upload)
            {
                if (AppInfo.Instance.MSBObject.Format.Text.Equals("YouTube"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_UPLOAD_YOUTUBE);
                }
                else if (AppInfo.Instance.MSBObject.Format.Text.Equals("Dailymotion"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_UPLOAD_DAILYMOTION);
                }
                else if (AppInfo.Instance.MSBObject.Format.Text.Equals("Facebook"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_UPLOAD_FACEBOOK);
                }
                else if (AppInfo.Instance.MSBObject.Format.Text.Equals("Vimeo"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_UPLOAD_VIMEO);
                }
                else if (AppInfo.Instance.MSBObject.Format.Text.Equals("MyVideo"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_UPLOAD_MYVIDEO);
                }
                else
                {
                    log.Error(string.Format("Unknown format '{0}' for upload project", AppInfo.Instance.MSBObject.Format.Text));
                }
            }
            else if (AppInfo.Instance.MSBObject.Category == MovieShrinkBurn.Enumerations.Categories.Category.msb_Convert)
            {
                if (AppInfo.Instance.MSBObject.Format.Text.Equals("AVI"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_CONVERT_AVI);
                }
                else if (AppInfo.Instance.MSBObject.Format.Text.Equals("WMV"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_CONVERT_WMV);
                }
                else if (AppInfo.Instance.MSBObject.Format.Text.Equals("MPG"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_CONVERT_MPG);
                }
                else if (AppInfo.Instance.MSBObject.Format.Text.Equals("MP4"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_CONVERT_MP4);
                }
                else if (AppInfo.Instance.MSBObject.Format.Text.Equals("MKV"))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESHRINKBURN_PROJECTS_CONVERT_MKV);
                }
                else
                {
                    log.Error(string.Format("Unknown format '{0}' for convert project", AppInfo.Instance.MSBObject.Format.Text));
                }
            }

                // Preparing project
            if (AppInfo.Instance.MSBObject.Category == MovieShrinkBurn.Enumerations.Categories.Category.msb_Convert
                || AppInfo.Instance.MSBObject.Category == MovieShrinkBurn.Enumerations.Categories.Category.msb_Devices)
            {
                Classes.ProgressVideoEncoderProject progress = new Classes.ProgressVideoEncoderProject(AppInfo.Instance.MSBObject.MovieItemList, this.m_ProgressList,
                                                                                                          AppInfo.Instance.MSBObject.Profile,
                                                                                                          AppInfo.Instance.MSBObject.TargetUri);
                progress.IsProgressAbort += project_IsProgressAbort;
                m_ProgressProject = progress;
            }
            if (AppInfo.Instance.MSBObject.Category == MovieShrinkBurn.Enumerations.Categories.Category.msb_DVD_BluRay)
            {
                // A DVD burn project takes no profile; the Blu-ray project takes both the profile
                // and the burning data.
                if (AppInfo.Instance.MSBObject.IsBurnDvd)
                {
                    Classes.ProgressBurnDVDProject progress = new Classes.ProgressBurnDVDProject(AppInfo.Instance.MSBObject.MovieItemList, this.m_ProgressList,
                                                                                                    AppInfo.Instance.MSBObject.BurningData);
                    // Each project gets project_IsProgressAbort so it can poll the page's abort
                    // flag while it runs.
                    progress.IsProgressAbort += project_IsProgressAbort;
                    m_ProgressProject = progress;
                }
                else
                {
                    Classes.ProgressBurnBlurayProject progress = new Classes.ProgressBurnBlurayProject(AppInfo.Instance.MSBObject.MovieItemList, this.m_ProgressList,
                                                                                                       AppInfo.Instance.MSBObject.Profile,
                                                                                                       AppInfo.Instance.MSBObject.BurningData);
                    progress.IsProgressAbort += project_IsProgressAbort;
                    m_ProgressProject = progress;
                }

            }
            if (AppInfo.Instance.MSBObject.Category == MovieShrinkBurn.Enumerations.Categories.Category.msb_Upload)
            {
                // Only the exact lowercase keys "youtube" and "dailymotion" select an uploader;
                // any other key, including a missing one, leaves msb_only_convert.
                string portalUploaderKey = AppInfo.Instance.MSBObject.Format.GetParamter("portaluploaderkey");
                UploadType portalType = UploadType.msb_only_convert;

                if("youtube".Equals(portalUploaderKey))
                {
                    portalType = UploadType.msb_upload_YouTube;
                }
                else if("dailymotion".Equals(portalUploaderKey))
                {
                    portalType = UploadType.msb_upload_Dailymotion;
                }

                switch (portalType)
                {
                    case UploadType.msb_upload_YouTube:
                    case UploadType.msb_upload_Dailymotion:
                        Classes.ProgressUploadItem progress = new Classes.ProgressUploadItem(portalUploaderKey,
                                                                                                    AppInfo.Instance.MSBObject.MovieItemList, this.m_ProgressList,
                                                                                                    AppInfo.Instance.MSBObject.Profile,
                                                                                                    AppInfo.Instance.MSBObject.TargetUri);
                        progress.IsProgressAbort += project_IsProgressAbort;
                        m_ProgressProject = progress;
                        break;
                    // Every other upload format is only converted to TargetUri by the encoder
                    // project, with nothing uploaded.
                    default:
                        Classes.ProgressVideoEncoderProject convert_progress = new Classes.ProgressVideoEncoderProject(AppInfo.Instance.MSBObject.MovieItemList, this.m_ProgressList,
                                                                                          AppInfo.Instance.MSBObject.Profile,
                                                                                          AppInfo.Instance.MSBObject.TargetUri);
                        convert_progress.IsProgressAbort += project_IsProgressAbort;
                        m_ProgressProject = convert_progress;
                        break;
                }
            }
            // The sort listener is attached only when a project exists, and the direct call
            // applies the initial sort before any item requests one.
            if (null != m_ProgressProject)
            {
                // add a listener to listen for requests to sort the progress list
                m_IndexPriorityChangedCallback = this.m_ProgressList_IndexPriorityChanged;
                m_ProgressList.IndexPriorityChanged += m_IndexPriorityChangedCallback;
                m_ProgressList_IndexPriorityChanged(this, null);
            }
        }

        private bool project_IsProgressAbort()
        {
            // Polled by the running project, so an abort click reaches work already in progress.
            return m_Abort;
        }

        public void OnEntered(bool nextPage)
        {
            // The closing guard is attached here rather than in the constructor so it holds only
            // while work can run.
            AppInfo.Instance.MainWindow.MainWindowClosing += this.mainWindowClosing;
            // Reset before the worker starts; otherwise an abort from an earlier run would make
            // the new project stop at once.
            m_Abort = false;
            // The start time is taken before the timer starts so the first tick measures from this
            // moment.
            m_StartProgressTime = TimeManager.TimeMillis;
            this.m_ProgressInfoTimer.Start();
            this.worker = new AshBackgroundWorker();
            this.worker.DoWork += new DoWorkEventHandler(runProgressWorker_DoWork);
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backWorker_RunWorkerCompleted);
            // Cancellation support is needed for the CancelAsync call in abortProgress_Click.
            this.worker.WorkerSupportsCancellation = true;
            this.worker.RunWorkerAsync();
        }

        private void runProgressWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Boolean result = false;

            // When the burning data asks for an erase, the disc is erased first, before the
            // project runs.
            if (AppInfo.Instance.MSBObject.BurningData != null 
                && AppInfo.Instance.MSBObject.BurningData.IsEraseDisc)
            {
                ProgressEraseDiscItem progress = null;
                // The erase item is created and finished through synchronous Dispatcher.Invoke
                // calls, while its Run executes on the worker thread between them; the erase
                // outcome does not affect the result below.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(()=>{progress = new ProgressEraseDiscItem(this.m_ProgressList, AppInfo.Instance.MSBObject.BurningData);}));
                progress.Run();
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { progress.RunFinish(); }));
            }

            // With no project, result stays false and the run counts as cancelled.
            if (null != m_ProgressProject)
            {
                // The project receives the event args, so it can see the worker's cancellation
                // state.
                result = m_ProgressProject.Run(e);
            }

            if (!result)
            {
                // Setting Cancel makes the completion handler see Cancelled and record failure.
                e.Cancel = true;
            }

            // Clearing the reference disables the abort button for the rest of the run.
            this.worker = null;
        }

        private void backWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.m_StatusWinCount = 0;

            // The status window exists only if the user aborted.
            if (null != this.statusWin)
            {
                this.statusWin.HideWindow();
                this.statusWin = null;
            }

            // Success needs both a true result from the project and no user abort: a run that
            // returns true after the abort button was clicked still counts as failed.
            if (!e.Cancelled && !m_Abort)
            {
                AppInfo.Instance.SuccessfulProgress = true;
            }
            else
            {
                AppInfo.Instance.SuccessfulProgress = false;
            }
            log.Info("SuccessfullProgress: "+AppInfo.Instance.SuccessfulProgress.ToString());
            Application.Current.MainWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
            Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = 0;
            // After an abort the timer has already been stopped, so it is only stopped here when
            // still running.
            if (this.m_ProgressInfoTimer.IsEnabled)
            {
                this.m_ProgressInfoTimer.Stop();
            }

            // The wizard advances whether the run succeeded or not; the next page reads
            // SuccessfulProgress.
            AppInfo.Instance.Wizard.NextPage();
        }

        public void OnLeave(bool nextPage)
        {
            // Detaches the closing guard so the window can close freely once this page is gone.
            AppInfo.Instance.MainWindow.MainWindowClosing -= this.mainWindowClosing;
            if (null != m_IndexPriorityChangedCallback)
            {
                m_ProgressList.IndexPriorityChanged -= this.m_IndexPriorityChangedCallback;
                m_IndexPriorityChangedCallback = null;
            }
            // Dropping the project and clearing the list gives the next OnEnter a fresh start; the
            // progress values are reset in OnEnter, not here.
            m_ProgressProject = null;
            m_ProgressList.Clear();
        }


        public IWizardPage Prev
        {
            get;
            set;
        }

        /********************************************************************
        * implement INotifyPropertyChanged
        * *****************************************************************/
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the bound properties; the null check covers the case with no
        /// subscriber.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
