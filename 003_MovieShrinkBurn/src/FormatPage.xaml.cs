/*
 * A wizard page that lists output formats and their profiles. Picking a format builds that
 * format's profile control from FormatFactory, selects its first profile, and writes the format
 * into the shared MSBObject. Going forward requires a selected format, and a selected profile when
 * the format has any. Formats whose "portaluploaderkey" parameter is youtube or dailymotion also
 * need a successful portal login. A forward OnLeave copies the format, profile and DVD flag into
 * MSBObject and sets m_bOnLeave, which makes Next skip one page for portal upload formats.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common;
using MovieShrinkBurn.Classes;
using System.Collections.ObjectModel;
using MovieShrinkBurn.Controls.Dialog;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MovieShrinkBurn
{
    /// <summary>
    /// Interaction logic for FormatPage.xaml
    /// </summary>
    public partial class FormatPage : UserControl, IWizardPage
    {
        /// <summary>
        /// Replaced by a fresh list from the factory on every forward OnEnter.
        /// </summary>
        private ObservableCollection<MediaFormat> m_ProfileList = new ObservableCollection<MediaFormat>();

        private MediaFormat m_SelectedFormat = null;
        /// <summary>
        /// Saved during a forward OnLeave and pushed back into the profile control by OnEnter, so
        /// the earlier choice is restored when the page is shown again.
        /// </summary>
        private FormatProfile m_SelectedProfile = null;
        private ProfileBaseControl m_ProfileBaseControl = null;
        private FormatFactory m_ProfileFactory = null;

        /// <summary>
        /// Copied to MSBObject.IsBurnDvd in OnLeave. Format_SelectionChanged sets it for every
        /// format: true for the DVD disc subtype.
        /// </summary>
        private bool m_IsBurnDvd = false;

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Set by a forward OnLeave and cleared by OnEnter. The page-skip logic in Next only runs
        /// while it is true.
        /// </summary>
        private bool m_bOnLeave;
        private IWizardPage m_NextPage;

        /// <summary>
        /// The last list index that Format_SelectionChanged acted on. It stops a repeated event for
        /// the same index from rebuilding the profile control.
        /// </summary>
        private int selectedIndex = -1;

        private string m_PageTitle = "";

        /// <summary>
        ///constructor, init the page Control.
        /// </summary>
        public FormatPage()
        {
            InitializeComponent();
            m_PageTitle = Lang._("MovieShrinkBurn.TitleControl.FormatPage", "Output Format");
            m_ProfileFactory = new FormatFactory();
        }

        #region IWizardPage Members

        public bool CanLeavePage(bool nextPage)
        {
            // Going backward is always allowed. Every check below applies only to a forward move.
            if (nextPage)
            {
                if (m_SelectedFormat == null)
                {
                    FormatPage.log.Info("NoFormatSelected");
                    MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow, Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"), Lang._("MovieShrinkBurn.FormatPage.Message.NoFormatSelected", "Please select a format."), false);
                    return false;
                }

                //	Only do selection when profile list exists.
                if (m_SelectedFormat.Format.ProfileCount > 0)
                {
                    FormatProfile selectedProfile = m_ProfileBaseControl.SelectedProfile;
                    if (selectedProfile == null)
                    {
                        FormatPage.log.Info("NoFormatSelected");
                        MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow, Lang._("MovieShrinkBurn.MessageDialog.Caption.Information", "Information"), Lang._("MovieShrinkBurn.ProfilePage.Message.NoFormatSelected", "Please select a profile."), false);
                        return false;
                    }
                }

                // Special account
                String key = AppInfo.Instance.MSBObject.Format.GetParamter("portaluploaderkey");
                if (key.Equals("youtube"))
                {
                    if (!loginYoutube()) return false;
                }
                else if (key.Equals("dailymotion"))
                {
                    if (!loginDailymotion()) return false;
                }
            }

            return true;
        }

        private bool loginYoutube()
        {
            // Creates the portal by name and loads its OAuth scope, client ID, client secret and
            // callback values from GlobalDefines before logging in. If the name does not produce a
            // Youtube instance, an exception is thrown instead of returning false.
            Portal.Youtube.Youtube portal = Portal.PortalManager.CreatePortalByName("youtube") as Portal.Youtube.Youtube;
            if (portal == null) throw new Exception("unknown portal string: youtube");
            portal.SetParam(Portal.Types.Param.ParamOAuthParamScope, GlobalDefines.YOUTUBE_OAUTH_SCOPE);
            portal.SetParam(Portal.Types.Param.ParamOAuthClientID, GlobalDefines.YOUTUBE_CLIENT_ID);
            portal.SetParam(Portal.Types.Param.ParamOAuthClientSecret, GlobalDefines.YOUTUBE_CLIENT_SECRET);
            portal.SetParam(Portal.Types.Param.ParamOAuthParamCallbackURL, GlobalDefines.YOUTUBE_CALLBACK_URI);

            return portal.Login(IntPtr.Zero);
        }

        private bool loginDailymotion()
        {
            // Follows the same steps as loginYoutube, with the Dailymotion portal type and the
            // Dailymotion values from GlobalDefines.
            Portal.Dailymotion.Dailymotion portal = Portal.PortalManager.CreatePortalByName("dailymotion") as Portal.Dailymotion.Dailymotion;
            if (portal == null) throw new Exception("unknown portal string: dailymotion");
            portal.SetParam(Portal.Types.Param.ParamOAuthParamScope, GlobalDefines.DAILYMOTION_OAUTH_SCOPE);
            portal.SetParam(Portal.Types.Param.ParamOAuthClientID, GlobalDefines.DAILYMOTION_CLIENT_ID);
            portal.SetParam(Portal.Types.Param.ParamOAuthClientSecret, GlobalDefines.DAILYMOTION_CLIENT_SECRET);
            portal.SetParam(Portal.Types.Param.ParamOAuthParamCallbackURL, GlobalDefines.DAILYMOTION_CALLBACK_URI);

            return portal.Login(IntPtr.Zero);
        }

        public string HelpTopic
        {
            get { return GlobalDefines.HelpIDFormatPage; }
        }

        /// <summary>
        /// After a forward leave, a portal upload format (non-empty "portaluploaderkey") skips one
        /// page. The wizard's current page is moved to the skipped page so its Next can be read.
        /// </summary>
        public IWizardPage Next
        {
            get
            {
                if (m_bOnLeave)
                {
                    // A worked example: with pages Format → A → B and a portal format, CurrentPage
                    // becomes A and the getter returns B. The getter changes m_NextPage, so each
                    // further read while m_bOnLeave is true moves one more page along.
                    string upload = AppInfo.Instance.MSBObject.Format.GetParamter("portaluploaderkey");

                    if (upload.Length > 0)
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

        public void OnEnter(bool nextPage)
        {
            // Reset m_bOnLeave
            m_bOnLeave = false;

            AppInfo.Instance.MainWindowTitleControl.PageTitle = m_PageTitle;

            // A forward entry reloads the format list and selects the first entry. That selection
            // runs Format_SelectionChanged for it whenever the index differs from selectedIndex.
            if (nextPage)
            {
                // Reset format list
                m_ProfileList = m_ProfileFactory.GetFormatList();

                formatListBox.ItemsSource = m_ProfileList;
                formatListBox.SelectedIndex = 0;
            }

            // OnLeave detaches the profile control, so it is attached again here, together with
            // the remembered profile if one was saved.
            if (m_ProfileBaseControl != null)
            {
                profileContentControl.Content = m_ProfileBaseControl;

                if (m_SelectedProfile != null)
                {
                    m_ProfileBaseControl.SelectedProfile = m_SelectedProfile;
                }
            }
        }

        public void OnEntered(bool nextPage)
        {
        }

        public void OnLeave(bool nextPage)
        {
            // disconnect ProfileItemControl, we will save the selected item so we don't need the ProfileItemControl anymore
            profileContentControl.Content = null;

            if (nextPage)
            {
                if (m_ProfileBaseControl != null && m_SelectedFormat != null)
                {
                    // The format was already written to MSBObject during selection. It is written
                    // again here together with the profile and the DVD flag.
                    AppInfo.Instance.MSBObject.Format = m_SelectedFormat.Format;
                    FormatPage.log.Info("Format: " + m_SelectedFormat.Format.Text);

                    m_SelectedProfile = m_ProfileBaseControl.SelectedProfile;
                    AppInfo.Instance.MSBObject.Profile = m_SelectedProfile;
                    if (m_SelectedProfile != null)
                    {
                        FormatPage.log.Info("Profile: " + m_SelectedProfile.OriginalText);
                    }

                    AppInfo.Instance.MSBObject.IsBurnDvd = m_IsBurnDvd;
                    FormatPage.log.Info("IsBurnDvd: " + m_IsBurnDvd.ToString());

                }
                // Set on every forward leave, even when nothing was copied above, so Next applies
                // its skip check after any forward move.
                m_bOnLeave = true;
            }
        }
        public IWizardPage Prev { get; set; }

        #endregion

        /// <summary>
        /// Switched the display.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Format_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formatListBox.SelectedIndex > -1)
            {
                // Switching formats removes the highlight from the previous icon, builds a new
                // profile control, selects profile 0 and stores the format in MSBObject right
                // away.
                if (selectedIndex != formatListBox.SelectedIndex)
                {
                    //UnColorize prev colorized icon
                    if (m_SelectedFormat != null)
                        m_SelectedFormat.updateIcon(false);
                    selectedIndex = formatListBox.SelectedIndex;

                    m_SelectedFormat = formatListBox.SelectedItem as MediaFormat;
                    m_SelectedFormat.updateIcon(true);

                    m_ProfileBaseControl = m_ProfileFactory.GetProfileControl(m_SelectedFormat.Format);
                    profileContentControl.Content = null;
                    profileContentControl.Content = m_ProfileBaseControl;

                    m_ProfileBaseControl.SelectProfileIndex(0);

                    // Recomputed on every format change. It is true only for the Mp2Ac3Disc
                    // subtype, and false for every other format.
                    m_IsBurnDvd = m_SelectedFormat.Format.MediaFormatSubType == MovieStudio.Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.Mp2Ac3Disc;


                    AppInfo.Instance.MSBObject.Format = m_SelectedFormat.Format;
                }
            }
            else
            {
                // With no selection, the format is cleared both here and in MSBObject, and the
                // profile panel is emptied.
                selectedIndex = formatListBox.SelectedIndex;
                m_SelectedFormat.updateIcon(false);
                m_SelectedFormat = null;

                profileContentControl.Content = null;

                AppInfo.Instance.MSBObject.Format = null;

            }
        }

    }
}
