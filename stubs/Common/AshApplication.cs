// Stand-in for the maker's Common library (not available here): the application base with startup events and log files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Common.Logging.Classes;

namespace Common
{
    public class AshApplication : Application
    {
        /// A handler answers false to stop the program.
        public delegate bool AshStartupEventHandler(object sender, StartupEventArgs e);

        public event AshStartupEventHandler BeforeStartup;
        public event AshStartupEventHandler AfterStartup;

        public AshApplication()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => WriteCrashLog(e.ExceptionObject);
        }

        /// BeforeStartup, the Startup event, then AfterStartup; the first handler that answers false shuts
        /// the program down.
        protected override void OnStartup(StartupEventArgs e)
        {
            if (!Raise(BeforeStartup, e))
            {
                Shutdown(1);
                return;
            }
            base.OnStartup(e);
            if (!Raise(AfterStartup, e))
                Shutdown(1);
        }

        private bool Raise(AshStartupEventHandler handlers, StartupEventArgs e)
        {
            if (handlers != null)
                foreach (AshStartupEventHandler handler in handlers.GetInvocationList())
                    if (!handler(this, e))
                        return false;
            return true;
        }

        /// The folder of the translation and help files, "lang" beside the program.
        public string LanguagePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang"); }
        }

        /// A new file name in the crash folder for the crash log of a library.
        public string CreateCrashlogFilenameForLibrary(string libraryFileName)
        {
            Directory.CreateDirectory(LogfileManager.Instance.CrashFolder);
            return Path.Combine(LogfileManager.Instance.CrashFolder, "crash_" + Path.GetFileNameWithoutExtension(libraryFileName)
                + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log");
        }

        private void WriteCrashLog(object exception)
        {
            try
            {
                File.WriteAllText(CreateCrashlogFilenameForLibrary(LogfileManager.Instance.ProductName), Convert.ToString(exception));
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static string[] CrashLogs()
        {
            string folder = LogfileManager.Instance.CrashFolder;
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        public string[] GetLogFileList_AllLogsAndAllCrashes()
        {
            string folder = LogfileManager.Instance.LogFolder;
            List<string> files = new List<string>(Directory.Exists(folder) ? Directory.GetFiles(folder, "*.log") : new string[0]);
            files.AddRange(CrashLogs());
            return files.ToArray();
        }

        public string[] GetLogFileList_ActualLogAndAllCrashes()
        {
            List<string> files = new List<string>();
            if (File.Exists(LogfileManager.Instance.LogFile))
                files.Add(LogfileManager.Instance.LogFile);
            files.AddRange(CrashLogs());
            return files.ToArray();
        }

        /// Whether crash logs of an earlier run are there.
        public bool HasCrashLogs()
        {
            return CrashLogs().Length > 0;
        }

        public void CleanupLastCrashes()
        {
            foreach (string file in CrashLogs())
                File.Delete(file);
        }
    }

    /// A problem found at startup, shown to the user once the main window is up.
    public class StartupErrorCheck
    {
        public enum StartupErrorType
        {
            Error
        }

        public StartupErrorCheck(StartupErrorType type, string caption, string message, string description)
        {
            ErrorType = type;
            ErrorCaption = caption;
            ErrorMessage = message;
            ErrorDescription = description;
        }

        public StartupErrorType ErrorType { get; private set; }
        public string ErrorCaption { get; private set; }
        public string ErrorMessage { get; private set; }
        public string ErrorDescription { get; private set; }
    }
}
