/*
 * Wizard page where the user picks the output folder from a folder tree and can create a new
 * subfolder inside it. OnEnter creates the tree control. OnEntered then selects the last folder
 * saved in the registry, if it is still an existing file folder, or else the MyVideos user folder.
 * OnLeave publishes the chosen folder to the shared MSBObject, saves it to the registry and drops
 * the tree control. The flag m_bDoUpdateProjectFolderOnSelect decides whether a tree selection
 * event changes m_TargetUri, so programmatic refreshes can be kept from overwriting the target.
 */
using System.Windows;
using System.Windows.Controls;
using Peru;
using System;
using Common;
using Common.FilesystemTreeview;
using MovieShrinkBurn.Controls.Dialog;
using MovieShrinkBurn.Classes;

namespace MovieShrinkBurn
{

    public partial class TargetFolderPage : UserControl, IWizardPage, Common.FilesystemTreeview.ITreeviewEventListener
    {   
        /// <summary>
        /// The selection flag starts false and stays false until loadDefaultFolder turns it on.
        /// </summary>
        public TargetFolderPage()
        {

            InitializeComponent();

            m_PageTitle = Ash_Lang2.Interop.Lang._("MovieShrinkBurn.TitleControl.TargetFolderPage", "Select the target folder");
            m_bDoUpdateProjectFolderOnSelect = false;
        }

        #region class-members

        /// <summary>
        /// Created in OnEnter and set to null in OnLeave, so each visit binds a new control to
        /// targetTreeview. The methods that use it assume OnEnter has already run.
        /// </summary>
        private IFolderTreeControl m_FolderTreeControl;
        /// <summary>
        /// The chosen target folder, null until a tree selection is accepted. It blocks Next while
        /// null, drives the create-folder button and is the value OnLeave publishes.
        /// </summary>
        private Peru.Uri m_TargetUri;

        /// <summary>
        /// While false, onTreeViewItemSelected ignores selections. It is set true in
        /// loadDefaultFolder and around the SelectFolder call after a folder is created, and reset
        /// to false in OnEnter and OnLeave.
        /// </summary>
        private bool m_bDoUpdateProjectFolderOnSelect = false;

        private string m_PageTitle = "";

        #endregion

        #region IWizardPage implementation

        #region CanLeavePage

        /// <summary>
        /// Only forward navigation is blocked, and only while no target is set; going back is
        /// always allowed. A target that is empty but not null also passes.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            if (nextPage==true)
                if (m_TargetUri == null)
                    return false;
            return true;
        }

        #endregion

        #region HelpTopic

        /// <summary>
        /// Gets the ID of the help topic for this page
        /// </summary>
        public string HelpTopic
        {
            get
            {
                return GlobalDefines.HelpIDTargetFolderPage;
            }
        }

        #endregion

        #region Next

        public IWizardPage Next
        {
            get;
            set;
        }

        #endregion

        #region OnEnter

        public void OnEnter(bool nextPage)
        {
            AppInfo.Instance.MainWindowTitleControl.PageTitle = m_PageTitle;

            // Reset so that selection events raised while the tree is set up cannot set the target
            // before the default folder is chosen.
            m_bDoUpdateProjectFolderOnSelect = false;

            if (m_FolderTreeControl == null)
            {
                // A control is created only when none exists; because OnLeave clears it, each
                // visit gets its own.
                m_FolderTreeControl = new FolderTreeControl(targetTreeview, this);
                
            }
        }

        #endregion

        #region OnEntered

        public void OnEntered(bool nextPage)
        {
            // Runs after entry is complete, when the tree control from OnEnter exists.
            loadDefaultFolder();
        }

        #endregion

        #region OnLeave

        /// <summary>
        /// Is called when the page is left
        /// </summary>
        /// <param name="nextPage">true if next page, false if last page</param>
        public void OnLeave(bool nextPage)
        {
            // Published even when null, so the shared object always gets this page's current
            // choice.
            AppInfo.Instance.MSBObject.TargetUri = m_TargetUri;

            if (m_TargetUri != null)
            {
                // Saved as the Uri text; loadDefaultFolder parses it back on the next visit.
                utils.SetRegistryValue(GlobalDefines.REG_LAST_TARGET_FOLDER, m_TargetUri.ToString());
                log.Info("TargetUri: " + m_TargetUri.ToString());
            }
            else
            {
                log.Info("TargetUri: \" \" ");
            }

            m_bDoUpdateProjectFolderOnSelect = false;

            // Dropping the control makes OnEnter build a new one next time.
            m_FolderTreeControl = null;

        }

