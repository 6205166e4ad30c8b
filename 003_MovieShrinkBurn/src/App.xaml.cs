/*
 * Runs the application's startup and shutdown around a native MovieStudio engine singleton.
 * OnStartup initializes the engine and the Adav handler, and the constructor wires the base
 * class's BeforeStartup and AfterStartup events to engine hooks. OnExit deinitializes both and
 * removes the autosave file and the temporary folder. The AfterStartup path registers language
 * modules, starts the crash handler, creates the temp folder, picks the current language and then
 * initializes the engine GUI, in that order. Failed graphics and sound checks do not stop startup;
 * they leave a StartupErrorCheck in StartupError for other code to read. Help display and
 * problem-report file collection are public helpers.
 */
using System;
using System.Windows;
using Ash_Lang2;
using MovieShrinkBurn.Classes;
using Peru;
using System.IO;
using MovieShrinkBurn.Classes.Adav;
using Common;
using MovieStudio.Interop;
using Ash_Lang2.Interop;
using Adav2.Interop;
using Ash_Inet;
using LangID2.Interop;
using System.Windows.Threading;

namespace MovieShrinkBurn
{
    public partial class App : AshApplication
    {
        /// <summary>
        /// Class-wide logger for the startup warnings and info lines below.
        /// </summary>
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Holds the first failed device check from App_AfterStartup, or null when every check
        /// passed; only this class assigns it.
        /// </summary>
        public StartupErrorCheck StartupError
        {
            get;
            private set;
        }

        public App()
            : base()
        {
            // Each handler reports a failed stage by returning false.
            BeforeStartup += new AshApplication.AshStartupEventHandler(App_BeforeStartup);
            AfterStartup += new AshApplication.AshStartupEventHandler(App_AfterStartup);

            this.StartupError = null;
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);

            // The engine is initialized once the base startup has run; initDllMainApp calls Init
            // again later, during AfterStartup.
            MovieStudio.Interop.Moviestudio.Instance.Init();
            //mark as boxed encoder
            MovieStudio.Interop.Moviestudio.Instance.IsBoxedEncoder = true;

            //initialize adav
            AdavHandler.Instance.InitExtended();
        }
        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            base.OnExit(e);

            // The engine and Adav are shut down before the files are removed. TempBaseURI is the
            // folder that initDllMainApp created under the system temp path, and it is deleted
            // with all its contents.
            MovieStudio.Interop.Moviestudio.Instance.Deinit();

            AdavHandler.Instance.Deinit();
            
