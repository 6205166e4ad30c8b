using System.Windows.Controls;
using System;
using Portal;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Collections.ObjectModel;
using Common;
using MovieShrinkBurn.Classes;
using MovieShrinkBurn.Controls.Dialog;
using Portal.Types;



namespace MovieShrinkBurn
{
    public partial class FormatPage : UserControl, IWizardPage
    {
        /// <summary>
        /// selectedIndex holds the last index that was handled, so a repeated SelectionChanged for
        /// the same item does not rebuild the profile control.
        /// </summary>
        private MediaFormat m_SelectedFormat = null;
        private FormatProfile m_SelectedProfile = null;
        private int selectedIndex = -1;

        public FormatPage()
        {
            this.InitializeComponent();

            m_PageTitle = Ash_Lang2.Interop.Lang._("MovieShrinkBurn.TitleControl.FormatPage", "Output Format");
            
            m_ProfileFactory = new FormatFactory();
                
        }

        #region class-members
        ObservableCollection<MediaFormat> m_ProfileList = new ObservableCollection<MediaFormat>();
        private ProfileBaseControl m_ProfileBaseControl = null;
        private FormatFactory m_ProfileFactory = null;

        private bool m_IsBurnDvd = false;

        private bool m_bOnLeave = false;

        private string m_PageTitle = "";

        #endregion

        #region IWizardPage implementation

        #region CanLeavePage

        /// <summary>
        /// Forward checks: a format must be chosen, a profile must be chosen if the format has
        /// profiles, and the portal login must succeed for upload formats. Going back is always
        /// allowed.
        /// </summary>
        public bool CanLeavePage(bool nextPage)
        {
            if (nextPage == false)
                return true;

            if (nextPage == true)
            {
                if (m_SelectedFormat == null)
                {
                    log.Info("NoFormatSelected");
                    MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
                        Ash_Lang2.Interop.Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                        Ash_Lang2.Interop.Lang._("MovieShrinkBurn.FormatPage.Message.NoFormatSelected", "Please select a format."),
                        false);
                    return false;
                }

                if (m_SelectedFormat.Format.ProfileCount > 0)
                {
                    FormatProfile selProfile = m_ProfileBaseControl.SelectedProfile;
                    if (selProfile == null)
                    {
                        log.Info("NoFormatSelected");
                        MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
                            Ash_Lang2.Interop.Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"),
                            Ash_Lang2.Interop.Lang._("MovieShrinkBurn.ProfilePage.Message.NoFormatSelected", "Please select a profile."),
                            false);
                        return false;
                    }
                }

