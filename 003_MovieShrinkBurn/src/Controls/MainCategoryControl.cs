using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MovieShrinkBurn.Controls
{
    /// <summary>
    /// Project button of the main page. Its content becomes the wizard title, and its
    /// MainWindowBackground the main window's picture while the project runs (null keeps the
    /// default picture).
    /// </summary>
    public class MainCategoryControl : Button
    {
        /// <summary>
        /// MainWindowBackground Dependency Property
        /// </summary>
        public static readonly DependencyProperty MainWindowBackgroundProperty =
            DependencyProperty.Register("MainWindowBackground", typeof(ImageSource), typeof(MainCategoryControl), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the picture shown behind the wizard for this project.
        /// </summary>
        [Description("Gets or sets the picture shown behind the wizard for this project.")]
        [Category("Appearance")]
        public ImageSource MainWindowBackground
        {
            get { return (ImageSource)GetValue(MainWindowBackgroundProperty); }
            set { SetValue(MainWindowBackgroundProperty, value); }
        }
    }
}
