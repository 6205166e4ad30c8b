/*
 * Wraps a cloned optical-drive object from the Adav2 interop layer as a bindable item for a drive
 * selection list. It exposes the drive's path, name, disc state and write speeds, plus an icon
 * chosen from that state. TriggerReload starts a background worker that can reload the drive and
 * reads the disc's write speeds. When the worker completes, UpdateControls copies the speeds,
 * appends a 0.0 entry and asks the OnDriveOkCheck handlers whether the disc is acceptable.
 * IsLoading, IsSelected and IsDiscOk raise notifications for the dependent DriveIcon and
 * AreDriveSpeedsSelectable properties, and m_bIsDisposed tells late worker callbacks to do
 * nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Media;

using Adav2.Interop;
using Adav2.Interop.Types;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieShrinkBurn.Classes;

namespace MovieShrinkBurn.Classes.Adav
{
    public class CustomDrive : BaseBindingItem, IDisposable
    {
        /// <summary>
        /// Handlers receive the CustomDrive itself as object and return whether its disc is
        /// acceptable; if several handlers are attached, the call in UpdateControls yields the last
        /// one's result.
        /// </summary>
        public delegate bool DriveOkHandler(object driveToCheck);
        public event DriveOkHandler OnDriveOkCheck;

        #region Properties
        /// <summary>
        /// ADAVDrive used for the work in this class
        /// </summary>
        public Drive ADAVDrive { get; protected set; }
        #endregion

        #region Dtors
        /// <summary>
        /// Runs the same cleanup as Dispose when the object is collected without having been
        /// disposed; the m_bIsDisposed check in DisposeInstance keeps the cleanup from running
        /// twice.
        /// </summary>
        ~CustomDrive()
        {
            Dispose();
        }
        #endregion

        #region Member
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Kept so that DisposeInstance can unsubscribe exactly the handler the constructor
        /// attached.
        /// </summary>
        private DriveOkHandler m_onDriveOkCheckCallback = null;

        /// <summary>
        /// The most recently started reload worker; worker_ReloadWorkerDoWork sets it back to null
        /// when it ends, and the wait loop in DisposeInstance polls for that.
        /// </summary>
        private AshBackgroundWorker reloadWorker = null;
        private ObservableCollection<double> m_WriteSpeeds;
        #endregion Member

        private string m_Name = "";
        private string m_Path = "";
        private bool m_bIsLoading = false;
        private bool m_bIsSelected = false;
        private bool m_bIsDiscOk = false;
        private bool m_bIsDisposed = false;
        /// <summary>
        /// -1 means no speed is selected; UpdateControls sets it to the index of the appended 0.0
        /// entry.
        /// </summary>
        private int m_nSelectedDriveSpeedIndex = -1;

        public CustomDrive(Adav2.Interop.Drive drive, DriveOkHandler onDriveOkCheckCallback, bool bMakeFullReload = false)
        {
            // Clone the instance not to deal with references from outside
            ADAVDrive = (Drive)drive.Clone();
            // Nothing else is set up for a null clone, so Disc, TriggerReload, UpdateControls and
            // OpenTray all take their null-drive paths.
            if (ADAVDrive == null)
                return;

            // Get properties like name and path directly from 
            // the ADAVDrive not to touch it again.
            Path = ADAVDrive.Path;
            Name = ADAVDrive.Name;

            // Set External Ok Callback
            if (onDriveOkCheckCallback != null)
            {
                m_onDriveOkCheckCallback = onDriveOkCheckCallback;
                OnDriveOkCheck += m_onDriveOkCheckCallback;
            }

            // bMakeFullReload defaults to false, so by default the worker only reads the disc
            // state without calling drive.Reload; IsLoading stays true until the worker completes.
            TriggerReload(bMakeFullReload);          
            m_WriteSpeeds = new ObservableCollection<double>();
        }


        #region Properties & Setters
        public string Name
        {
            get
            {
                try
                {
                    // Reads the drive on every access and refreshes the m_Name cache; once the
                    // drive has been disposed and set to null, the resulting exception is logged
                    // and an empty string is returned.
                    m_Name = ADAVDrive.Name;
                    return m_Name;
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                    return String.Empty;
                }
            }
            // The setter only changes the cache, which the getter overwrites on its next call.
            set { m_Name = value; }
        }

        public string Path
        {
            get
            {
                try
                {
                    // Same pattern as Name: the m_Path cache is refreshed from the drive, and
                    // DriveLetter reads that cache.
                    m_Path = ADAVDrive.Path;
                    return m_Path;
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                    return String.Empty;
                }
            }
            set { m_Path = value; }
        }

        public string DriveLetter
        {
            get
            {
                if (m_Path != null)
                {
                    // Takes the first character of the cached path without querying the drive, so
                    // it reflects the last Path that was read or set.
                    return m_Path.Substring(0, 1);
                }
                return null;
            }
        }

        public string DriveDisplayString
        {
            get
            {
                // For Path "E:" and Name "Drive" the result is "E: ( Drive )".
                return String.Format("{0} ( {1} )", Path, Name);
            }
        }

        public Disc Disc
        {
            get
            {

                // Returns null in the designer, after disposal, or when the drive reports no disc,
                // so bindings can treat null as no disc.
                if (BaseBindingItem.IsInDesignMode ||
                    ADAVDrive == null ||
                    !ADAVDrive.HasDisc)
                {
                    return null;
                }
                return ADAVDrive.Disc; 
            }
        }  

        public bool IsDiscOk
        {
            get
            {
                return m_bIsDiscOk;
            }
            protected set
            {
                // The equality check suppresses notifications when nothing changes; DriveIcon is
                // raised too because its image depends on this flag.
                if (m_bIsDiscOk == value)
                {
                    return;
                }
                m_bIsDiscOk = value;
                OnPropertyChanged("IsDiscOk");
                OnPropertyChanged("DriveIcon");
            }
        }

        public bool IsSelected
        {
            get
            {
                return m_bIsSelected;
            }
            set
            {
                if (value == m_bIsSelected)
                {
                    return;
                }
                m_bIsSelected = value;
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("DriveIcon");
                // Selection changes both the icon suffix and whether speeds can be chosen, so both
                // dependent properties are notified.
                OnPropertyChanged("AreDriveSpeedsSelectable");
            }
        }

        public bool AreDriveSpeedsSelectable
        {
            get
            {
                // Speeds are selectable only when no reload is running, at least one speed is
                // loaded and this drive is selected; IsLoading, IsSelected and UpdateControls
                // raise this property when its inputs change.
                return (!IsLoading 
                    && m_WriteSpeeds != null 
                    && m_WriteSpeeds.Count > 0 
                    && IsSelected);
            }
        }

        public int SelectedDriveSpeedIndex
        {
            get
            {
                return m_nSelectedDriveSpeedIndex;
            }
            set
            {
                // Unlike the other setters there is no equality check, so every assignment raises
                // a notification.
                m_nSelectedDriveSpeedIndex = value;
                OnPropertyChanged("SelectedDriveSpeedIndex");
            }
        }

        public ImageSource DriveIcon
        {
            get
            {
                // Picks the first matching state in the order loading, no disc, disc ok, disc not
                // ok, then appends ".Selected" for the selected variant; for example, a selected
                // drive with an acceptable disc uses the key ending in "Drive.Ok.Selected".
                string resourceKey = null;
                if (IsLoading)
                {
                    resourceKey = "MovieShrinkBurn.DriveSelectionPage.Drive.Loading";
                }
                else if (!HasDisc)
                {
                    resourceKey = "MovieShrinkBurn.DriveSelectionPage.Drive.NoDisc";
                }
                else if (IsDiscOk)
                {
                    resourceKey = "MovieShrinkBurn.DriveSelectionPage.Drive.Ok";
                }
                else
                {
                    resourceKey = "MovieShrinkBurn.DriveSelectionPage.Drive.NotOk";
                }

                if (resourceKey != null &&
                    resourceKey.Length > 0)
                {
                    if (IsSelected)
                    {
                        resourceKey += ".Selected";
                    }

                    // Looks the key up in the application-wide resources, so all eight key
                    // variants (four states, each plain or selected) have to be defined there as
                    // images.
                    return (System.Windows.Media.ImageSource)System.Windows.Application.Current.Resources[resourceKey];
                }
                return null;
            }

        }

        public bool HasDisc
        {
            get
            {
                try
                {
                    // Any exception from the drive, including access after disposal, is logged and
                    // reported as no disc.
                    return ADAVDrive.HasDisc;
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                    return false;
                }
            }
        }
        #endregion Properties & Setters

        #region Interface Methods
        public bool OpenTray()
        {
            Drive drive = ADAVDrive;
            // With no drive there is nothing to open, and the call reports success.
            if (drive == null)
                return true;

            // Set before the blocking Open call so the icon shows the loading state while the tray
            // moves.
            IsLoading = true;
            bool bOpened = false;
            try
            {
                drive.Open();

                bOpened = true;
            }
            catch (ADAVException ex)
            {
                log.Exception(ex);
                bOpened = false;
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                bOpened = false;
            }
            finally
            {
                // Only clears the local reference; ADAVDrive is still held and later disposed by
                // this object.
                drive = null;
            }

            if (bOpened)
            {
                // On success, TriggerReload defaults to a full reload and keeps IsLoading true
                // until its worker completes; on failure the flag is cleared here because no
                // worker will clear it.
                TriggerReload();
            }
            else
            {                
                IsLoading = false;
            }

            return bOpened;
        }

        public bool IsLoading
        {
            get
            {
                return m_bIsLoading;
            }
            set
            {
                // There is no equality check, so each assignment raises IsLoading and both of its
                // dependent properties.
                m_bIsLoading = value;
                OnPropertyChanged("IsLoading");
                OnPropertyChanged("AreDriveSpeedsSelectable");
                OnPropertyChanged("DriveIcon");
            }
        }

        public ObservableCollection<double> WriteSpeeds
        {
            get
            {
                return m_WriteSpeeds;
            }
            set
            {
                m_WriteSpeeds = value;
                OnPropertyChanged("WriteSpeeds");
            }
        }

        public void TriggerReload(bool bReloadDrive = true)
        {
            Drive drive = ADAVDrive;
            if (drive == null)
                return;

            ReloadWorkerParameter reloadWorkerParameter = new ReloadWorkerParameter();
            // The drive reference is captured here and passed to the worker through its argument,
            // rather than being read from ADAVDrive on the background thread.
            reloadWorkerParameter.DoReloadDrive = bReloadDrive;
            reloadWorkerParameter.Drive = drive;

            // Each call creates a new worker that replaces reloadWorker; IsLoading is set before
            // the worker starts so that the completion handler's reset always comes afterwards.
            reloadWorker = new AshBackgroundWorker();
            reloadWorker.DoWork += new DoWorkEventHandler(worker_ReloadWorkerDoWork);
            reloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_ReloadWorkerCompleted);
            IsLoading = true;
            reloadWorker.RunWorkerAsync(reloadWorkerParameter);
        }

        protected void UpdateControls(ReloadWorkerResult newDriveData)
        {
            Drive drive = ADAVDrive;
            if (drive == null)
                return;

            // Update to latest values from ADAV
            Path = drive.Path;
            Name = drive.Name;

            // Speeds from an earlier reload are dropped first; when newDriveData is null (no disc,
            // or a failed reload) the list stays empty.
            WriteSpeeds.Clear();
            int nWriteSpeed = -1;

            //Drive from BackgroundWorkerData
            if (newDriveData != null && newDriveData.DriveSpeeds != null)
            {
                try
                {
                    for (int index = 0; index < newDriveData.DriveSpeeds.Count; index++)
                    {
                        double currentSpeed = newDriveData.DriveSpeeds[index];                                             
                        WriteSpeeds.Add(currentSpeed);                     
                    }
                                       
                    //Add 0 speed for having highest possible burn support
                    const double zeroSpeed = 0.0;
                    WriteSpeeds.Add(zeroSpeed);

                    // nWriteSpeed is still -1 at this point, so the selection always lands on the
                    // last entry, the appended 0.0; for speeds 4 and 8 the list becomes 4, 8, 0
                    // and the index is 2.
                    if (nWriteSpeed < 0)
                        nWriteSpeed = WriteSpeeds.Count() - 1;


                    SelectedDriveSpeedIndex = nWriteSpeed;
                }
                catch (Exception ex)
                {
                    log.Info("Exception in CustomDrive.UpdateControls");
                    log.Exception(ex);
                }
            }
           
            // Raised explicitly because WriteSpeeds changes through Clear and Add, which do not
            // pass through any setter of this class.
            OnPropertyChanged("AreDriveSpeedsSelectable");
            
            //Call the event to get if this drive is ok
            if (OnDriveOkCheck != null)
            {
               // The drive-ok decision comes from the attached handlers; with none attached, the
               // disc counts as not ok.
               IsDiscOk = OnDriveOkCheck(this);
            }
            else
            {
                IsDiscOk = false;
            }

            // Remove all drive speeds if disc is not ok
            if (!IsDiscOk)
            {
                // Leaves a rejected disc with no speeds to offer.
                WriteSpeeds.Clear();
            }
        }
        #endregion Interface Methods

        #region Events
        /// <summary>
        /// Carries the drive and the reload flag from TriggerReload to the background handler.
        /// </summary>
        protected class ReloadWorkerParameter
        {
            public Drive Drive { get; set; }
            public bool DoReloadDrive { get; set; }
        }

        /// <summary>
        /// Result of one reload; DriveSpeeds stays null unless the drive had a disc, and the worker
        /// passes no result at all when no disc was found.
        /// </summary>
        protected class ReloadWorkerResult
        {
            public ReloadWorkerResult(string sDrivePath)
            {
                DrivePath = sDrivePath;
                DriveSpeeds = null;
            }

            public string DrivePath { get; set; }
            public ReadOnlyCollection<double> DriveSpeeds { get; set; }
        }

        private void worker_ReloadWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A reload that finishes after disposal must not touch ADAVDrive or WriteSpeeds, which
            // DisposeInstance has already released.
            if (m_bIsDisposed)
            {
                return;
            }

            // A reload that failed is logged and handled like one that found no disc.
            if (e.Error != null)
                log.Exception(e.Error);
            // Result is read only when Error is null, because reading
            // RunWorkerCompletedEventArgs.Result after a failure rethrows the worker's exception.
            ReloadWorkerResult reloadWorkerResult = e.Error == null ? e.Result as ReloadWorkerResult : null;
            UpdateControls(reloadWorkerResult);

            // Cleared only after UpdateControls, so the final icon reflects the new disc state.
            IsLoading = false;
        }

        /// <summary>
        /// Holds the same lock as DisposeInstance, so the drive is never disposed while it is used
        /// here; a worker that starts after Dispose leaves the released drive alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void worker_ReloadWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            ReloadWorkerParameter reloadWorkerParameter = e.Argument as ReloadWorkerParameter;
            // A null result tells the completion handler that no disc was found.
            e.Result = null;

            if (!m_bIsDisposed && reloadWorkerParameter != null && reloadWorkerParameter.Drive != null)
            {            
                Drive drive = reloadWorkerParameter.Drive;
                ReloadWorkerResult reloadWorkerResult = new ReloadWorkerResult(drive.Path);
                if (reloadWorkerParameter.DoReloadDrive)
                {
                    // drive.Reload is called only when a reload was requested; otherwise the
                    // drive's present state is read as it is.
                    drive.Reload();
                }

                if (drive.HasDisc)
                {
                    // Speeds are requested in the x unit of DriveSpeedUnits; a drive without a
                    // disc leaves e.Result null.
                    reloadWorkerResult.DriveSpeeds = drive.Disc.GetWriteSpeeds(DriveSpeedUnits.Drivespeedunits_x);

                    e.Result = reloadWorkerResult;
                }

            }
            else 
            { 
                if(reloadWorkerParameter == null)
                    log.Warning("AdavDrive.worker_DoWork: workerParams==null");

                if((reloadWorkerParameter != null) && (reloadWorkerParameter.Drive == null))
                    log.Warning("AdavDrive.worker_DoWork: workerParams.Drive = null");
            }
            // Cleared on every path, here on the worker thread, so that the wait loop in
            // DisposeInstance can stop.
            reloadWorker = null;
        }
        #endregion Events

        #region Cleanup

        /// <summary>
        /// Synchronized locks on this instance, so Dispose and the finalizer never clean up at the
        /// same time, nor while a reload worker uses the drive. m_bIsDisposed turns any second call
        /// into a no-op.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void DisposeInstance()
        {
            if (!m_bIsDisposed)
            {
                // Set first so that the completion handler and any worker that runs later skip
                // their work.
                m_bIsDisposed = true;

                if (m_bIsLoading)
                {
                    //1500ms maximum time to wait for reloadWorker to become ready
                    if (reloadWorker != null)
                    {
                        int numRetry = 30; //No of tries
                        // Polls until the DoWork handler clears reloadWorker or the retries run
                        // out; in either case the cleanup continues.
                        while (reloadWorker != null)
                        {
                            Thread.Sleep(50);
                            numRetry--;

                            //Jump out on rety timeout
                            if (numRetry <= 0)
                                break;
                        }
                    }
                    m_bIsLoading = false;
                }

                if (ADAVDrive != null)
                {
                    // The drive is the clone made in the constructor, so this object disposes it.
                    ADAVDrive.Dispose();
                    ADAVDrive = null;
                }

                if (m_onDriveOkCheckCallback != null)
                {
                    OnDriveOkCheck -= m_onDriveOkCheckCallback;
                }
                m_onDriveOkCheckCallback = null;

                if (m_WriteSpeeds != null)
                {
                    m_WriteSpeeds.Clear();
                    // After disposal, WriteSpeeds returns null.
                    m_WriteSpeeds = null;
                }
            }
        }

        public void Dispose()
        {
            DisposeInstance();
            // The finalizer is suppressed because the cleanup has already run.
            GC.SuppressFinalize(this);
        }
        #endregion Cleanup
    }
}