                // This reads the format from the shared object, which Format_SelectionChanged
                // keeps in step with the selection. The call on the result assumes GetParamter
                // returns non-null.
                string sportal = AppInfo.Instance.MSBObject.Format.GetParamter("portaluploaderkey");
                if (sportal.Equals("youtube"))
                {
                    if (loginYoutube() == false)
                        return false;
                }
                else if (sportal.Equals("dailymotion"))
                {
                    if (loginDailymotion() == false)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the portal, sets the OAuth scope, client id, secret and callback, then logs in
        /// with no owner window handle. An unexpected portal type throws instead of returning
        /// false.
        /// </summary>
        bool loginYoutube()
        {
            IPortal openPortal = PortalManager.CreatePortalByName("youtube");
            Portal.Youtube.Youtube youTubePortal = openPortal as Portal.Youtube.Youtube;
            if (youTubePortal == null)
                throw new Exception("unknown portal string: youtube");

            youTubePortal.SetParam(Param.PARAM_HTTP_OAUTH_SCOPE, GlobalDefines.YOUTUBE_OAUTH_SCOPE);
            youTubePortal.SetParam(Param.PARAM_HTTP_CLIENT_ID, GlobalDefines.YOUTUBE_CLIENT_ID);
            youTubePortal.SetParam(Param.PARAM_HTTP_CLIENT_SECRET, GlobalDefines.YOUTUBE_CLIENT_SECRET);
            youTubePortal.SetParam(Param.PARAM_HTTP_CALLBACK_URI, GlobalDefines.YOUTUBE_CALLBACK_URI);

            bool lOk = false;

            //check login result
            lOk = youTubePortal.Login(System.IntPtr.Zero);

            return lOk;
        }

        bool loginDailymotion()
        {
            IPortal openPortal = PortalManager.CreatePortalByName("dailymotion");
            Portal.Dailymotion.Dailymotion dailymotionPortal = openPortal as Portal.Dailymotion.Dailymotion;
            if (dailymotionPortal == null)
                throw new Exception("unknown portal string: dailymotion");

            dailymotionPortal.SetParam(Param.PARAM_HTTP_OAUTH_SCOPE, GlobalDefines.DAILYMOTION_OAUTH_SCOPE);
            dailymotionPortal.SetParam(Param.PARAM_HTTP_CLIENT_ID,  GlobalDefines.DAILYMOTION_CLIENT_ID);
            dailymotionPortal.SetParam(Param.PARAM_HTTP_CLIENT_SECRET,  GlobalDefines.DAILYMOTION_CLIENT_SECRET);
            dailymotionPortal.SetParam(Param.PARAM_HTTP_CALLBACK_URI,  GlobalDefines.DAILYMOTION_CALLBACK_URI);

            bool lOk = false;

            //check login result
            lOk = dailymotionPortal.Login(System.IntPtr.Zero);
            
            return lOk;

           
        }
        #endregion

        #region HelpTopic

        public string HelpTopic
        {
            get
            {
                return GlobalDefines.HelpIDFormatPage;
            }
        }

        #endregion

        #region Next

        private IWizardPage m_NextPage;
        /// <summary>
        /// After a forward leave, a portal upload format (non-empty "portaluploaderkey") skips one
        /// page. The wizard's current page is moved to the skipped page so its Next can be read.
        /// Each read of Next in that state skips one more page.
        /// </summary>
        public IWizardPage Next
        {
            get
            {
                if (m_bOnLeave)
                {
                    String portaluploaderkey = AppInfo.Instance.MSBObject.Format.GetParamter("portaluploaderkey");
                    //a portal upload format skips the following page
                    if (portaluploaderkey.Length > 0)
                    {
                        AppInfo.Instance.Wizard.CurrentPage = m_NextPage;
                        m_NextPage = AppInfo.Instance.Wizard.CurrentPage.Next;
                    }
                }

                return m_NextPage;
            }
            set
            {
                m_NextPage = value;
            }
        }

        #endregion

        #region OnEnter

        public void OnEnter(bool nextPage)
        {
            m_bOnLeave = false;

            AppInfo.Instance.MainWindowTitleControl.PageTitle = m_PageTitle;
            if (nextPage == true)
            {
                // The list is rebuilt only when coming forward. Setting index 0 raises
                // SelectionChanged, which selects the first format and its first profile.
                m_ProfileList = m_ProfileFactory.GetFormatList();
                formatListBox.ItemsSource = m_ProfileList;
                formatListBox.SelectedIndex = 0;
            }

            if (m_ProfileBaseControl != null)
            {
                // OnLeave detaches the profile control, so it is attached again here. The last
                // chosen profile is restored because returning from a later page does not rebuild
                // the list.
                profileContentControl.Content = m_ProfileBaseControl;
                if (m_SelectedProfile != null)
                {
                    //reset to the last selected profile
                    m_ProfileBaseControl.SelectedProfile = m_SelectedProfile;
                }
            }
        }

        #endregion

        #region OnEntered

        public void OnEntered(bool nextPage)
        {

        }

        #endregion

        #region OnLeave

        public void OnLeave(bool nextPage)
        {
            // The profile control is detached on every leave. OnEnter attaches it again.
            profileContentControl.Content = null;
            
            if (nextPage)
            {
                if (m_ProfileBaseControl != null && m_SelectedFormat != null)
                {
                    AppInfo.Instance.MSBObject.Format = m_SelectedFormat.Format;
                    log.Info("Format: " + m_SelectedFormat.Format.Text);

                    m_SelectedProfile = m_ProfileBaseControl.SelectedProfile;
                    //make selectedProfile as current profile for msb
                    AppInfo.Instance.MSBObject.Profile = m_SelectedProfile;
                    if (m_SelectedProfile != null)
                        log.Info("Profile: " + m_SelectedProfile.OriginalText);

                    AppInfo.Instance.MSBObject.IsBurnDvd = m_IsBurnDvd;
                    log.Info("IsBurnDvd: " + m_IsBurnDvd.ToString());
                }
                    
                m_bOnLeave = true;
            }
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

        #region event's
        private void Format_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formatListBox.SelectedIndex > -1)
            {
                if (selectedIndex != formatListBox.SelectedIndex)
                {
                    if (m_SelectedFormat != null)
                        m_SelectedFormat.updateIcon(false);

                    selectedIndex = formatListBox.SelectedIndex;
                    m_SelectedFormat = formatListBox.SelectedItem as MediaFormat;
                    m_SelectedFormat.updateIcon(true);
                    m_ProfileBaseControl = m_ProfileFactory.GetProfileControl(m_SelectedFormat.Format);
                    profileContentControl.Content = null;
                    profileContentControl.Content = m_ProfileBaseControl;
                    m_ProfileBaseControl.SelectProfileIndex(0);

                    // Only DVD-burn and portal subtypes change m_IsBurnDvd. Any other subtype
                    // keeps the previous value.
                    if (m_SelectedFormat.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.MEDIA_FORMAT_SUBTYPE_DVD_BURN)
                        m_IsBurnDvd = true;

                    if (m_SelectedFormat.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.MEDIA_FORMAT_SUBTYPE_PORTAL)
                        m_IsBurnDvd = false;

                    // Updated right away so that CanLeavePage can read the portal key before
                    // OnLeave runs.
                    AppInfo.Instance.MSBObject.Format = m_SelectedFormat.Format;
                }
            }
                
            else
            {
                // Reached when the selection is cleared. This branch assumes m_SelectedFormat is
                // non-null.
                selectedIndex = formatListBox.SelectedIndex;
                m_SelectedFormat.updateIcon(false);
                m_SelectedFormat = null;
                profileContentControl.Content = null;
                AppInfo.Instance.MSBObject.Format = null;
            }

        }
        #endregion

        #region logging

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #endregion


    }
}