        #endregion

        #region Prev

        public IWizardPage Prev
        {
            get;
            set;
        }

        #endregion

        #endregion

        #region methods

        #region loadDefaultFolders

        /// <summary>
        /// Uses the registry value only when it parses to a file-scheme Uri of a folder that
        /// exists; otherwise it keeps MyVideos. For example, a saved folder that has since been
        /// deleted falls back to MyVideos. The flag is turned on just before SelectFolder so that
        /// the selection event it triggers sets m_TargetUri. A failure here is only logged.
        /// </summary>
        private void loadDefaultFolder()
        {
            ///////////////////////
            // get default folders
            Peru.Uri defaultFolder = null;

            defaultFolder = Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.MyVideos);

            string lastDestinationFolderName = utils.GetRegistryStringValue(GlobalDefines.REG_LAST_TARGET_FOLDER, "");
            if (string.IsNullOrWhiteSpace(lastDestinationFolderName) == false)
            {
                Peru.Uri lastDestinationFolderUri = new Peru.Uri(lastDestinationFolderName);
                if (lastDestinationFolderUri.Scheme.Equals("file") == true && Peru.System.FolderExists(lastDestinationFolderUri))
                {
                    // The MyVideos Uri is disposed before it is replaced. A new Uri is built from
                    // the string because lastDestinationFolderUri is disposed right below.
                    if (defaultFolder != null) { defaultFolder.Dispose(); }
                    defaultFolder = new Peru.Uri(lastDestinationFolderName);
                }
                lastDestinationFolderUri.Dispose(); lastDestinationFolderUri = null;
            }

            m_bDoUpdateProjectFolderOnSelect = true;

            try
            {
                m_FolderTreeControl.SelectFolder(defaultFolder);

            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }

        #endregion

        #region event's

        #region create_project_folder

        /// <summary>
        /// Asks for a name in a modal dialog whose validator rejects empty names, invalid names and
        /// names of existing folders. It then creates the folder under m_TargetUri, refreshes the
        /// tree and selects the new folder. If the folder does not exist afterwards, or an
        /// exception is thrown, a message names the path.
        /// </summary>
        private void CreateFolderButton_Click(object sender, EventArgs e)
        {
            // Guards the Uri combine below against a missing or empty target, telling the user
            // instead.
            if (m_TargetUri == null || m_TargetUri.IsEmpty == true)
            {
                log.Info("SelectFolderFirst");
                
                MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
                    Ash_Lang2.Interop.Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    Ash_Lang2.Interop.Lang._("MovieShrinkBurn.TargetFolderPage.Message.SelectFolderFirst", "Please select a folder first."),
                    false);
                
                return;
            }

            EnterTextDialog inputFolderNameDlg = new EnterTextDialog(AppInfo.Instance.MainWindow, 
                Ash_Lang2.Interop.Lang._("MovieShrinkBurn.TargetFolderPage.InputFolderNameDialog.Title", "Enter the folder name"),
                Ash_Lang2.Interop.Lang._("MovieShrinkBurn.TargetFolderPage.InputFolderNameDialog.InputBoxLabel", "Please enter the name of the new folder:"));

            inputFolderNameDlg.OnValidateInputText += inputFolderNameDlg_OnValidateInputText;