            //delete autosave file
            if (Peru.System.FileExists(MovieStudio.Interop.Moviestudio.Instance.AutosaveURI))
            {
                Peru.System.DeleteFile(MovieStudio.Interop.Moviestudio.Instance.AutosaveURI);
            }
            Peru.System.DeleteNonEmptyFolder(MovieStudio.Interop.Moviestudio.Instance.TempBaseURI);
        }

        bool App_BeforeStartup(object sender, StartupEventArgs e)
        {
            // Passed in empty; its value is not read after the call.
            string exceptionStr = "";
            int result = MovieStudio.Interop.Moviestudio.Instance.OnBeforeStartup(0, exceptionStr);
            // Any nonzero code from the engine counts as failure and is logged.
            if (result != 0)
            {
                log.Warning("BeforeStartup error: " + result);
                return false;
            }

            return true;
        }

        bool App_AfterStartup(object sender, StartupEventArgs e)
        {
            // Gives the engine the global log manager pointer first, ahead of every other
            // AfterStartup step.
            MovieStudio.Interop.Moviestudio.Instance.OnAddProxyLogManager(Peru.LogManager.GetGlobalLogmanagerInstancePtr());

            // Must run before InitGUI, which reads AshLangManager.CurrentLanguage as set by
            // setCurrentLanguage. A failed start stops here.
            if (!doOnStartup())
                return false;

            // The flag is true for any version state below Stable.
            MovieStudio.Interop.Moviestudio.Instance.InitGUI(Codeman.ApplicationName, Codeman.ProductNumber, Codeman.UpdateVersionShort, (Codeman.VersionState < Codeman.VersionStates.Stable), Codeman.WindowsRegistryKey, AshLangManager.CurrentLanguage.FullID);

            //check graphics (currently C++ code)
            if (!MovieStudio.Interop.Moviestudio.Instance.Check3DDevice())
            {
                string title = Lang._("MovieShrinkBurn.App.graphics.Caption", "Graphics card not valid");
                string message = Lang._("MovieShrinkBurn.App.graphics.Message", "Your graphics card needs at least Pixel- and Vertex-Shader 2.0 support in order to function properly. Please update your graphics drivers or upgrade your graphics card to a newer version.");
                // Only the first failure is kept. The graphics check runs before the audio check,
                // so a missing sound card is not recorded when the graphics check also failed.
                if (this.StartupError == null)
                {
                    this.StartupError = new StartupErrorCheck(StartupErrorCheck.StartupErrorType.Error, title, message, "Graphics card not valid");
                }
            }

            //check audio (currently C++ code)
            if (!MovieStudio.Interop.Moviestudio.Instance.CheckAudioDevice())
            {
                string title = Lang._("MovieShrinkBurn.App.audio.Caption", "No sound card detected");
                // The %APPNAME% placeholder in the translated text is filled with the application
                // name.
                string message = Lang._("MovieShrinkBurn.App.audio.Message", "You need a sound card for %APPNAME% to work properly.").Replace("%APPNAME%", Codeman.ApplicationName);
                if (this.StartupError == null)
                {
                    this.StartupError = new StartupErrorCheck(StartupErrorCheck.StartupErrorType.Error, title, message, "No sound card detected");
                }
            }

            // Device failures still return true, so startup continues and the failure is only
            // visible through StartupError.
            return true;
        }

        /// <summary>
        /// Runs languages, crash handler, engine init and language choice in sequence. A nonzero
        /// crash-handler result shuts the application down and skips the last two steps.
        /// </summary>
        bool doOnStartup()
        {
            initLangs();

            int ret = initCrashhandler();
            if (ret != 0)
            {
                log.Warning("initCrashhandler error: " + ret);
                this.Shutdown();
                return false;
            }

            initDllMainApp();
            setCurrentLanguage();
            return true;
        }
        void initDllMainApp()
        {
            //tempfolder
            Peru.Uri systemTempFolder = Pathes.NativePathToUri(System.IO.Path.GetTempPath());
            // Appends the application name as a subfolder of the system temp folder. For example,
            // a temp path of C:\Temp\ and a name X give C:\Temp\X\.
            Peru.Uri tempFolder = new Peru.Uri(systemTempFolder, new Peru.Uri(Codeman.ApplicationName + "/"));
            // Round-trips through a native path so the stored URI has the same form Pathes
            // produces for any native path.
            tempFolder = Pathes.NativePathToUri(Pathes.UriToNativePath(tempFolder));
            Peru.System.CreateFolder(tempFolder, false);
            // OnExit deletes this folder recursively, so anything placed here is gone after the
            // session.
            MovieStudio.Interop.Moviestudio.Instance.TempBaseURI = tempFolder;

            log.Info("MovieShrinkBurn App startup");

            // A failed engine init throws instead of returning false, so it leaves
            // App_AfterStartup as an exception rather than through the Shutdown path used for the
            // crash handler.
            bool init_ok = MovieStudio.Interop.Moviestudio.Instance.Init();
            if (!init_ok)
            {
                log.Warning("Error on InitStartup");
                throw new Exception("error during init_startup");
            }
        }
        void setCurrentLanguage()
        {
            // The system language ID, or en-us when it is empty, is passed to LoadString together
            // with the GlobalDefines key. LoadString's return value is the ID that gets applied.
            string lang_id = LanguageID.SystemLanguageID.FullID;
            if (lang_id.Length == 0)
            {
                lang_id = "en-us";
            }
            lang_id = MovieStudio.Interop.Moviestudio.Instance.LoadString(GlobalDefines.REG_CURRENT_LANGUAGE, lang_id);
            LanguageID lng = new LanguageID(lang_id);
            log.Info("MS+BApp setting the current language to " + lang_id);
            // The managed language manager and the internet library receive the same ID.
            AshLangManager.CurrentLanguage = new LanguageID(lang_id);
            Ash_Inet2.ainet_SetProductLang(lng.FullID);
        }

        /// <summary>
        /// Returns the engine's code unchanged, and doOnStartup treats 0 as success. The crash log
        /// file name is built for movieshrinkburn.dll.
        /// </summary>
        int initCrashhandler()
        {
            log.Info("initializing movieshrinkburn crashhandler");
            string logFileName = CreateCrashlogFilenameForLibrary("movieshrinkburn.dll");
            return MovieStudio.Interop.Moviestudio.Instance.OnInitCrashhandler(logFileName, "MovieShrinkBurnCS", "");
        }
        void initLangs()
        {
            log.Info("initializing languages");
            // All six modules load from the same LanguagePath folder. The LanguageChanged handler
            // then passes every later language switch on to the engine.
            string url = Pathes.NativePathToUri(this.LanguagePath).ToString();
            AshLangManager.AddEx(url, "peru");
            AshLangManager.AddEx(url, "amf2");
            AshLangManager.AddEx(url, "portal");
            AshLangManager.AddEx(url, "MovieStudio");
            AshLangManager.AddEx(url, "CommonCS");
            AshLangManager.AddEx(url, "MovieShrinkBurnCS");
            AshLangManager.LanguageChanged += new EventHandler(AshLangManager_LanguageChanged);
        }
        void AshLangManager_LanguageChanged(object sender, EventArgs e)
        {
            MovieStudio.Interop.Moviestudio.Instance.SetCurrentLanguage(AshLangManager.CurrentLanguage.FullID);
        }


        /// <summary>
        /// Clears earlier report files first, so repeated calls do not add the same logs twice.
        /// </summary>
        public void AddAshInetCrashReports()
        {
            Ash_Inet2.ainet_ProblemReportClearFiles();

            string[] fileList = GetLogFileList_AllLogsAndAllCrashes();
            foreach (string file in fileList)
            {
                Ash_Inet2.ainet_ProblemReportAddFile(file);
            }
        }

        public void ShowHelp(string sTopic)
        {
            // Looks for a localized MovieShrinkBurn-*.chm in LanguagePath and falls back to the
            // en-us file when there is no match. Nothing is shown if that file is missing too, and
            // the URI is disposed in every case.
            Peru.Uri fileName = AshLangManager.FindLocalizedFile(Peru.Pathes.NativePathToUri(this.LanguagePath), "MovieShrinkBurn-", string.Empty, ".chm");
            if (fileName == null)
            {
                fileName = Peru.Pathes.NativePathToUri(this.LanguagePath + "\\MovieShrinkBurn-en-us.chm");
            }
            if ((fileName != null) && Peru.System.FileExists(fileName))
            {
                Peru.Help help = HelpManager.CreateHelp(fileName);
                help.ShowTopic(sTopic);
                help.Dispose();
            }
            if (fileName != null)
            {
                fileName.Dispose();
            }
        }
    }
}
