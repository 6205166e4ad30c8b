/*
 * Holds one selectable theme: its text id, untranslated text, translated text, theme location and
 * a lazily loaded, cached preview picture.
 */
using System;
using System.Windows.Media;
using Peru;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Ash_Lang2.Interop;
namespace MovieShrinkBurn.Classes
{
  public class ThemeItem
  {
    string m_TextId = string.Empty;
    string m_TextOriginal = string.Empty;
    string m_TranslatedText = string.Empty;
    Peru.Uri m_PreviewImageUri = null;
    ImageSource m_PreviewImage = null;
    Peru.Uri m_ThemeUri = null;

    public ThemeItem(string textId, string textOriginal, Peru.Uri previewImageUri, Peru.Uri themeUri)
    {
      m_TextId = textId;
      m_TextOriginal = textOriginal;
      m_PreviewImageUri = previewImageUri;
      m_ThemeUri = themeUri;

      // The translation is looked up only once, here, so TranslatedText keeps the value from
      // construction time.
      m_TranslatedText = Lang._(m_TextId, m_TextOriginal);
    }

    public string TextID { get { return m_TextId; } }
    public string TextOriginal { get { return m_TextOriginal; } }
    public string TranslatedText { get { return m_TranslatedText; } }
    public ImageSource PreviewImage
    {
      get
      {
        // The bitmap is built on the first read, and every later read returns that same object.
        if (m_PreviewImage != null)
          return m_PreviewImage;

        BitmapImage bm = new BitmapImage();
        bm.BeginInit();

        // The Peru.Uri is turned into a native path first, and that path becomes the System.Uri
        // the bitmap loads from.
        bm.UriSource = new System.Uri(Pathes.UriToNativePath(m_PreviewImageUri));

        bm.EndInit();
        
        // A frozen bitmap is read-only and usable from threads other than its creator; freezing is
        // skipped when the image cannot be frozen.
        if(bm.CanFreeze)
          bm.Freeze();

        m_PreviewImage = bm;
        return m_PreviewImage;
      }
    }

    public Peru.Uri ThemeUri { get { return m_ThemeUri; } }
  }
}
