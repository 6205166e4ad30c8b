// Stand-in for the maker's LangID2 library (not available here): language ids such as "en-us".
using System;
using System.Globalization;

namespace LangID2.Interop
{
    /// A language with an optional script and region, written lower-case as "language[-script][-region]"
    /// ("de", "en-us", "es-419", "zh-hans-cn").
    public class LanguageID
    {
        private readonly string m_FullID;

        /// Accepts '-' or '_' between the parts, in any case; parts after the region (a variant such as
        /// "valencia") are left out; an empty id stands for no language.
        public LanguageID(string fullId)
        {
            string text = (fullId ?? "").Trim().Replace('_', '-').ToLowerInvariant();
            string[] parts = text.Split('-');
            int next = 1;
            if (next < parts.Length && IsPart(parts[next], 4, 4, char.IsLetter))
                next++;
            if (next < parts.Length && (IsPart(parts[next], 2, 2, char.IsLetter) || IsPart(parts[next], 3, 3, char.IsDigit)))
                next++;
            if (text.Length > 0 && !IsPart(parts[0], 2, 3, char.IsLetter))
                throw new ArgumentException("not a language id: " + fullId, "fullId");
            m_FullID = string.Join("-", parts, 0, next);
        }

        private static bool IsPart(string part, int min, int max, Func<char, bool> isChar)
        {
            if (part.Length < min || part.Length > max)
                return false;
            foreach (char c in part)
                if (c > 'z' || !isChar(c))
                    return false;
            return true;
        }

        /// The user interface language of the system; empty where the system names none.
        public static LanguageID SystemLanguageID
        {
            get { return new LanguageID(CultureInfo.CurrentUICulture.Name); }
        }

        public string FullID
        {
            get { return m_FullID; }
        }

        public override bool Equals(object obj)
        {
            LanguageID other = obj as LanguageID;
            return other != null && other.m_FullID == m_FullID;
        }

        public override int GetHashCode() { return m_FullID.GetHashCode(); }
    }
}
