// Stand-in for the maker's Ash_Lang2 library (not available here): text lookup by text id.
using System.Windows;

namespace Ash_Lang2.Interop
{
    public static class Lang
    {
        /// The translation of the current language, or defaultText where none is loaded.
        public static string _(string textId, string defaultText)
        {
            return AshLangManager.Translate(textId, defaultText);
        }

        public static TranslationObject _to(string textId, string defaultText, DependencyObject target, DependencyProperty property)
        {
            return new TranslationObject(textId, defaultText, target, property);
        }
    }

    /// A text for a property of an element (such as a menu item's header); it shows as its translation.
    public class TranslationObject
    {
        private readonly string m_TextID;
        private readonly string m_DefaultText;

        public TranslationObject(string textId, string text, DependencyObject target, DependencyProperty property)
        {
            m_TextID = textId;
            m_DefaultText = text;
        }

        public override string ToString()
        {
            return Lang._(m_TextID, m_DefaultText);
        }
    }
}
