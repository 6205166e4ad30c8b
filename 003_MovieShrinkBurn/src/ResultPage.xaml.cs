using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using Ash_Lang2.Interop;
using Common;

using MovieShrinkBurn.Classes;
using static MovieShrinkBurn.Enumerations.Categories;

namespace MovieShrinkBurn
{
    /// <summary>
    /// Interaction logic for ResultPage.xaml
    /// </summary>
    public partial class ResultPage : UserControl, IWizardPage
    {
        /// <summary>
        /// Set only in the branches of updateResultIcons that show the open-folder button; every
        /// other branch leaves the previous value here.
        /// </summary>
        private string m_DirNativePath = string.Empty;

        /// <summary>
        /// Initializes the new ResultPage
        /// </summary>
        public ResultPage()
        {
            InitializeComponent();
        }

        #region Eventing

        private void OpenTargetFolder_Click(object sender, RoutedEventArgs e)
        {
            // Get path to windows explorer
            string windows = System.Environment.GetEnvironmentVariable("WINDIR");

            // Open target folder with windows explorer; disposing the Process object only
            // releases its handle, explorer keeps running.
            using (Process p = new Process())
            {
                p.StartInfo.FileName = windows + "\\explorer.exe";
                // Quoted so that a path containing spaces reaches explorer as a single argument.
                p.StartInfo.Arguments = "\"" + m_DirNativePath + "\"";
                p.Start();
            }
        }

        /// <summary>
        /// Move back to the main menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReturnToMainMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // The button moves forward through the wizard, so it lands on whatever page the wizard
            // follows from this one.
            AppInfo.Instance.Wizard.NextPage();
        }

        #endregion

        #region IWizardPage Member

        public bool CanLeavePage(bool nextPage)
        {
            // This page can always be left, in either direction.
            return true;
        }

        /// <summary>
        /// Gets the HelpTopic for this ControlPage.
        /// </summary>
        public string HelpTopic
        {
            get { return GlobalDefines.HelpIDResultPage; }
        }

        /// <summary>
        /// The next page.
        /// </summary>
        public IWizardPage Next
        {
            get;
            set;
        }

        /// <summary>
        /// This member is always called when entering this page.
        /// </summary>
        public void OnEnter(bool nextPage)
        {
            // Hide navigation buttons
            AppInfo.Instance.Wizard.HideNavigationControl(false);

            // Set Page Title (Left align to controls section)
            AppInfo.Instance.MainWindowTitleControl.PageTitle = string.Empty;

            // Runs on every entry because the success state and category can differ between runs.
            updateResultIcons();
        }

        public void OnEntered(bool nextPage)
        {
        }

        /// <summary>
        /// This member is always called when leaving this page.
        /// </summary>
        public void OnLeave(bool nextPage)
        {
        }

        /// <summary>
        /// The previous page.
        /// </summary>
        public IWizardPage Prev
        {
            get;
            set;
        }
        #endregion

        #region helper
        /// <summary>
        /// Update the icon and its description for the given error state.
        /// </summary>
        private void updateResultIcons()
        {
            if (!AppInfo.Instance.SuccessfulProgress)
            {
                // On failure the folder button is hidden whatever the category.
                descriptionLabel.Content = Lang._("MovieShrinkBurn.ResultPage.Label.Aborted", "Aborted!");
                resultImage.Style = (Style)Application.Current.Resources["MovieShrinkBurn.Resultpage.Error"];
                openTargetFolder.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                descriptionLabel.Content = Lang._("MovieShrinkBurn.ResultPage.Label.Success", "Success!");
                resultImage.Style = (Style)Application.Current.Resources["MovieShrinkBurn.Resultpage.Ok"];
                switch (AppInfo.Instance.MSBObject.Category)
                {
                    case Category.msb_Convert: openTargetFolder.Visibility = Visibility.Visible; 
                        // Convert and device jobs open the folder at TargetUri, converted to a
                        // native path for explorer.
                        m_DirNativePath = Peru.Pathes.UriToNativePath(AppInfo.Instance.MSBObject.TargetUri); 
                        break;

                    case Category.msb_Devices: openTargetFolder.Visibility = Visibility.Visible;
                        m_DirNativePath = Peru.Pathes.UriToNativePath(AppInfo.Instance.MSBObject.TargetUri);  
                        break;

                    case Category.msb_DVD_BluRay: 
                        // Disc jobs offer the folder only when a copy was also saved to a target
                        // path; when BurningData is null, the button is hidden.
                        if (AppInfo.Instance.MSBObject.BurningData != null && AppInfo.Instance.MSBObject.BurningData.IsSaveToTargetChecked)
                        {
                            openTargetFolder.Visibility = Visibility.Visible; 
                            m_DirNativePath = AppInfo.Instance.MSBObject.BurningData.SaveToTargetNativePath;    
                        }
                        else
                        {
                            openTargetFolder.Visibility = Visibility.Collapsed;   
                        }
                        break;

                    case Category.msb_Upload:
                        // A non-empty portaluploaderkey means the output went to a portal with no
                        // local folder; an empty key falls back to TargetUri.
                        string portalUploaderKey = AppInfo.Instance.MSBObject.Format.GetParamter("portaluploaderkey");
                        if (portalUploaderKey.Length > 0)
                        {
                            openTargetFolder.Visibility = Visibility.Collapsed; 
                        }
                        else
                        {
                            openTargetFolder.Visibility = Visibility.Visible;
                            m_DirNativePath = Peru.Pathes.UriToNativePath(AppInfo.Instance.MSBObject.TargetUri);   
                        }
                        break;

                    default: 
                        // Categories not listed above have no folder to open.
                        openTargetFolder.Visibility = Visibility.Collapsed;
                        break;
                }
            }
        }
        #endregion
    }
}
