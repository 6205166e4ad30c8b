// Stand-in for the maker's Ash_Lang2 library (not available here): translation files per module and the current language.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LangID2.Interop;

namespace Ash_Lang2
{
    /// A translation is a UTF-8 file "<module>-<language id>.lng" in a language folder, one "textId=text" a
    /// line; "\n" in a text stands for a line break and "\\" for a backslash, lines starting with '#' are
    /// comments. Texts without a translation keep the default text that the code gives.
    public static class AshLangManager
    {
        private static readonly List<KeyValuePair<string, string>> s_Modules = new List<KeyValuePair<string, string>>();
        private static LanguageID s_CurrentLanguage = new LanguageID("en-us");
        private static volatile Dictionary<string, string> s_Texts = new Dictionary<string, string>();

        public static event EventHandler LanguageChanged;

        /// Adds the translations of a module from a language folder (given as URI).
        public static void AddEx(string languageFolderUrl, string moduleName)
        {
            string folder = Peru.Pathes.UriToNativePath(new Peru.Uri(languageFolderUrl));
            lock (s_Modules)
            {
                s_Modules.Add(new KeyValuePair<string, string>(folder, moduleName));
                Dictionary<string, string> texts = new Dictionary<string, string>(s_Texts);
                Load(texts, folder, moduleName, s_CurrentLanguage);
                s_Texts = texts;
            }
        }

        /// Setting another language loads its translations of every module added, then raises LanguageChanged.
        public static LanguageID CurrentLanguage
        {
            get { return s_CurrentLanguage; }
            set
            {
                lock (s_Modules)
                {
                    if (value.Equals(s_CurrentLanguage))
                        return;
                    Dictionary<string, string> texts = new Dictionary<string, string>();
                    foreach (KeyValuePair<string, string> module in s_Modules)
                        Load(texts, module.Key, module.Value, value);
                    s_CurrentLanguage = value;
                    s_Texts = texts;
                }
                if (LanguageChanged != null)
                    LanguageChanged(null, EventArgs.Empty);
            }
        }

        /// The file folder/prefix + current language id + infix + extension, or null when it does not exist.
        public static Peru.Uri FindLocalizedFile(Peru.Uri folder, string prefix, string infix, string extension)
        {
            string path = Path.Combine(Peru.Pathes.UriToNativePath(folder), prefix + s_CurrentLanguage.FullID + infix + extension);
            return File.Exists(path) ? Peru.Pathes.NativePathToUri(path) : null;
        }

        /// The languages that the module has translations for, en-us (the code's own texts) first.
        public static LanguageID[] GetLanguages(string moduleName)
        {
            List<LanguageID> result = new List<LanguageID> { new LanguageID("en-us") };
            lock (s_Modules)
            {
                foreach (KeyValuePair<string, string> module in s_Modules)
                {
                    if (module.Value != moduleName || !Directory.Exists(module.Key))
                        continue;
                    foreach (string file in Directory.GetFiles(module.Key, moduleName + "-*.lng"))
                    {
                        string id = Path.GetFileNameWithoutExtension(file).Substring(moduleName.Length + 1);
                        try
                        {
                            LanguageID language = new LanguageID(id);
                            if (!result.Contains(language))
                                result.Add(language);
                        }
                        catch (ArgumentException)
                        {
                            // not a translation file
                        }
                    }
                }
            }
            return result.ToArray();
        }

        internal static string Translate(string textId, string defaultText)
        {
            string text;
            return textId != null && s_Texts.TryGetValue(textId, out text) ? text : defaultText;
        }

        private static void Load(Dictionary<string, string> texts, string folder, string moduleName, LanguageID language)
        {
            string path = Path.Combine(folder, moduleName + "-" + language.FullID + ".lng");
            if (!File.Exists(path))
                return;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("#") || equals <= 0)
                    continue;
                texts[line.Substring(0, equals).Trim()] = Unescape(line.Substring(equals + 1));
            }
        }

        private static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\' && i + 1 < text.Length && (text[i + 1] == 'n' || text[i + 1] == '\\'))
                    result.Append(text[++i] == 'n' ? '\n' : '\\');
                else
                    result.Append(text[i]);
            }
            return result.ToString();
        }
    }
}