            if (inputFolderNameDlg.HandleShowModal())
            {
                /////////////////////////
                // get the relative path
                string strResult = inputFolderNameDlg.InputText;
                // Same conversion the validator uses. A null result skips the whole creation
                // without showing a message.
                Peru.Uri newFolderRelativeUri = utils.GetRelativePeruUriFromString(strResult, true);
                if (newFolderRelativeUri != null)
                {
                    ///////////////////////////////////////
                    // check if the folder already exists
                    bool bCreateFolder = false;
                    Peru.Uri newFolderAbsoluteUri = null;
                    try
                    {
                        newFolderAbsoluteUri = new Peru.Uri(m_TargetUri, newFolderRelativeUri);
                        if (newFolderAbsoluteUri != null)
                        {
                            // The native path is kept in strResult so that both the log line and
                            // the failure message show the full path instead of the typed text.
                            strResult = Peru.Pathes.UriToNativePath(newFolderAbsoluteUri);

                            // Success is judged by the FolderExists check that follows, not by
                            // this call.
                            Peru.System.CreateFolder(newFolderAbsoluteUri, false);

                            bCreateFolder = Peru.System.FolderExists(newFolderAbsoluteUri);
                            if (bCreateFolder == true && m_FolderTreeControl != null)
                            {
                                // Selection events during Refresh are ignored so the rebuild
                                // cannot change the target. The flag is then turned on so the
                                // explicit SelectFolder makes the new folder the target; it is
                                // left true afterwards.
                                m_bDoUpdateProjectFolderOnSelect = false;
                                m_FolderTreeControl.Refresh();
                                m_bDoUpdateProjectFolderOnSelect = true;

                                m_FolderTreeControl.SelectFolder(newFolderAbsoluteUri);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Info("MovieShrinkBurn.TargetFolderPage.CreateFolderButton_Click: Create folder failed\n" + 
                            "-> " + strResult + "\n" +
                            "-> Exception-Type: " + ex.GetType().ToString() + "\n" + 
                            "-> Message: " + ex.Message);
                    }
                    finally
                    {
                        // Both Uris are disposed on every path, including after an exception.
                        if (newFolderAbsoluteUri != null) { newFolderAbsoluteUri.Dispose(); newFolderAbsoluteUri = null; }
                        if (newFolderRelativeUri != null) { newFolderRelativeUri.Dispose(); newFolderRelativeUri = null; }
                    }

                    if (bCreateFolder == false)
                    {
                        log.Info("FolderNotCreated");

                        string sText = Ash_Lang2.Interop.Lang._("MovieShrinkBurn.TargetFolderPage.Message.FolderNotCreated",
                            "Could not create the folder '%FOLDER%'. Do you have the permission to create folders at the selected location?");
                        // strResult holds the native path if the combine got that far, or else the
                        // text the user typed.
                        sText = sText.Replace("%FOLDER%", strResult);
                        
                        MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
                            Ash_Lang2.Interop.Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                            sText,
                            false);
                    }
                }
            }
        }

        /// <summary>
        /// Returning false rejects the input. One message is shown per failed check, in this order:
        /// empty name, invalid characters, invalid combined path, folder already exists. The
        /// character check runs only when the target scheme is empty, "file" or "shellid". It
        /// compares the relative Uri text with a copy in which invalid characters are replaced by
        /// "_", and rejects the input on any difference.
        /// </summary>
        private bool inputFolderNameDlg_OnValidateInputText(object sender, string inputText)
        {
            string strResult = inputText;

            //////////////////////////////////
            // check if the path is not empty
            Peru.Uri newFolderRelativeUri = utils.GetRelativePeruUriFromString(strResult, true);
            if (newFolderRelativeUri == null)
            {
                MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
                    Ash_Lang2.Interop.Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    Ash_Lang2.Interop.Lang._("MovieShrinkBurn.TargetFolderPage.Message.MissingFolderName", "Please enter a folder name."),
                    false);
                return false;
            }

            // From here on, the checks and messages use the Uri text rather than the raw input.
            strResult = newFolderRelativeUri.ToString();

