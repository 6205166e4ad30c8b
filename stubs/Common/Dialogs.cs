// Stand-in for the maker's Common library (not available here): the language and About dialogs.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ash_Lang2;
using Ash_Lang2.Interop;
using LangID2.Interop;

namespace Common
{
    /// Lets the user pick one of the languages that the module has translations for.
    public class LanguageDialog : ChromelessWindow
    {
        private readonly ContentControl m_Header = new ContentControl();
        private readonly ListBox m_Languages = new ListBox { Margin = new Thickness(10) };

        /// caption replaces the title and message stands above the list, each where it is not empty.
        public LanguageDialog(string languageModule, string caption, string message)
        {
            Init();
            Moveable = true;
            Resizable = false;
            ShowInTaskbar = false;
            Width = 360;
            Height = 420;
            Background = new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20));
            Foreground = Brushes.White;
            if (!string.IsNullOrEmpty(caption))
                Title = caption;

            foreach (LanguageID language in AshLangManager.GetLanguages(languageModule))
            {
                ListBoxItem item = new ListBoxItem { Content = DisplayName(language), Tag = language };
                m_Languages.Items.Add(item);
                if (language.Equals(AshLangManager.CurrentLanguage))
                    m_Languages.SelectedItem = item;
            }

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_Header, Dock.Top);
            panel.Children.Add(m_Header);
            if (!string.IsNullOrEmpty(message))
            {
                TextBlock text = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10, 10, 10, 0) };
                DockPanel.SetDock(text, Dock.Top);
                panel.Children.Add(text);
            }
            StackPanel buttons = DialogButtons(this, true);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(m_Languages);
            Content = panel;
        }

        public object Header
        {
            get { return m_Header.Content; }
            set { m_Header.Content = value; }
        }

        /// Shows the dialog; after OK the chosen language becomes the current one and the answer is true.
        public bool HandleShowModal()
        {
            ListBoxItem item = null;
            if (ShowDialog() == true)
                item = m_Languages.SelectedItem as ListBoxItem;
            if (item == null)
                return false;
            AshLangManager.CurrentLanguage = (LanguageID)item.Tag;
            return true;
        }

        private static string DisplayName(LanguageID language)
        {
            try
            {
                return new CultureInfo(language.FullID).NativeName;
            }
            catch (CultureNotFoundException)
            {
                return language.FullID;
            }
        }

        /// OK and Cancel (or only a Close button) at the bottom right of a dialog.
        internal static StackPanel DialogButtons(Window window, bool withCancel)
        {
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(10) };
            Button ok = new Button { Content = withCancel ? Lang._("Common.Dialog.OK", "OK") : Lang._("Common.Dialog.Close", "Close"), MinWidth = 80, IsDefault = true, IsCancel = !withCancel };
            ok.Click += (sender, e) => window.DialogResult = withCancel;
            buttons.Children.Add(ok);
            if (withCancel)
                buttons.Children.Add(new Button { Content = Lang._("Common.Dialog.Cancel", "Cancel"), MinWidth = 80, IsCancel = true, Margin = new Thickness(8, 0, 0, 0) });
            return buttons;
        }
    }

    /// The product, its copyright and the notices of the parts it uses.
    public class AboutDialog : ChromelessWindow
    {
        private readonly ContentControl m_Header = new ContentControl();
        private readonly TextBlock m_Product = new TextBlock { FontWeight = FontWeights.Bold, FontSize = 16, Margin = new Thickness(10, 10, 10, 0) };
        private readonly TextBlock m_Copyright = new TextBlock { Margin = new Thickness(10, 4, 10, 0) };
        private readonly StackPanel m_Notices = new StackPanel { Margin = new Thickness(10) };

        public AboutDialog(bool isBeta)
        {
            Init();
            Moveable = true;
            Resizable = false;
            ShowInTaskbar = false;
            Background = new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20));

            DockPanel panel = new DockPanel();
            foreach (FrameworkElement top in new FrameworkElement[] { m_Header, m_Product, m_Copyright })
            {
                DockPanel.SetDock(top, Dock.Top);
                panel.Children.Add(top);
            }
            if (isBeta)
            {
                TextBlock beta = new TextBlock { Text = Lang._("Common.AboutDialog.Beta", "Beta version"), Margin = new Thickness(10, 4, 10, 0) };
                DockPanel.SetDock(beta, Dock.Top);
                panel.Children.Add(beta);
            }
            StackPanel buttons = LanguageDialog.DialogButtons(this, false);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(new ScrollViewer { Content = m_Notices, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = panel;
        }

        public object Header
        {
            get { return m_Header.Content; }
            set { m_Header.Content = value; }
        }

        public string ProductText
        {
            get { return m_Product.Text; }
            set { m_Product.Text = value; }
        }

        public string ProductCopyright
        {
            get { return m_Copyright.Text; }
            set { m_Copyright.Text = value; }
        }

        public void addStaticTextBlock(string text)
        {
            m_Notices.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
        }

        public void addFreeImageText()
        {
            addStaticTextBlock("This software uses the FreeImage open source image library. See http://freeimage.sourceforge.net for details.\nFreeImage is used under the FIPL, version 1.0.");
        }

        public void addFfmpegText()
        {
            addStaticTextBlock("This software uses libraries from the FFmpeg project (http://ffmpeg.org) under the LGPL, version 2.1.");
        }

        public void addFreeSfxText()
        {
            addStaticTextBlock("Sound effects from http://www.freesfx.co.uk.");
        }
    }
}
