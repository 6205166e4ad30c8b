/*
 * Acts as the wizard's start page, where the user picks one of four project kinds (disc, devices,
 * upload, convert). Each button handler logs, reports an analytics feature, records the category
 * on the shared AppInfo.Instance.MSBObject and sets the window background from the clicked
 * control. It then builds a new chain of wizard pages linked through Prev and Next and asks the
 * wizard to advance along it. The result page's Next points back here, and OnEnter resets the
 * shared state. OnLeave copies the title captured in the click handler into the window title
 * control.
 */
using Ash_Inet;
using static MovieShrinkBurn.Codeman;
using Common.Logging.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using Interop = System.Windows.Interop;
using MovieShrinkBurn.Controls;
using MovieShrinkBurn.Classes;
using MovieShrinkBurn.Classes.Adav;
using Ash_Lang2.Interop;

namespace MovieShrinkBurn
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : UserControl, Common.IWizardPage
    {
        /// <summary>
        /// One static logger serves all instances of this page.
        /// </summary>
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Stays empty until a category button stores the clicked control's content here; it is
        /// only shown once OnLeave copies it into the title control.
        /// </summary>
        private string m_WizardTitle = "";
        /// <summary>
        /// Fixed in the constructor and written to the title control again on every OnEnter.
        /// </summary>
        private string m_PageTitle = "";

        public MainPage()
        {
            InitializeComponent();

            // The first argument is the lookup key; the second gives the English wording for the
            // question shown on this page.
            m_PageTitle = Lang._("MovieShrinkBurn.TitleControl.MainPage", "What would you like to do?");
            // Publishes this instance on the shared AppInfo singleton; constructing another
            // MainPage would overwrite the reference.
            AppInfo.Instance.MainPage = this;
        }

        /// <summary>
        /// Settings for the DVD/Blu-ray project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dvdBluRayButton_Click(object sender, RoutedEventArgs e)
        {
            log.Info("dvdBluRayButton_Click");

            // Analytics
            AshInetManager.AnalyticsManagerStartFeature(Features.MOVIESHRINKBURN_PROJECTS_DISC);

            log.Info("dvdBluRay #01");
            // Only the disc handler creates a ThemeManager, because only its chain includes
            // MenuThemePage. OnEnter sets it back to null, so each disc project starts with a new
            // one; an existing one is kept.
            if(AppInfo.Instance.ThemeManager == null)
            {
                AppInfo.Instance.ThemeManager = new Classes.ThemeManager();
            }
            // BurningData is created only when absent, so an object already on MSBObject is reused
            // rather than replaced.
            if (AppInfo.Instance.MSBObject.BurningData == null)
            {
                AppInfo.Instance.MSBObject.BurningData = new BurningData();
            }

            var control = sender as MainCategoryControl;
            // The control's content text becomes the wizard title for the whole project.
            m_WizardTitle = control.Content.ToString();
            // The clicked category control supplies the background shown behind every page of this
            // project; OnEnter resets it to null.
            AppInfo.Instance.MainWindow.setFunctionBackground(control.MainWindowBackground, true);
            AppInfo.Instance.MSBObject.Category = Enumerations.Categories.Category.msb_DVD_BluRay;

            log.Info("dvdBluRay #02");
            // create pages
            Common.IWizardPage contentPage = new ContentPage();
            Common.IWizardPage menuThemePage = new MenuThemePage();
            Common.IWizardPage formatPage = new FormatPage();
            Common.IWizardPage driveSelectionPage = new DriveSelectionPage();
            Common.IWizardPage progressPage = new ProgressPage();
            Common.IWizardPage resultPage = new ResultPage();

            log.Info("dvdBluRay #03");
            // define page order
            this.Prev = null;
            // Pointing Next at the new content page is what makes the NextPage call at the end of
            // the handler land there.
            this.Next = contentPage;
            contentPage.Prev = this;
            contentPage.Next = menuThemePage;
            menuThemePage.Prev = contentPage;
            menuThemePage.Next = formatPage;
            formatPage.Prev = menuThemePage;
            formatPage.Next = driveSelectionPage;
            driveSelectionPage.Prev = formatPage;
            driveSelectionPage.Next = progressPage;
            progressPage.Prev = driveSelectionPage;
            progressPage.Next = resultPage;
            // The result page has no previous link, so the chain cannot be walked back into the
            // progress page. Its Next is this page, closing the loop so that finishing returns
            // here.
            resultPage.Prev = null;
            resultPage.Next = this;

            log.Info("dvdBluRay #04");
            // display next page
            AppInfo.Instance.Wizard.NextPage();
        }

        /// <summary>
        /// Settings for the Devices project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void devicesButton_Click(object sender, RoutedEventArgs e)
        {
            log.Info("devicesButton_Click");

            // Analytics
            AshInetManager.AnalyticsManagerStartFeature(Features.MOVIESHRINKBURN_PROJECTS_DEVICE);

            var control = sender as MainCategoryControl;
            m_WizardTitle = control.Content.ToString();
            AppInfo.Instance.MainWindow.setFunctionBackground(control.MainWindowBackground, true);
            AppInfo.Instance.MSBObject.Category = Enumerations.Categories.Category.msb_Devices;

            // create the pages
            Common.IWizardPage contentPage = new ContentPage();
            // The device chain has five pages: it swaps MenuThemePage and DriveSelectionPage for
            // TargetFolderPage and creates neither a ThemeManager nor BurningData.
            Common.IWizardPage formatPage = new FormatPage();
            Common.IWizardPage targetFolderPage = new TargetFolderPage();
            Common.IWizardPage progressPage = new ProgressPage();
            Common.IWizardPage resultPage = new ResultPage();

            // define the page order
            this.Prev = null;
            // Each handler rebuilds the whole chain from new page objects, so nothing carries over
            // from a previous project except state held in AppInfo.
            this.Next = contentPage;
            contentPage.Prev = this;
            contentPage.Next = formatPage;
            formatPage.Prev = contentPage;
            formatPage.Next = targetFolderPage;
            targetFolderPage.Prev = formatPage;
            targetFolderPage.Next = progressPage;
            progressPage.Prev = targetFolderPage;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = this;

            // display next page
            AppInfo.Instance.Wizard.NextPage();
        }

        /// <summary>
        /// Settings for the Upload project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void uploadButton_Click(object sender, RoutedEventArgs e)
        {
            log.Info("uploadButton_Click");

            // Analytics
            AshInetManager.AnalyticsManagerStartFeature(Features.MOVIESHRINKBURN_PROJECTS_UPLOAD);

            var control = sender as MainCategoryControl;
            m_WizardTitle = control.Content.ToString();
            AppInfo.Instance.MainWindow.setFunctionBackground(control.MainWindowBackground, true);
            AppInfo.Instance.MSBObject.Category = Enumerations.Categories.Category.msb_Upload;

            // create the pages
            Common.IWizardPage contentPage = new ContentPage();
            // The upload chain has the same page order as the device chain; only the analytics
            // feature and the stored category differ.
            Common.IWizardPage formatPage = new FormatPage();
            Common.IWizardPage targetFolderPage = new TargetFolderPage();
            Common.IWizardPage progressPage = new ProgressPage();
            Common.IWizardPage resultPage = new ResultPage();

            // define the page order
            this.Prev = null;
            this.Next = contentPage;
            contentPage.Prev = this;
            contentPage.Next = formatPage;
            formatPage.Prev = contentPage;
            formatPage.Next = targetFolderPage;
            targetFolderPage.Prev = formatPage;
            targetFolderPage.Next = progressPage;
            progressPage.Prev = targetFolderPage;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = this;

            // display next page
            AppInfo.Instance.Wizard.NextPage();
        }

        /// <summary>
        /// Settings for the Convert project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void convertButton_Click(object sender, RoutedEventArgs e)
        {
            log.Info("convertButton_Click");

            // Analytics
            AshInetManager.AnalyticsManagerStartFeature(Features.MOVIESHRINKBURN_PROJECTS_CONVERT);

            var control = sender as MainCategoryControl;

            m_WizardTitle = control.Content.ToString();
            AppInfo.Instance.MainWindow.setFunctionBackground(control.MainWindowBackground, true);
            AppInfo.Instance.MSBObject.Category = Enumerations.Categories.Category.msb_Convert;

            // create pages
            Common.IWizardPage contentPage = new ContentPage();
            // The convert chain has the same page order as the device and upload chains.
            Common.IWizardPage formatPage = new FormatPage();
            Common.IWizardPage targetFolderPage = new TargetFolderPage();
            Common.IWizardPage progressPage = new ProgressPage();
            Common.IWizardPage resultPage = new ResultPage();

            // define the page order
            this.Prev = null;
            this.Next = contentPage;
            contentPage.Prev = this;
            contentPage.Next = formatPage;
            formatPage.Prev = contentPage;
            formatPage.Next = targetFolderPage;
            targetFolderPage.Prev = formatPage;
            targetFolderPage.Next = progressPage;
            progressPage.Prev = targetFolderPage;
            progressPage.Next = resultPage;
            resultPage.Prev = null;
            resultPage.Next = this;

            // display next page
            AppInfo.Instance.Wizard.NextPage();
        }

        /// <summary>
        /// Can the page be left
        /// </summary>
        /// <param name="nextPage"></param>
        /// <returns></returns>
        public bool CanLeavePage(bool nextPage)
        {
            // Leaving is never blocked, whether moving forward or back.
            return true;
        }

        /// <summary>
        /// Help topic
        /// </summary>
        public string HelpTopic
        {
            // Returns a fixed constant, whichever category is chosen.
            get { return GlobalDefines.HelpIDMainPage; }
        }

        /// <summary>
        /// Link to the next page
        /// </summary>
        public Common.IWizardPage Next
        {
            // Null until a category button wires the chain; OnEnter sets it back to null.
            get;
            set;
        }

        /// <summary>
        /// The page will be entered
        /// </summary>
        /// <param name="nextPage"></param>
        public void OnEnter(bool nextPage)
        {
            // The nextPage flag isn't read, so the same reset runs whether the page is reached
            // forward or from the result page's Next.
            log.Info("Clear MainPage");

            // set page title
            AppInfo.Instance.MainWindowTitleControl.PageTitle = m_PageTitle;

            // clear msb object
            AppInfo.Instance.MSBObject.Clear();

            // clear theme manager
            AppInfo.Instance.ThemeManager = null;

            // show navigation control
            AppInfo.Instance.Wizard.HideNavigationControl(false);

            // states of main buttons
            AppInfo.Instance.MainWindowTitleControl.IsHelpButtonEnabled = true;
            // Home is disabled because this page is the home page.
            AppInfo.Instance.MainWindowTitleControl.IsHomeButtonEnabled = false;
            // Clearing the wizard title removes the previous project's name; OnLeave sets the new
            // one.
            AppInfo.Instance.MainWindowTitleControl.WizardTitle = null;

            // A null background restores the default look, undoing the background set by the click
            // handler.
            AppInfo.Instance.MainWindow.setFunctionBackground(null, true);

            // Dropping both links detaches this page from the last chain, so that chain is no
            // longer referenced from here.
            Next = null;
            Prev = null;

            // Forces a full collection and waits for finalizers after the chain has been unlinked
            // above.
            GC.Collect(); GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// The page has been entered
        /// </summary>
        /// <param name="nextPage"></param>
        public void OnEntered(bool nextPage)
        {
        }

        /// <summary>
        /// The page will be left
        /// </summary>
        /// <param name="nextPage"></param>
        public void OnLeave(bool nextPage)
        {
            // set page title
            AppInfo.Instance.MainWindowTitleControl.WizardTitle = m_WizardTitle;
        }


        /// <summary>
        /// Link to the previous page
        /// </summary>
        public Common.IWizardPage Prev
        {
            // Every click handler sets this to null, so the main page is always the start of its
            // chain.
            get;
            set;
        }
    }
}
