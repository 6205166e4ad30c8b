// Stand-in for the maker's Common library (not available here): loggers that write the program's log file.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Common.Logging.Interfaces
{
    public interface ILog
    {
        void Info(string text);
        void Warning(string text);
        void Error(string text);
        void Exception(System.Exception exception);
    }
}

namespace Common.Logging.Classes
{
    using Common.Logging.Interfaces;

    /// One log file per run, "<program>_<start time>_<process id>.log" in LogFolder; crash logs go to
    /// CrashFolder. Only the newest KeptLogs logs are kept.
    public class LogfileManager
    {
        private const int KeptLogs = 10;
        private static readonly LogfileManager s_Instance = new LogfileManager();
        private readonly object m_Lock = new object();
        private bool m_Started;

        private LogfileManager()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            ProductName = entry != null ? entry.GetName().Name : "Common";
            LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductName, "Logs");
            CrashFolder = Path.Combine(LogFolder, "Crashes");
            LogFile = Path.Combine(LogFolder, ProductName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + Process.GetCurrentProcess().Id + ".log");
        }

        public static LogfileManager Instance
        {
            get { return s_Instance; }
        }

        internal string ProductName { get; private set; }
        internal string LogFolder { get; private set; }
        internal string CrashFolder { get; private set; }
        internal string LogFile { get; private set; }

        /// A logger named after the class whose code asks for it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ILog GetCurrentClassLogger()
        {
            Type type = new StackFrame(1).GetMethod().DeclaringType;
            return new ClassLog(this, type != null ? type.FullName : "");
        }

        /// Logging never stops the program: a log that cannot be written is skipped.
        private void Write(string level, string source, string text)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level.PadRight(10) + source + ": " + text + Environment.NewLine;
            lock (m_Lock)
            {
                try
                {
                    if (!m_Started)
                        StartLogFile();
                    File.AppendAllText(LogFile, line);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private void StartLogFile()
        {
            Directory.CreateDirectory(LogFolder);
            string[] logs = Directory.GetFiles(LogFolder, "*.log");
            Array.Sort(logs, (a, b) => File.GetLastWriteTimeUtc(a).CompareTo(File.GetLastWriteTimeUtc(b)));
            for (int i = 0; i <= logs.Length - KeptLogs; i++)
                File.Delete(logs[i]);
            m_Started = true;
        }

        private class ClassLog : ILog
        {
            private readonly LogfileManager m_Manager;
            private readonly string m_Source;

            public ClassLog(LogfileManager manager, string source)
            {
                m_Manager = manager;
                m_Source = source;
            }

            public void Info(string text) { m_Manager.Write("INFO", m_Source, text); }
            public void Warning(string text) { m_Manager.Write("WARNING", m_Source, text); }
            public void Error(string text) { m_Manager.Write("ERROR", m_Source, text); }
            public void Exception(System.Exception exception) { m_Manager.Write("EXCEPTION", m_Source, exception.ToString()); }
        }
    }
}
