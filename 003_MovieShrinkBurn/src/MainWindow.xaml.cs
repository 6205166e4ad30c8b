/*
 * Hosts the application's main chromeless window. Construction registers the window in
 * AppInfo.Instance together with new MovieShrinkBurnObject and FormatManager instances, then
 * builds a DefaultWizard that starts on MainPage and places it in MainContent. After the first
 * render, queued work offers crash and startup-error reports through the Ash_Inet problem-report
 * calls, then passes the window to Moviestudio.Instance.OnWindowShown and closes it if that
 * returns false. Title-bar buttons build their context menus lazily and send menu picks to
 * HandleMainCommand. A 300 ms System.Timers timer, a volatile flag and a lock serialise crossfades
 * of the function background image, and the UI work is dispatched to the window's Dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using Common;
using Common.Wizard;
using Common.Wizard.Delegates;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;
using System.Windows.Threading;
using MovieShrinkBurn.Controls.Dialog;
using MovieShrinkBurn.Controls;
using MovieShrinkBurn.Classes;
using System.Timers;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MovieStudio.Interop;

namespace MovieShrinkBurn
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : ChromelessWindow
	{
		/// <summary>
		/// Static class logger; every log call in this class goes through it, including the one in
		/// the static GetVersionFeatures.
		/// </summary>
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Result of GetVersionFeatures. Unknown means the registration query threw, and
		/// MainWindow_Loaded shows the buy-now button for any value other than FULL, Unknown
		/// included.
		/// </summary>
		public enum VersionFeatures
		{
			Unknown = 0,
			TRIAL = 1,
			FULL = 2,
		}

		/// <summary>
		/// Set in MainWindow_ContentRendered from HasCrashLogs before the queued prompt runs
		/// CleanupLastCrashes, so it keeps the crash state found at startup.
		/// </summary>
		public bool HadCrashLastTime { get; set; }

		/// <summary>
		/// Created in the queued part of MainWindow_ContentRendered. SendReport calls EnsureHandle
		/// on it, so it has to exist before SendReport runs.
		/// </summary>
		private WindowInteropHelper m_ashInetWindowInteropHelper;



		/// <summary>
		/// Debounce timer for background changes. setFunctionBackground stops and restarts it, and
		/// the Elapsed handler stops it again, so requests less than 300 ms apart collapse into one
		/// fade to the last requested image.
		/// </summary>
		private Timer m_updateFunctionBackgroundtimer;
		/// <summary>
		/// Fallback image for the background. init captures it from the XAML
		/// FunctionBackground.Source, and setFunctionBackground replaces it when doSetAsDefault is
		/// true.
		/// </summary>
		private ImageSource m_defaultFunctionBackground;
		/// <summary>
		/// Image waiting to be faded in. setFunctionBackground writes it on the UI thread and the
		/// timer thread reads it.
		/// </summary>
		private ImageSource m_newFunctionBackground;


		/// <summary>
		/// Raised first in MainWindow_Closing. A subscriber can set Cancel, which stops the close
		/// before any cleanup runs.
		/// </summary>
		public event CancelEventHandler MainWindowClosing;


		/// <summary>
		/// Registers the window in AppInfo before InitializeComponent, then calls Init and sets the
		/// frame behaviour: movable, and resizable through a 5-unit border. init comes last because
		/// it uses named XAML elements that InitializeComponent creates.
		/// </summary>
		public MainWindow()
		{
            MainWindow.log.Info("Start - MainWindows");
			AppInfo.Instance.MainWindow = this;

			InitializeComponent();

			Init();
			Moveable = true;
			Resizable = true;
			ResizeBorderSize = 5;

			init();

		}

		/// <summary>
		/// Wires the lifetime events, registers the title control and the wizard in AppInfo, and
		/// prepares the background timer.
		/// </summary>
		private void init()
		{
			MainWindow.log.Info("init()");
			AppInfo.Instance.MSBObject = new MovieShrinkBurnObject();
            AppInfo.Instance.ProfileManager = new FormatManager();

			// Loaded sets the title and the buy-now state, Closing runs the cleanup, and
			// ContentRendered triggers the report prompts.
			Loaded += MainWindow_Loaded;
			Closing += MainWindow_Closing;
			ContentRendered += new EventHandler(MainWindow_ContentRendered);

			// The shared title control starts with its help and home buttons disabled.
			AppInfo.Instance.MainWindowTitleControl = this.WizardTitleCtrl;
			AppInfo.Instance.MainWindowTitleControl.IsHelpButtonEnabled = false;
			AppInfo.Instance.MainWindowTitleControl.IsHomeButtonEnabled = false;



			IWizardPage mainPage = new MainPage();
			// The wizard is stored in AppInfo so that pages and Wizard_AbortClick reach the same
			// instance, and its abort and help events are routed back to this window.
			AppInfo.Instance.Wizard = new DefaultWizard();

			((DefaultWizard)AppInfo.Instance.Wizard).NavigationControl = new WizardNavigationControl();
			AppInfo.Instance.Wizard.CurrentPage = mainPage;
			AppInfo.Instance.Wizard.AbortClick += new AbortClickHandler(Wizard_AbortClick);
			AppInfo.Instance.Wizard.HelpClick += new HelpClickHandler(Wizard_HelpClick);


			this.MainContent.Content = AppInfo.Instance.Wizard;

			// The System.Timers interval is in milliseconds. Elapsed fires on a thread-pool
			// thread, which is why the handler dispatches its UI work. The timer stays stopped
			// until setFunctionBackground starts it.
			m_updateFunctionBackgroundtimer = new Timer(300);
			m_updateFunctionBackgroundtimer.AutoReset = true;
			m_updateFunctionBackgroundtimer.Elapsed += m_updateFunctionBackgroundtimer_Elapsed;
			m_updateFunctionBackgroundtimer.Stop();

			// The XAML image becomes the default and is shown on both layers, so the background
			// starts with matching pictures.
			m_defaultFunctionBackground = this.FunctionBackground.Source;
			this.BaseBackground.Source = this.FunctionBackground.Source;

			this.IsContextMenuOpen = false;

		}


		/// <summary>
		/// Subscribers can veto the close first. Only when Cancel stays false are the menu handlers
		/// detached and the timer stopped and disposed. Setting the timer to null makes any later
		/// setFunctionBackground call return at once.
		/// </summary>
		void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			if (MainWindowClosing != null)
			{
				MainWindowClosing(sender, e);
			}

			if (e.Cancel) return;

			this.ResetMenus();

			if (m_updateFunctionBackgroundtimer != null)
			{
				m_updateFunctionBackgroundtimer.Stop();
				m_updateFunctionBackgroundtimer.Dispose();
			}
			m_updateFunctionBackgroundtimer = null;

			m_defaultFunctionBackground = null;
			m_newFunctionBackground = null;
		}

		private void Wizard_HelpClick(object sender, string sHelpTopic)
		{
			this.ShowHelp(sHelpTopic);
		}



		/// <summary>
		/// TRIAL and Unknown both show the buy-now button, and its text comes from the MI_BuyNow
		/// menu entry. The beta logo is hidden rather than collapsed, so it keeps its layout space.
		/// </summary>
		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if (MainWindow.GetVersionFeatures() != VersionFeatures.FULL)
				WizardTitleCtrl.BuyNowButtonVisible = true;

			this.WizardTitleCtrl.BuyNowButtonText = Ash_Inet.AshInetManager.MenuItemsGetText(Ash_Inet.Ash_Inet2.AinetMenuID.MI_BuyNow);

			this.Title = Codeman.ApplicationName;

			if (Codeman.VersionState == Codeman.VersionStates.Beta)
			{
				BetaLogoImage.Visibility = Visibility.Visible;
			}
			else
			{
				BetaLogoImage.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Asks ainet_RegistrationManagerIsFullVersion for the edition. A return of 1 gives FULL
		/// and any other value gives TRIAL. An exception is logged and gives Unknown.
		/// </summary>
		public static VersionFeatures GetVersionFeatures()
		{
			VersionFeatures features = VersionFeatures.Unknown;
			try
			{
				int full = Ash_Inet.Ash_Inet2.ainet_RegistrationManagerIsFullVersion();
				if (full == 1)
				{
					features = VersionFeatures.FULL;
				}
				else
				{
					features = VersionFeatures.TRIAL;
				}
			}
			catch (Exception ex)
			{
				MainWindow.log.Info("WARNING: Can not get Version features\n" + ex.Message + "\n" + ex.StackTrace);
				features = VersionFeatures.Unknown;
			}
			return features;
		}

		private void setCurrentLanguage()
		{
			// Find the used language (process it *here*)
			// We just reads the current language set with the PoApp interface
			// in case this is the first time the current language was set - we set it
			// now
			string language = LangID2.Interop.LanguageID.SystemLanguageID.FullID;
			// An empty system language ID falls back to en-us, which then serves as the default
			// when loading the stored REG_CURRENT_LANGUAGE value.
			if (language.Length == 0)
			{
				language = "en-us";
			}

            // The loaded value, not the system ID, is what gets applied to both AshLangManager and
            // ainet_SetProductLang.
            string storedLanguage = MovieStudio.Interop.Moviestudio.Instance.LoadString(GlobalDefines.REG_CURRENT_LANGUAGE, language);
			LangID2.Interop.LanguageID languageID = new LangID2.Interop.LanguageID(storedLanguage);
            MainWindow.log.Info("PoApp setting the current language to " + storedLanguage);
			Ash_Lang2.AshLangManager.CurrentLanguage = new LangID2.Interop.LanguageID(storedLanguage);
			Ash_Inet.Ash_Inet2.ainet_SetProductLang(languageID.FullID);
		}

		/// <summary>
		/// Shows the language dialog modally, centred on this window. When HandleShowModal returns
		/// true, the language now held by AshLangManager is stored and passed to
		/// ainet_SetProductLang. The menus are then reset, so each one is rebuilt on its next
		/// click.
		/// </summary>
		private void OnChangeLanguage()
		{
			LanguageDialog langDlg = new LanguageDialog("MovieShrinkBurnCS", "", "");

			TitleContentControl titleCtrl = new TitleContentControl(); 
			titleCtrl.ButtonsVisible = false;
			langDlg.Header = titleCtrl;
            langDlg.Title = Ash_Lang2.Interop.Lang._("MovieShrinkBurn.MainWindow.LanguageDialog.Title", "Select language...");


			langDlg.CenterOnParent(this);
			if (langDlg.HandleShowModal())
			{
				StoreString(GlobalDefines.REG_CURRENT_LANGUAGE, Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
                Ash_Inet.Ash_Inet2.ainet_SetProductLang(Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
                ResetMenus();
			}
		}

		/// <summary>
		/// HadCrashLastTime is read straight away. The prompts are queued with BeginInvoke and run
		/// on the UI thread after this handler returns. The queued work creates the interop helper
		/// that SendReport needs, offers a crash report, offers a report for App.StartupError, and
		/// finally lets OnWindowShown decide whether the window stays open.
		/// </summary>
		void MainWindow_ContentRendered(object sender, EventArgs e)
		{
			if (App.Current != null)
			{
				this.HadCrashLastTime = ((App)App.Current).HasCrashLogs();
			}

			Dispatcher.BeginInvoke(new Action(() =>
			{
				m_ashInetWindowInteropHelper = new WindowInteropHelper(this);

				try
				{
					// A failure anywhere in the crash prompt, including while sending, is logged
					// and does not stop the startup-error check below.
					if (((App)App.Current).HasCrashLogs())
					{
						String message = Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Crash.Text", 
							"%APPNAME% had a problem and crashed during the last session.\n\nTo help us diagnose and fix the problem, you can send us a crash report.\n\nDo you want to send a problem report now?");
						message = message.Replace("%APPNAME%", Codeman.ApplicationName);
						bool doReport = MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
							Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Crash.Caption", "Crash detected"),
							message, true);

						// CleanupLastCrashes follows whether or not a report was sent, so the same
						// crash logs do not trigger this prompt again.
						if (doReport)
						{
							AppInfo.Instance.MainWindow.SendReport("crash detected after restart", "Crash Report %APPNAME%", false);
						}

						((App)App.Current).CleanupLastCrashes();
					}
				}
				catch (Exception ex)
				{
                    MainWindow.log.Exception(ex);
				}

				// Startup errors pass true for bForceAllFiles, so every log and crash file goes
				// into the report instead of only the current log.
				if (((App)App.Current).StartupError != null)
				{
					StartupErrorCheck check = ((App)App.Current).StartupError;
					MainWindow.log.Error(check.ErrorType.ToString());
                    MainWindow.log.Error(check.ErrorDescription);
					string mainMessage = Ash_Lang2.Interop.Lang._("MovieShrinkBurn.SendpropblemReport", "To help us diagnose and fix the problem, you can send us a crash report.\n\nDo you want to send a problem report now?");
					string dialogTitle = check.ErrorCaption;
					string message = check.ErrorMessage + "\n\n" + mainMessage;

					bool doReport = MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
							dialogTitle,
							message, true); 

					if (doReport)
					{
						AppInfo.Instance.MainWindow.SendReport(check.ErrorType.ToString() + " " + check.ErrorDescription, "Crash Report %APPNAME%", true);
					}
				}

				// A false result closes the window through CloseApp, which goes through
				// MainWindow_Closing like a close by the user.
				if (!Moviestudio.Instance.OnWindowShown(AppInfo.Instance.MainWindow))
				{
					this.CloseApp();
				}
			}), null);
		}

        /// <summary>
        /// Clears the pending report file list, then adds log files when forced or when crash logs
        /// exist. Forced reports take all logs, others take only the current log, and both take all
        /// crash files. A temp file with system info and log text is added next, and the report is
        /// sent with this window's handle as owner.
        /// </summary>
        public void SendReport(String sThoughts, String sSpecialTitle, Boolean bForceAllFiles)
        {
            Ash_Inet.Ash_Inet2.ainet_ProblemReportClearFiles();
            if (bForceAllFiles || ((App)App.Current).HasCrashLogs())
            {
                string[] files;
                if (bForceAllFiles)
                    files = ((App)App.Current).GetLogFileList_AllLogsAndAllCrashes();
                else
                    files = ((App)App.Current).GetLogFileList_ActualLogAndAllCrashes();
                foreach (String file in files)
                {
                    Ash_Inet.Ash_Inet2.ainet_ProblemReportAddFile(file);
                }
            }

            {
                // The extra temp file is best effort: if it can't be created or written, the
                // report is still sent without it.
                Peru.Uri uriTempFile = Peru.System.CreateTempFile("adavlog_", ".log");
                if (uriTempFile != null)
                {
                    string sysTxt = Adav2.Interop.ADAV.SystemInfoText;
                    string logTxt = Adav2.Interop.ADAV.LogText;
                    try
                    {
                        using (StreamWriter s = new StreamWriter(Peru.Pathes.UriToNativePath(uriTempFile)))
                        {
                            s.WriteLine(sysTxt);
                            s.WriteLine(logTxt);
                        }
                        Ash_Inet.Ash_Inet2.ainet_ProblemReportAddFile(Peru.Pathes.UriToNativePath(uriTempFile));
                    }
                    catch (Exception)
                    {
                        // do nothing. Anyway, the report should be sent...
                    }
                }
                // EnsureHandle creates the native window handle if it does not exist yet, so the
                // send call gets an owner handle.
                IntPtr handle = m_ashInetWindowInteropHelper.EnsureHandle();
                Ash_Inet.Ash_Inet2.ainet_ProblemReportSend(handle);
            }
        }

		/// <summary>
		/// Commands whose value contains every bit of GlobalDefines.ainetprefix are library menu
		/// items. With prefix P, a command P + n whose n does not touch P's bits passes the test
		/// and goes to ainet_ProcessMenuItem as n. The exception is helpsendadavlog, which sends a
		/// full report here. Other commands go through the switch, and values it does not list do
		/// nothing.
		/// </summary>
		public void HandleMainCommand(MainCommands command)
		{
			if (((int)command & (int)GlobalDefines.ainetprefix) == (int)GlobalDefines.ainetprefix)
			{
				// This is an ashinet command
				if ((int)command == (int)(MainCommands.helpsendadavlog + (int)GlobalDefines.ainetprefix))
				{
					AppInfo.Instance.MainWindow.SendReport("", "", true);
				}
				else
				{
					WindowInteropHelper window = new WindowInteropHelper(AppInfo.Instance.MainWindow);
					IntPtr handle = window.EnsureHandle();

					// If the library reports AIR_QuitProgram, the application shuts down
					// directly without going through CloseApp.
					if (Ash_Inet.Ash_Inet2.ainet_ProcessMenuItem(handle, ((int)command - (int)GlobalDefines.ainetprefix)) == Ash_Inet.Ash_Inet2.AinetResult.AIR_QuitProgram)
					{
						System.Windows.Application.Current.Shutdown();
					}
				}
			}
			else
			{
				switch (command)
				{
					case MainCommands.exitprogram: 
						CloseApp();
						break;
					case MainCommands.language:
						OnChangeLanguage();
						break;
					case MainCommands.helpabout:
						ShowAboutDialog();
						break;
				}
			}
		}

		/// <summary>
		/// Persists a named string through Moviestudio.Instance. OnChangeLanguage uses it for
		/// REG_CURRENT_LANGUAGE.
		/// </summary>
		public void StoreString(string sName, string sValue)
		{
			Moviestudio.Instance.StoreString(sName, sValue);
		}


		/// <summary>
		/// On a ResultPage the wizard goes back without asking; on any other page the user has to
		/// confirm first. Both paths point the current page's Prev at AppInfo.Instance.MainPage
		/// before calling PreviousPage, so the step back lands on the main page and not on the real
		/// previous page.
		/// </summary>
		void Wizard_AbortClick(object sender, IWizardPage currentPage)
		{
			if (AppInfo.Instance.Wizard.CurrentPage is ResultPage)
			{
				AppInfo.Instance.Wizard.CurrentPage.Prev = AppInfo.Instance.MainPage;
				AppInfo.Instance.Wizard.PreviousPage();
				return;
			}


			if (MovieShrinkBurnMessagebox.ShowMessage(AppInfo.Instance.MainWindow,
				Ash_Lang2.Interop.Lang._("MovieShrinkBurn.MainWindow.HomeClick.Caption", "Return to main menu"),
				Ash_Lang2.Interop.Lang._("MovieShrinkBurn.MainWindow.HomeClick.Message", "Abort and return to the main screen?"), true))
			{
				AppInfo.Instance.Wizard.CurrentPage.Prev = AppInfo.Instance.MainPage;
				AppInfo.Instance.Wizard.PreviousPage();
			}
		}




		private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			CloseApp();
		}

		/// <summary>
		/// The close button, the exitprogram command and a false OnWindowShown all end here. Close
		/// raises Closing, so MainWindowClosing can still cancel.
		/// </summary>
		private void CloseApp()
		{
			this.Close();

		}


		/// <summary>
		/// Forwards the topic from the wizard's help event to the App's help handling.
		/// </summary>
		public void ShowHelp(string sHelpTopic)
		{
			((App)App.Current).ShowHelp(sHelpTopic);
		}

		/// <summary>
		/// Builds and shows the modal about dialog. Beta builds pass true to its constructor, and
		/// the title and product line both combine the application name with the long version.
		/// </summary>
		public void ShowAboutDialog()
		{
			AboutDialog aboutDialog = new AboutDialog(Codeman.VersionState == Codeman.VersionStates.Beta);

			TitleContentControl titleCtrl = new TitleContentControl();
			titleCtrl.ButtonsVisible = false;
			aboutDialog.Header = titleCtrl;
			aboutDialog.CenterOnParent(this);

			aboutDialog.Title = Codeman.ApplicationName + " (" + Codeman.VersionLong + ")";

			aboutDialog.ProductText = Codeman.ApplicationName + " (" + Codeman.VersionLong + ")";
			aboutDialog.ProductCopyright = Codeman.ApplicationCopyright;
			aboutDialog.Width = 640;
			aboutDialog.Height = 500;
			aboutDialog.Foreground = Brushes.White;

			aboutDialog.addStaticTextBlock("CD/DVD/BD recording components licensed from:\nPelmerel Technology GmbH & Co. KG");
			aboutDialog.addStaticTextBlock("Ogg Vorbis (http://www.vorbis.com)");

			aboutDialog.addFreeImageText();
			aboutDialog.addFfmpegText();
			aboutDialog.addFreeSfxText();

			aboutDialog.ShowDialog();
		}

		#region properties
		/// <summary>
		/// Stays null until the queued part of MainWindow_ContentRendered has run.
		/// </summary>
		public WindowInteropHelper AshInetInteropWindow
		{
			get { return m_ashInetWindowInteropHelper; }
		}
        #endregion

		/// <summary>
		/// The BlurEffect is set directly and the darkenAndBlurBackground storyboard then plays;
		/// RevertBackground undoes both.
		/// </summary>
		public void BlurBackground()
		{
            MainContentGrid.Effect = new System.Windows.Media.Effects.BlurEffect();
			this.BeginStoryboard((Storyboard)this.Resources["darkenAndBlurBackground"]);
		}

		public void RevertBackground()
		{
			RevertBackground(null);
		}

		public delegate void FinishedTransition();
		private FinishedTransition _nextRevertFinishedTransition;

		/// <summary>
		/// Only one callback is kept. A second call made before the first storyboard finishes
		/// replaces the stored callback, and whichever run completes first invokes the newest
		/// callback and clears it. A BlurEffect is added when none is set. Cloning gives each run
		/// its own Storyboard, so the Completed handler belongs to that run alone.
		/// </summary>
		public void RevertBackground(FinishedTransition finishedTransition)
		{
			_nextRevertFinishedTransition = finishedTransition;

			if (MainContentGrid.Effect == null)
			{
				MainContentGrid.Effect = new System.Windows.Media.Effects.BlurEffect();
			}
			Storyboard storyboard = ((Storyboard)this.Resources["revertBackground"]).Clone();
			storyboard.Completed += new EventHandler(onRevertBackgroundCompleted);
			this.BeginStoryboard(storyboard);
		}

		/// <summary>
		/// Unhooks the handler from the finished clone, removes the blur, then runs and clears the
		/// stored callback so it fires at most once.
		/// </summary>
		void onRevertBackgroundCompleted(object s, EventArgs e)
		{
			Storyboard storyboard = s as Storyboard;
			if (storyboard != null)
			{
				storyboard.Completed -= onRevertBackgroundCompleted;
				storyboard = null;
			}

			MainContentGrid.Effect = null;

			if (_nextRevertFinishedTransition != null)
			{
				_nextRevertFinishedTransition();
			}
			_nextRevertFinishedTransition = null;
		}


		#region menus
		/// <summary>
		/// Detaches ContextMenu_Closed and drops all three menus, so the click handlers rebuild
		/// them on demand. Called on close and after a language change.
		/// </summary>
		private void ResetMenus()
		{
			if (this.SettingsButton.ContextMenu != null)
			{
				this.SettingsButton.ContextMenu.Closed -= this.ContextMenu_Closed;
			}
			if (this.PelmerelButton.ContextMenu != null)
			{
				this.PelmerelButton.ContextMenu.Closed -= this.ContextMenu_Closed;
			}
			if (this.HelpButton.ContextMenu != null)
			{
				this.HelpButton.ContextMenu.Closed -= this.ContextMenu_Closed;
			}
			this.SettingsButton.ContextMenu = null;
			this.PelmerelButton.ContextMenu = null;
			this.HelpButton.ContextMenu = null;
		}

		/// <summary>
		/// The menu is built once and reused until ResetMenus clears it: the language item first,
		/// then a separator and the library settings entries if any exist. IsContextMenuOpen is set
		/// before the menu opens, so MouseLeave does not hide a maximised title bar while the menu
		/// is up.
		/// </summary>
		private void SettingsButton_Click(object sender, EventArgs e)
		{
			this.IsContextMenuOpen = true;
			if (this.SettingsButton.ContextMenu == null)
			{
				ContextMenu menu = new ContextMenu();
				MenuItem miLanguage = new MenuItem();
				AshInetHelper.AddMenuItem(miLanguage, MainCommands.language);
				menu.Items.Add(miLanguage);
				if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AinetMenuSettings) > 0)
				{
					menu.Items.Add(new Separator());
					AshInetHelper.CreateAshInetMenu(menu, Ash_Inet.Ash_Inet2.AinetMenuType.AinetMenuSettings);
				}
				this.SettingsButton.ContextMenu = menu;
				this.SettingsButton.ContextMenu.Closed += this.ContextMenu_Closed;
			}
			this.SettingsButton.ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// Library help entries come first, then a separator only when there were entries, then the
		/// About item.
		/// </summary>
		private void HelpButton_Click(object sender, EventArgs e)
		{
			this.IsContextMenuOpen = true;
			if (this.HelpButton.ContextMenu == null)
			{
				ContextMenu menu = new ContextMenu();
				AshInetHelper.CreateAshInetMenu(menu, Ash_Inet.Ash_Inet2.AinetMenuType.AinetMenuHelp);

				if (menu.Items.Count > 0)
				{
					menu.Items.Add(new Separator());
				}
				MenuItem miHelpAbout = new MenuItem();
				AshInetHelper.AddMenuItem(miHelpAbout, MainCommands.helpabout);
				menu.Items.Add(miHelpAbout);

				this.HelpButton.ContextMenu = menu;
				this.HelpButton.ContextMenu.Closed += this.ContextMenu_Closed;
			}
			this.HelpButton.ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// Holds only the AinetMenuOther entries and, like the other menus, is built once and
		/// reused.
		/// </summary>
		private void PelmerelButton_Click(object sender, EventArgs e)
		{
			this.IsContextMenuOpen = true;
			if (this.PelmerelButton.ContextMenu == null)
			{
				ContextMenu menu = new ContextMenu();
				AshInetHelper.CreateAshInetMenu(menu, Ash_Inet.Ash_Inet2.AinetMenuType.AinetMenuOther);
				this.PelmerelButton.ContextMenu = menu;
				this.PelmerelButton.ContextMenu.Closed += this.ContextMenu_Closed;
			}
			this.PelmerelButton.ContextMenu.IsOpen = true;
		}

		private Boolean IsContextMenuOpen { get; set; }

		/// <summary>
		/// Clears the open flag and, when maximised, hides the title bar that MouseLeave left
		/// visible while the menu was open.
		/// </summary>
		void ContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			this.IsContextMenuOpen = false;
			if (this.Maximized)
			{
				BeginStoryboard((Storyboard)this.Resources["hideTitleBar"]);
			}
		}
		#endregion

		#region title bar
		/// <summary>
		/// Toggles Maximized and switches the layout. Maximising collapses the borders, zeroes the
		/// margins, moves the title bar up by 39 through its translate transform and shows
		/// ToWindowButton. Restoring puts each value back.
		/// </summary>
		private void MaximizeButton_Click(object sender, EventArgs e)
		{
			Maximized = Maximized ? false : true;
			if (Maximized)
			{
				this.mainContentOuterBorder.Visibility = Visibility.Collapsed;
				this.mainContentBorder.Visibility = Visibility.Collapsed;
				this.MainWindowTitleBar.Margin = new Thickness(0);
				this.MainWindowTitleBarTranslationTransform.Y = -39;
				this.MainContentGrid.Margin = new Thickness(0);
				this.MaximizeButton.Visibility = Visibility.Collapsed;
				this.ToWindowButton.Visibility = Visibility.Visible;
			}
			else
			{
				this.mainContentOuterBorder.Visibility = Visibility.Visible;
				this.mainContentBorder.Visibility = Visibility.Visible;
				this.MainWindowTitleBar.Margin = new Thickness(8, 8, 8, 0);
				this.MainWindowTitleBarTranslationTransform.Y = 0;
				this.MainContentGrid.Margin = new Thickness(8, 45, 8, 8);
				this.MaximizeButton.Visibility = Visibility.Visible;
				this.ToWindowButton.Visibility = Visibility.Collapsed;
			}
		}

		private void MinimizeButton_Click(object sender, EventArgs e)
		{
			this.Minimized = true;
		}

		#endregion

		#region background animation

		/// <summary>
		/// Requests a crossfade to backgroundIcon; it reads FunctionBackground.Source, so it runs
		/// on the UI thread. Each call restarts the timer, so only the last image of a quick series
		/// fades in. It returns without starting the timer once MainWindow_Closing has cleared the
		/// timer, or when the image is already shown (a new default is stored first if asked).
		/// </summary>
		internal void setFunctionBackground(ImageSource backgroundIcon, bool doSetAsDefault = false)
		{
			if (m_updateFunctionBackgroundtimer == null)
			{
				return;
			}
			m_updateFunctionBackgroundtimer.Stop();
			if (doSetAsDefault)
			{
				m_defaultFunctionBackground = backgroundIcon;
			}
			if (FunctionBackground.Source == backgroundIcon)
			{
				return;
			}

			m_newFunctionBackground = backgroundIcon;
			m_updateFunctionBackgroundtimer.Start();
		}

		/// <summary>
		/// Set while a crossfade is in flight. It is volatile because the timer thread polls it
		/// while the UI thread clears it.
		/// </summary>
		volatile bool m_bBlockBackgroundUpdate = false;
		private readonly object m_BackgroundUpdateLock = new object();
		/// <summary>
		/// Runs on a thread-pool thread. It waits until no fade is running, chooses the target
		/// image, then dispatches the crossfade to the UI thread with the image passed as the
		/// argument.
		/// </summary>
		void m_updateFunctionBackgroundtimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			Timer timer = sender as Timer;
			if (timer == null)
			{
				return;
			}

			timer.Stop();

			// m_bBlockBackgroundUpdate stays set from here until the fade storyboard completes or
			// the dispatched work fails. A second request that arrives in the meantime waits here
			// in 10 ms steps instead of starting a crossfade over a running one; the lock lets
			// only one waiter at a time take the flag.
			lock (m_BackgroundUpdateLock)
			{
				while (m_bBlockBackgroundUpdate)
				{
					System.Threading.Thread.Sleep(10);
				}
				m_bBlockBackgroundUpdate = true;
			}

			// Take the pending image; it stays pending, so a second waiter fades to the same image,
			// which is then already shown. If it was null, fall back first to the default and then
			// to the application resource, so the fade always has a target.
			ImageSource source = m_newFunctionBackground;

			if (source == null) source = m_defaultFunctionBackground;
			if (source == null) source = (ImageSource)Application.Current.Resources["MovieShrinkBurn.MainBackground"];


			Dispatcher.BeginInvoke(new Action<ImageSource>((_newImage) =>
				{
					try
					{
						// If the target is already shown, the flag is released at once; otherwise
						// it stays set until the storyboard completes or an exception is caught.
						if (FunctionBackground.Source == _newImage)
						{
							m_bBlockBackgroundUpdate = false;
							return;
						}

						// The current image moves to a fully opaque BaseBackground, and the new
						// one starts transparent on FunctionBackground before the cloned
						// showFunctionBackground storyboard plays.
						this.BaseBackground.Opacity = 1.0;
						this.BaseBackground.Visibility = Visibility.Visible;
						this.BaseBackground.Source = FunctionBackground.Source;

						this.FunctionBackground.Visibility = Visibility.Hidden;
						this.FunctionBackground.Source = _newImage;
						this.FunctionBackground.Opacity = 0.0;
						this.FunctionBackground.Visibility = Visibility.Visible;

						Storyboard storyboard = ((Storyboard)this.Resources["showFunctionBackground"]).Clone();
						storyboard.Completed += delegate
							{
								// After the fade, the lower layer is set back to the default
								// image, or to the application resource when no default exists,
								// and the next waiting request may proceed.
								BaseBackground.Source = m_defaultFunctionBackground != null ? m_defaultFunctionBackground : (ImageSource)Application.Current.Resources["MovieShrinkBurn.MainBackground"];
								m_bBlockBackgroundUpdate = false;
							};
						this.BeginStoryboard(storyboard);
					}
					catch (Exception)
					{
						m_bBlockBackgroundUpdate = false;
					}
				}), new object[]{ source });
		}
		#endregion

		/// <summary>
		/// While maximised, hovering over the title bar shows it.
		/// </summary>
		private void MainWindowTitleBar_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Maximized)
			{
				BeginStoryboard((Storyboard)this.Resources["showTitleBar"]);
			}
		}

		/// <summary>
		/// Leaving hides the title bar unless a context menu is open; in that case
		/// ContextMenu_Closed hides it later.
		/// </summary>
		private void MainWindowTitleBar_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Maximized && !this.IsContextMenuOpen)
			{
				BeginStoryboard((Storyboard)this.Resources["hideTitleBar"]);
			}
		}


		/// <summary>
		/// Clears the shared AppInfo objects after the window has closed.
		/// </summary>
		private void MainWindow_Closed(object sender, EventArgs e)
		{
			AppInfo.Instance.MSBObject = null;
			AppInfo.Instance.ThemeManager = null;
			AppInfo.Instance.ProfileManager = null;
		}
	}
}
