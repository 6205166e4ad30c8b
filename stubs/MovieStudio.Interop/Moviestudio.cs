// Stand-in for the maker's video engine (not available here): start-up, folders, stored settings and file types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace MovieStudio.Interop
{
    public enum Filetypes
    {
        Movie,
        MovieImport
    }

    /// Extensions with their leading dot, lower case.
    public class FileExtensions : Peru.BaseObject, IEnumerable<string>
    {
        private readonly List<string> m_Extensions;

        internal FileExtensions(IEnumerable<string> extensions) : base(IntPtr.Zero)
        {
            m_Extensions = new List<string>(extensions);
        }

        public IEnumerator<string> GetEnumerator() { return m_Extensions.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class MovieStudioFeatures
    {
        /// The stand-in encodes stereo only.
        public bool EnableMultiChannelEncoding { get { return false; } }
    }

    /// The engine as one object. Settings live in an XML file in the user's application data.
    public class Moviestudio
    {
        private static readonly Moviestudio m_Instance = new Moviestudio();

        private static readonly string[] m_MovieExtensions =
        {
            ".avi", ".mp4", ".m4v", ".mov", ".mkv", ".wmv", ".mpg", ".mpeg", ".vob", ".ts", ".mts", ".m2ts", ".flv", ".webm", ".3gp"
        };

        private readonly object m_Lock = new object();
        private readonly string m_SettingsFolder;
        private Dictionary<string, string> m_Settings;
        private Peru.Uri m_TempBaseURI;

        public static Moviestudio Instance { get { return m_Instance; } }

        private Moviestudio()
        {
            m_SettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MovieStudio.Interop");
            m_TempBaseURI = Peru.Pathes.NativePathToUri(Path.Combine(Path.GetTempPath(), "MovieStudio") + Path.DirectorySeparatorChar);
        }

        public bool IsBoxedEncoder { get; set; }

        /// No key is made here: the engine has no licence to hand on.
        public IntPtr License { get { return IntPtr.Zero; } }

        public Peru.Uri TempBaseURI
        {
            get { return m_TempBaseURI; }
            set { m_TempBaseURI = value; }
        }

        public Peru.Uri AutosaveURI
        {
            get { return Peru.Pathes.NativePathToUri(Path.Combine(m_SettingsFolder, "autosave.xml")); }
        }

        /// The profile folder beside the program.
        public Peru.Uri ProfileBaseURI
        {
            get { return Peru.Pathes.NativePathToUri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "profile") + Path.DirectorySeparatorChar); }
        }

        public bool Init()
        {
            Directory.CreateDirectory(Peru.Pathes.UriToNativePath(m_TempBaseURI));
            return true;
        }

        public void Deinit()
        {
        }

        public int OnBeforeStartup(int flags, string exception) { return 0; }

        public void OnAddProxyLogManager(IntPtr logManager) { }

        public void InitGUI(string appName, string productNumber, string updateVersion, bool isPreRelease, string registryKey, string languageFullId) { }

        public int OnInitCrashhandler(string logFileName, string moduleName, string arguments) { return 0; }

        public void SetCurrentLanguage(string fullId) { }

        public bool OnWindowShown(System.Windows.Window window) { return true; }

        /// No graphics or sound device is needed by the stand-in.
        public bool Check3DDevice() { return true; }

        public bool CheckAudioDevice() { return true; }

        public void StartCancelAutoplay() { }

        public void StopCancelAutoplay() { }

        public MovieStudioFeatures GetFeatures() { return new MovieStudioFeatures(); }

        public FileExtensions GetFileExtensions(Filetypes type)
        {
            return new FileExtensions(m_MovieExtensions);
        }

        public string LoadString(string name, string defaultValue)
        {
            lock (m_Lock)
            {
                string value;
                return Settings.TryGetValue(name, out value) ? value : defaultValue;
            }
        }

        public void StoreString(string name, string value)
        {
            lock (m_Lock)
            {
                Settings[name] = value ?? string.Empty;
                XElement root = new XElement("settings");
                foreach (KeyValuePair<string, string> pair in Settings)
                    root.Add(new XElement("value", new XAttribute("name", pair.Key), pair.Value));
                Directory.CreateDirectory(m_SettingsFolder);
                root.Save(SettingsFile);
            }
        }

        private string SettingsFile { get { return Path.Combine(m_SettingsFolder, "settings.xml"); } }

        private Dictionary<string, string> Settings
        {
            get
            {
                if (m_Settings == null)
                {
                    m_Settings = new Dictionary<string, string>();
                    if (File.Exists(SettingsFile))
                    {
                        foreach (XElement value in XElement.Load(SettingsFile).Elements("value"))
                            m_Settings[(string)value.Attribute("name")] = value.Value;
                    }
                }
                return m_Settings;
            }
        }
    }
}
