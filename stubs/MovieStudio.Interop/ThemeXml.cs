// Stand-in for the maker's video engine (not available here): menu themes, one folder with a theme.xml each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace MovieStudio.Interop.ThemeXml
{
    /// Finds the themes in the subfolders of a folder, in name order.
    public class ThemeManager : Peru.BaseObject
    {
        private readonly List<string> m_ThemeFiles = new List<string>();

        public ThemeManager() : base(IntPtr.Zero) { }

        public void ScanPath(Peru.Uri folder)
        {
            string path = Peru.Pathes.UriToNativePath(folder);
            if (!Directory.Exists(path))
                return;
            string[] folders = Directory.GetDirectories(path);
            Array.Sort(folders, StringComparer.Ordinal);
            foreach (string themeFolder in folders)
            {
                string file = Path.Combine(themeFolder, ThemeXml.FileName);
                if (File.Exists(file))
                    m_ThemeFiles.Add(file);
            }
        }

        public int ThemeCount { get { return m_ThemeFiles.Count; } }

        public ThemeXml GetTheme(int index) { return new ThemeXml(m_ThemeFiles[index]); }
    }

    /// theme(textid, text, preview: a picture beside the file, background and slot: colours #RRGGBB).
    public class ThemeXml : Peru.BaseObject
    {
        internal const string FileName = "theme.xml";

        private readonly string m_File;
        private readonly XElement m_Theme;

        internal ThemeXml(string file) : base(IntPtr.Zero)
        {
            m_File = file;
            m_Theme = XElement.Load(file);
        }

        /// The theme of a theme.xml's URI.
        internal static ThemeXml Load(Peru.Uri themeURI)
        {
            return new ThemeXml(Peru.Pathes.UriToNativePath(themeURI));
        }

        public string TextID { get { return (string)m_Theme.Attribute("textid") ?? string.Empty; } }

        public string DefaultText { get { return (string)m_Theme.Attribute("text") ?? string.Empty; } }

        public Peru.Uri PreviewURI
        {
            get { return Peru.Pathes.NativePathToUri(Path.Combine(Path.GetDirectoryName(m_File), (string)m_Theme.Attribute("preview") ?? string.Empty)); }
        }

        public Peru.Uri ThemeURI { get { return Peru.Pathes.NativePathToUri(m_File); } }

        internal uint BackgroundColor { get { return Color("background", Video.VideoPicture.Black); } }

        internal uint SlotColor { get { return Color("slot", 0xFF808080); } }

        private uint Color(string name, uint defaultColor)
        {
            string text = (string)m_Theme.Attribute(name);
            if (text == null)
                return defaultColor;
            return 0xFF000000 | uint.Parse(text.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }
}
