namespace MovieShrinkBurn.Controls {
    using System.Windows.Controls.Primitives;
    using System.Windows;
    using System.ComponentModel;
    using System.Windows.Media;
    using System.Windows.Input;

    /// <summary>
    /// Toggle button with separate icons for the normal and checked states.
    /// </summary>
    public class ListToggleButton : ToggleButton {

        /// <summary>
        /// NormalIcon Dependency Property
        /// </summary>
        public static readonly DependencyProperty NormalIconProperty =
            DependencyProperty.Register("NormalIcon", typeof(ImageSource), typeof(ListToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the normal icon of the button.
        /// </summary>
        [Description("Gets or sets the normal icon of the button.")]
        [Category("Layout")]
        public ImageSource NormalIcon {
            get { return (ImageSource)GetValue(NormalIconProperty); }
            set { SetValue(NormalIconProperty, value); }
        }

        /// <summary>
        /// CheckedIcon Dependency Property
        /// </summary>
        public static readonly DependencyProperty CheckedIconProperty =
            DependencyProperty.Register("CheckedIcon", typeof(ImageSource), typeof(ListToggleButton), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the checked icon of the button.
        /// </summary>
        [Description("Gets or sets the checked icon of the button.")]
        [Category("Layout")]
        public ImageSource CheckedIcon {
            get { return (ImageSource)GetValue(CheckedIconProperty); }
            set { SetValue(CheckedIconProperty, value); }
        }

        public ListToggleButton()
            : base() {
            // Set as a local value, so it takes precedence over a Cursor setter in a style.
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Left empty, so clicking still raises Click but never changes IsChecked; the checked
        /// state comes only from code or bindings.
        /// </summary>
        protected override void OnToggle() {
        }
    }
}