            //////////////////////////////////////////////////////////////////
            // check if the folder contains invalid character and fix (if any)
            bool bSchemeOk = ((m_TargetUri.Scheme == null || m_TargetUri.Scheme.Length < 1) || 
                                 m_TargetUri.Scheme == "file" || 
                                 m_TargetUri.Scheme == "shellid");
            if (bSchemeOk == true && Peru.System.FixInvalidCharsInPath(strResult, "_", false) != strResult)
            {
                MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
                    Ash_Lang2.Interop.Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    Ash_Lang2.Interop.Lang._("MovieShrinkBurn.TargetFolderPage.Message.FolderWithInvalidCharacters", 
                    "The folder name can not contain any of the following characters:\n < > : \" | ? *"),
                    false);
                return false;
            }

            ///////////////////////////////////////////
            // check if the scheme is valid
            Peru.Uri newFolderAbsoluteUri = null;
            bool bInvalid = false;
            bool bAlreadyExist = false;
            try
            {
                // Both Uris are disposed in finally on every path.
                newFolderAbsoluteUri = new Peru.Uri(m_TargetUri, newFolderRelativeUri);
                if (newFolderAbsoluteUri == null)
                {
                    bInvalid = true;
                }
                else if (newFolderAbsoluteUri.IsEmpty == true || newFolderAbsoluteUri.IsFolder == false)
                {
                    bInvalid = true;
                    strResult = newFolderAbsoluteUri.ToString();
                }
                else
                {
                    bInvalid = false;
                    strResult = Peru.Pathes.UriToNativePath(newFolderAbsoluteUri);
                    bAlreadyExist = Peru.System.FolderExists(newFolderAbsoluteUri);
                }
            }
            catch (Exception ex)
            {
                // Any exception while combining counts as an invalid path; the message then shows
                // the relative Uri text.
                log.Info("inputFolderNameDlg_OnValidateInputText WARNING: " + ex.Message);
                bInvalid = true;
            }
            finally
            {
                if (newFolderAbsoluteUri != null) { newFolderAbsoluteUri.Dispose(); newFolderAbsoluteUri = null; }
                if (newFolderRelativeUri != null) { newFolderRelativeUri.Dispose(); newFolderRelativeUri = null; }
            }

            if (bInvalid == true)
            {
                string sText = Ash_Lang2.Interop.Lang._("MovieShrinkBurn.TargetFolderPage.Message.InvalidPath", 
                    "Your input results in the invalid path '%FOLDER%' for the new folder. Please enter another folder name.");
                
                sText = sText.Replace("%FOLDER%", strResult);

                MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
                    Ash_Lang2.Interop.Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    sText,
                    false);

                return false;
            }

            ////////////////////////////////////////////////////
            // notify user if the selected folder already exist
            if (bAlreadyExist == true)
            {
                // An existing folder is rejected rather than reused, so CreateFolderButton_Click
                // only runs for names that do not exist yet.
                string sText = Ash_Lang2.Interop.Lang._("MovieShrinkBurn.TargetFolderPage.Message.FolderAlreadyExist",
                    "The folder '%FOLDER%' already exists.");
                sText = sText.Replace("%FOLDER%", strResult);
                
                MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
                    Ash_Lang2.Interop.Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                    sText,
                    false);

                return false;
            }
            
            return true;
        }

        #endregion

        #region ITreeviewEventListener implementation

        #region onTreeViewItemClicked
        public void onTreeViewItemClicked(TreeViewItemEx treeviewItemEx)
        {
            Peru.Uri sFolder = treeviewItemEx.uri;

            // SelectFolder raises the selection event, which sets the target; as after creating a
            // folder, the refresh that follows may not change it. Errors are only logged.
            bool bDoUpdate = m_bDoUpdateProjectFolderOnSelect;
            // The flag is forced to false only for the Refresh. It is restored in finally, so an
            // exception cannot leave it changed, and its earlier value governs the SelectFolder
            // call.
            try { m_FolderTreeControl.SelectFolder(sFolder); m_bDoUpdateProjectFolderOnSelect = false; m_FolderTreeControl.Refresh(); }
            catch (Exception e) { log.Exception(e); }
            finally { m_bDoUpdateProjectFolderOnSelect = bDoUpdate; }
        }
        #endregion
        
        #region onTreeViewItemSelected
        /// <summary>
        /// Does nothing while the flag is false. A "shellid" Uri is converted to a file Uri where
        /// possible, so the target and the text box hold a file-system path. If the conversion
        /// throws or returns null, the shellid Uri is kept and a warning is logged.
        /// </summary>
        public void onTreeViewItemSelected(TreeViewItemEx treeviewItemEx)
        {
            if (m_bDoUpdateProjectFolderOnSelect == false)
                return;

            Peru.Uri folderUri = treeviewItemEx.uri;

            if (folderUri.Scheme == "shellid")
            {
                Peru.FileSystems.FileSystemWin32 fileSystem = new Peru.FileSystems.FileSystemWin32();
                if (fileSystem != null)
                {
                    try
                    {
                        Peru.Uri newFolderUri = fileSystem.ToFileUri(folderUri);
                        if (newFolderUri != null)
                            folderUri = newFolderUri;
                    }
                    catch (Exception ex)
                    {
                        log.Warning("TargetFolderPage.onTreeViewItemSelected - Error: " + ex.Message);
                    }
                    
                    // The temporary file-system object is disposed once the conversion is done.
                    fileSystem.Dispose(); fileSystem = null;
                }
            }

            m_TargetUri = folderUri;
            // The create button follows the target: it is disabled for a null or empty Uri.
            createFolderButton.IsEnabled = m_TargetUri != null && m_TargetUri.IsEmpty == false;
            targetFolderTextBox.Text = Peru.Pathes.UriToNativePath(folderUri);
        }
        #endregion

        #endregion

        #endregion

        #endregion

        #region logging

        /// <summary>
        /// One static logger shared by all instances of the page.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        #endregion
    }

}
