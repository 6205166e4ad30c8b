/*
 * Wizard page where the user picks an optical drive or a target folder for the burn output. The
 * constructor refreshes the drives and binds the page to the shared burning data. OnEnter and
 * OnEntered fill the label, title and last folder, hook the drive change callback and start a
 * background worker that lists drives and adds them to Drives on the dispatcher. CanLeavePage
 * validates the choice in a fixed order, and OnLeave unhooks the callback and writes selection,
 * speed, title and folder back to the shared data and the registry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading;
using Common;
using MovieShrinkBurn.Classes.Adav;
using System.IO;
using Ash_Lang2.Interop;
using Adav2.Interop;
using MovieShrinkBurn.Classes;
using MovieShrinkBurn.Controls.Dialog;
using Peru;
using Adav2.Interop.Types;
using Common.Logging.Interfaces;
using Common.Logging;
using Common.Logging.Classes;
using static Adav2.Interop.ADAV;

namespace MovieShrinkBurn
{
    public partial class DriveSelectionPage : UserControl, IWizardPage
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The burning data from MSBObject, or a new instance when that is null; it is the page's
        /// DataContext, and a forward OnLeave stores it back on MSBObject.
        /// </summary>
        private MovieShrinkBurn.Classes.Adav.BurningData m_burningData;
        /// <summary>
        /// The page's current drive; it reaches the burning data only in a forward OnLeave, and may
        /// be null until a drive is listed or chosen.
        /// </summary>
        private MovieShrinkBurn.Classes.Adav.CustomDrive m_SelectedDrive;

		/// <summary>
		/// Set in OnEntered and set back to null at the end of worker_DoWork, on the worker thread.
		/// </summary>
		AshBackgroundWorker m_Worker = null;

        private string m_PageTitle = "";

        public DriveSelectionPage()
        {
            InitializeComponent();
            m_PageTitle = Lang._("MovieShrinkBurn.TitleControl.DriveSelectionPage", "Select the target drive");

            try
            {
                // A failed refresh is only logged; the page is still built and the worker started
                // in OnEntered lists the drives again.
                AdavHandler.Instance.UpdateDrives();
            }
            catch (Exception ex)
            {
              log.Exception(ex);
            }

            m_burningData = AppInfo.Instance.MSBObject.BurningData;
            if (m_burningData == null) { m_burningData = new BurningData(); }
            DataContext = m_burningData;
        }

        #region IWizardPage Member

        /// <summary>
        /// Checks run in order, and the first failure shows a message and returns false. Folder
        /// mode needs an existing folder whose access control can be read. Disc mode needs a
        /// selected, non-loading drive with a disc that IsDriveOk accepts, loaded write speeds, a
        /// writable or erasable medium, consent to erase a used erasable one, and a positive
        /// quality from the size calculation.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            if (!nextPage) // don't check when going to the prev page
            {
                return true;
            }

            // The erase answer holds only for the disc checked now; folder mode erases nothing.
            m_burningData.IsEraseDisc = false;

            if (saveProjectToFolder.IsChecked.Value)
            {
                string folderPath = m_burningData.SaveToTargetNativePath;

                if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
                {
                    log.Info("NoFolderSelected");
                    MovieShrinkBurnMessagebox.ShowMessage(
                        AppInfo.Instance.MainWindow,
                        Lang._("MovieShrinkBurn.DriveSelectionPage.Caption.NoFolderSelected", "Please select a folder"),
                        Lang._("MovieShrinkBurn.DriveSelectionPage.Message.NoFolderSelected", "Please select a target folder for your disc."),
                        false
                    );

                    return false;
                }

                try
                {
                    // Reading the folder's access control serves as the writability test; only
                    // UnauthorizedAccessException turns into the message, and the returned value
                    // is discarded.
                    Directory.GetAccessControl(folderPath);
                }
                catch (UnauthorizedAccessException)
                {
                    log.Info("NoWritableFolderSelected");
                    MovieShrinkBurnMessagebox.ShowMessage(
                        AppInfo.Instance.MainWindow,
                        Lang._("MovieShrinkBurn.DriveSelectionPage.Caption.NoWritableFolderSelected", "Please select a writable folder"),
                        Lang._("MovieShrinkBurn.DriveSelectionPage.Message.NoWritableFolderSelected", "The selected folder is not writable. Please select a folder with proper access rights."),
                        false
                    );

                    return false;
                }

                return true;
            }

            CustomDrive CustomDrive = m_SelectedDrive;
            if (CustomDrive == null)
            {
                log.Info("NoSelectedDrive");
                MovieShrinkBurnMessagebox.ShowMessage(
                    AppInfo.Instance.MainWindow,
                    Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    Lang._("MovieShrinkBurn.DriveSelectionPage.Message.NoSelectedDrive", "No drive selected. Please select a drive."),
                    false
                );
                return false;
            }

            // IsLoading is set by DriveChangedCallbackFunc when a drive change starts.
            if (CustomDrive != null && CustomDrive.IsLoading)
            {
                log.Info("DriveIsLoading");
                MovieShrinkBurnMessagebox.ShowMessage(
                    AppInfo.Instance.MainWindow,
                    Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    Lang._("MovieShrinkBurn.DriveSelectionPage.Message.DriveIsLoading", "The selected drive is currently loading. Please wait until this process is completed."),
                    false
                );
                return false;
            }

            if (!CustomDrive.HasDisc)
            {
                log.Info("DriveIsEmpty");
                MovieShrinkBurnMessagebox.ShowMessage(
                    AppInfo.Instance.MainWindow,
                    Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    Lang._("MovieShrinkBurn.DriveSelectionPage.Message.DriveIsEmpty", "The drive is empty. Please insert a disc."),
                    false
                );
                return false;
            }

            if (!m_burningData.IsDriveOk(CustomDrive))
            {
                log.Info("InvalidDrive");
                MovieShrinkBurnMessagebox.ShowMessage(
                    AppInfo.Instance.MainWindow,
                    Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    Lang._("MovieShrinkBurn.DriveSelectionPage.Message.InvalidDrive", "Please insert a valid disc."),
                    false
                );
                return false;
            }

            // OnLeave indexes WriteSpeeds with the drive's selected speed index, so an empty list
            // is rejected here.
            if (CustomDrive.WriteSpeeds.Count <= 0)
            {
                log.Info("WriteSpeedNotLoaded");
                MovieShrinkBurnMessagebox.ShowMessage(
                    AppInfo.Instance.MainWindow,
                    Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    Lang._("MovieShrinkBurn.DriveSelectionPage.Message.WriteSpeedNotLoaded", "The write speeds of the selected drive could not be loaded. Please try again."),
                    false
                );
                return false;
            }

            Disc disc = CustomDrive.Disc;

            // check if disc is in use (no write access on medium)
            bool bIsInUse = ((!disc.IsWritable && !disc.IsErasable) || (disc.IsWritable && !disc.IsEmpty && !disc.IsErasable));
            // True when the medium is neither writable nor erasable, or writable yet not empty and
            // not erasable. E.g. writable, holding data, not erasable gives true and is rejected;
            // erasable with data gives false and goes on to the erase question.
            if (bIsInUse)
            {
                log.Info("DiscNotWritable");
                MovieShrinkBurnMessagebox.ShowMessage(
                    AppInfo.Instance.MainWindow,
                    Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    Lang._("MovieShrinkBurn.DriveSelectionPage.Message.DiscNotWritable", "The disc is not writable. Please insert a writable disc."),
                    false
                );
                return false;
            }

            // check if we need to ask to erase an erasable medium
            if (disc.IsErasable && !disc.IsEmpty)
            {
                log.Info("EraseMedium");
                string mediumName = Utils.MediumTypeToString(disc.MediumType);
                string message = Lang._("MovieShrinkBurn.DriveSelectionPage.Message.EraseMedium", "Would you like to erase the %MEDIUMTYPE%?");
                message = message.Replace("%MEDIUMTYPE%", mediumName);

                string header = Lang._("MovieShrinkBurn.DriveSelectionPage.Caption.EraseMedium", "There is data available on the %MEDIUMTYPE%");
                header = header.Replace("%MEDIUMTYPE%", mediumName);

                // Yes sets IsEraseDisc for the later burn; any other answer keeps the page, with
                // the flag still false from the reset above.
                bool ret = MovieShrinkBurnMessagebox.ShowMessage(
                    AppInfo.Instance.MainWindow,
                    header,
                    message,
                    true
                );

                if (ret == true)
                {
                    m_burningData.IsEraseDisc = true;
                }
                else
                {
                    return false;
                }
            }

            // additionnal check for disc space
            DiscQualityCalculator discCalc = new DiscQualityCalculator(
                AppInfo.Instance.MSBObject.MovieItemList,
                AppInfo.Instance.MSBObject.BurningData.SelectedMenuTheme,
                AppInfo.Instance.MSBObject.BurningData.DiscTitleMenu);

            // Stays 0 when the medium matches none of the branches below, such as a Blu-ray medium
            // in DVD mode or a DVD in Blu-ray mode, or when no profile is set, and 0 ends in the
            // not-enough-space message.
            double quality = 0;
            MediumType mediumType = disc.MediumType;
			if (AppInfo.Instance.MSBObject.IsBurnDvd)
			{
				// In DVD mode, single-layer DVD media are all calculated with the 4.7 GB size.
				if (mediumType == MediumType.ADAV_MDT_DVD_R || mediumType == MediumType.ADAV_MDT_DVD_RW || mediumType == MediumType.ADAV_MDT_DVD_RAM || mediumType == MediumType.ADAV_MDT_DVD_PLUS_R || mediumType == MediumType.ADAV_MDT_DVD_PLUS_RW)
				{
					quality = discCalc.GetDVDQuality(MovieStudio.Interop.Video.VideoEncoder.DVDMediaSize.DVDSize);
				}
				// The four dual-layer types use DLDVDSize instead of the single-layer DVDSize.
				if (mediumType == MediumType.ADAV_MDT_DVD_R_DL || mediumType == MediumType.ADAV_MDT_DVD_RW_DL || mediumType == MediumType.ADAV_MDT_DVD_PLUS_R_DL || mediumType == MediumType.ADAV_MDT_DVD_PLUS_RW_DL)
				{
					quality = discCalc.GetDVDQuality(MovieStudio.Interop.Video.VideoEncoder.DVDMediaSize.DLDVDSize);
				}
			}
			else
			{
                if (mediumType == MediumType.ADAV_MDT_BD_R || mediumType == MediumType.ADAV_MDT_BD_RE)
                {
                    FormatProfile _profile = AppInfo.Instance.MSBObject.Profile;
                    if (_profile != null)
                    {
                        // Only the AvcHD profile type passes true to GetBlurayQuality; every other
                        // profile type passes false.
                        if (_profile.ProfileType == MovieStudio.Interop.Profile.Profile.ProfileTypeEnum.AvcHD)
                        {
                            quality = discCalc.GetBlurayQuality(true);
                        }
                        else
                        {
                            quality = discCalc.GetBlurayQuality(false);
                        }
                    }
                }
            }

            discCalc.Dispose();
            // A quality of 0 or below, whether computed or left at the initial 0, means the
            // project does not fit and blocks leaving.
            if (quality <= 0)
            {
                log.Info("NotEnoughSpace");
                string mediumName = Utils.MediumTypeToString(disc.MediumType);
                string text = Lang._("MovieShrinkBurn.DriveSelectionPage.Message.NotEnoughSpace.Text", "There is not enough space on the %MEDIUMTYPE%.\nPlease remove some files or use a medium with more space.");
                text = text.Replace("%MEDIUMTYPE%", mediumName);
                string caption = Lang._("MovieShrinkBurn.DriveSelectionPage.Message.NotEnoughSpace.Caption", "Not enough space");
                MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow, caption, text, false);
                return false;
            }
            return true;
        }

        public string HelpTopic
        {
            get { return GlobalDefines.HelpIDDriveSelectionPage; }
        }

        public IWizardPage Next { get; set; }


        public void OnEnter(bool nextPage)
        {
            discLabel.Text = m_burningData.DiscTitle;
            AppInfo.Instance.MainWindowTitleControl.PageTitle = m_PageTitle;
            // Loads the folder last saved by a forward OnLeave, replacing any folder picked on an
            // earlier visit that did not move forward.
            m_burningData.SaveToTargetNativePath = Peru.Pathes.UriToNativePath(new Peru.Uri(Classes.utils.GetRegistryStringValue(GlobalDefines.REG_LAST_TARGET_FOLDER, "")));
        }

		/// <summary>
		/// Finds the listed drive by the native drive's path and ignores unknown paths. A
		/// DRIVECHANGED_START status only marks the drive as loading; any other status makes it
		/// reload. The Drive wrapper is disposed when the method returns.
		/// </summary>
		public void DriveChangedCallbackFunc(IntPtr ADAVDrive, Adav2.Interop.ADAV.DriveChangeStatus nStatus)
		{
			using (Drive drive = new Drive(ADAVDrive))
			{
				CustomDrive cDrive = GetAdavDriveByPath(drive.Path);
				if (cDrive != null)
				{
					if (nStatus == Adav2.Interop.ADAV.DriveChangeStatus.DRIVECHANGED_START)
					{
						Peru.Debug.WriteLine("-> DriveSelectionPage: suppress Drive reload (" + cDrive.Path + ")");
						cDrive.IsLoading = true;
					}
					else
					{
                        Peru.Debug.WriteLine("-> DriveSelectionPage: Drive reload (" + cDrive.Path + ") @ callback (" + Enum.GetName(typeof(Adav2.Interop.ADAV.DriveChangeStatus), nStatus) + ")");
						cDrive.TriggerReload(true);
					}
				}
			}
		}

		CustomDrive GetAdavDriveByPath(string sPath)
		{
            // Null or empty paths match nothing; otherwise returns the first drive whose Path
            // equals sPath exactly, compared case-sensitively.
            if (sPath == null || sPath.Length < 1) return null;

			foreach (CustomDrive cDrive in m_burningData.Drives)
			{
				if (cDrive.Path == sPath) return cDrive;
			}
			return null;
		}

        public void OnEntered(bool nextPage)
        {
			// Registered here and cleared in OnLeave, so drive changes reach this page between
			// those two calls.
			m_burningData.DriveChangedCallback = DriveChangedCallbackFunc;

            // Starts from the drive stored in the burning data, which a forward OnLeave sets; when
            // it is not null, the worker does not pre-select the first drive.
            m_SelectedDrive = m_burningData.SelectedDrive;
            log.Info("Updating drive list");

			m_Worker = new AshBackgroundWorker();
			m_Worker.DoWork += new DoWorkEventHandler(worker_DoWork);
			m_Worker.RunWorkerAsync();
        }

		/// <summary>
		/// Runs on the worker thread. Dispatcher.Invoke is synchronous, so each lambda finishes on
		/// the dispatcher thread before the using block disposes the drive and before i advances,
		/// which keeps both captured values valid.
		/// </summary>
		void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			int driveCount = AdavHandler.Instance.GetDriveCount();
			for (int i = 0; i < driveCount; ++i)
			{
				try
				{					
					// A drive that fails to open is logged and skipped so the remaining drives are
					// still listed.
					using (Drive drive = AdavHandler.Instance.GetDrive(i))
					{
						if (drive != null) 
						{								
							log.Info("Drive " + drive.ToString());								
							System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(()=>{
								CustomDrive _cDrive = GetAdavDriveByPath(drive.Path);
								if (_cDrive == null) 
								{
									// An unknown path becomes a new CustomDrive; its check handler
									// is built from the delegate DriveOkCheckCallback holds at
									// this moment.
									_cDrive = new CustomDrive(drive, new CustomDrive.DriveOkHandler(m_burningData.DriveOkCheckCallback.Invoke), true);
									m_burningData.Drives.Add(_cDrive);
								}
								else if (_cDrive.IsDiscOk != m_burningData.IsDriveOk(_cDrive))
								{
									// The disc check follows the format, which may have changed since the last visit.
									_cDrive.TriggerReload(false);
								}
								// Pre-selects only the drive at index 0, and only when nothing is
								// selected; if that drive is null or throws, no drive is
								// pre-selected.
								if (m_SelectedDrive == null && i == 0)
								{
									m_SelectedDrive = _cDrive;
									m_SelectedDrive.IsSelected = true;
								}									
							}));
						}
					}
				}
				catch (Exception ex)
				{
					log.Exception(ex);
				}
			}
            m_Worker = null;
		}


        public void OnLeave(bool nextPage)
        {
			// Cleared for both directions, ending the registration made in OnEntered.
			m_burningData.DriveChangedCallback = null;

            if (nextPage) // if we're not going back
            {
                if (saveProjectToFolder.IsChecked == false)
                {
                    // In disc mode, CanLeavePage(true) rejects a null drive and an empty speed
                    // list, the two cases this line cannot handle.
                    m_burningData.SelectedWriteSpeed = m_SelectedDrive.WriteSpeeds[m_SelectedDrive.SelectedDriveSpeedIndex];
                    log.Info("SelectedWriteSpeed: " + m_burningData.SelectedWriteSpeed);
                } 

                // Stored in folder mode as well, where it may be null.
                m_burningData.SelectedDrive = m_SelectedDrive;
                log.Info("SelectedDrive: " + (m_SelectedDrive != null ? m_SelectedDrive.DriveLetter : ""));
                m_burningData.IsSaveToTargetChecked = saveProjectToFolder.IsChecked.Value;
                log.Info("IsSaveToTargetChecked: " + m_burningData.IsSaveToTargetChecked);

                m_burningData.DiscTitle = discLabel.Text;
                log.Info("DiscTitle: " + m_burningData.DiscTitle);

                AppInfo.Instance.MSBObject.BurningData = m_burningData;

                // The registry is written only when the conversion returns a URI, and OnEnter
                // reads this value back.
                Peru.Uri uri = Peru.Pathes.NativePathToUri(m_burningData.SaveToTargetNativePath);
                if (uri != null)
                    Classes.utils.SetRegistryValue(GlobalDefines.REG_LAST_TARGET_FOLDER, uri.ToString());
            }
        }

        public IWizardPage Prev { get; set; }

        #endregion

        /// <summary>
        /// Moves the IsSelected flag with the list selection. E.g. moving from drive A to B clears
        /// A and sets B, and a SelectedIndex of -1 clears the current drive and sets the field to
        /// null.
        /// </summary>
        private void DriveSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox box = sender as ListBox;
            if (box.SelectedIndex >= 0)
            {
                CustomDrive newSelection = (box.SelectedItem as CustomDrive);
                if (m_SelectedDrive != newSelection)
                {
                    // Unselect old drive
                    if (m_SelectedDrive != null)
                        m_SelectedDrive.IsSelected = false;
                    // ... select new drive
                    m_SelectedDrive = newSelection;
                    m_SelectedDrive.IsSelected = true;
                }
            }
            else
            {
                // Unselect drive
                if (m_SelectedDrive != null)
                    m_SelectedDrive.IsSelected = false;
                m_SelectedDrive = null;
            }
        }

        /// <summary>
        /// The command parameter is the drive path; the loading message appears when no drive
        /// matches, the drive has no native handle, or OpenTray returns false.
        /// </summary>
        void OpenTrayClicked_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            bool opened = false;
            CustomDrive cDrive = GetAdavDriveByPath(e.Parameter as string);
            if (cDrive != null && cDrive.ADAVDrive != null)
            {
                opened = cDrive.OpenTray();
            }

            if (!opened)
            {
                log.Info("DriveIsLoading");
                MovieShrinkBurnMessagebox.ShowMessage(
                    AppInfo.Instance.MainWindow,
                    Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    Lang._("MovieShrinkBurn.DriveSelectionPage.Message.DriveIsLoading", "The selected drive is currently loading. Please wait until this process is completed."),
                    false
                );
            }
        }

        /// <summary>
        /// The chosen path is not checked here; CanLeavePage tests that it exists and that its
        /// access control can be read.
        /// </summary>
        private void SelectFolderButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();
            folderDlg.SelectedPath = m_burningData.SaveToTargetNativePath;
            System.Windows.Forms.DialogResult result = folderDlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string strPath = folderDlg.SelectedPath;
                if (strPath != null)
                {
                    log.Info("Select folder");
                    m_burningData.SaveToTargetNativePath = strPath;
                }
            }
        }

    }
}
