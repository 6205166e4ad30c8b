/*
 * A WPF header control that shows a wizard title and a page title, with Help, Home and Buy Now
 * buttons. The two titles and the Help-enabled flag are dependency properties that bind two-way by
 * default; the Home-enabled flag uses plain UI metadata and binds one-way by default. The Help and
 * Home clicks are forwarded to the wizard's navigation control obtained through AppInfo, and Buy
 * Now calls a helper. The visibility and text properties act on the named XAML buttons directly,
 * so they work only after InitializeComponent has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Common.Logging.Interfaces;

namespace MovieShrinkBurn.Controls
{
    /// <summary>
    /// Interaction logic for TitleContentControl.xaml
    /// </summary>
    public partial class TitleContentControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Dependency property for the wizard title.
        /// </summary>
        public static readonly DependencyProperty WizardTitleProperty =
            DependencyProperty.Register("WizardTitle", typeof(string), typeof(TitleContentControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnWizardTitleChanged));

        /// <summary>
        /// Handles changes to the wizard title property.
        /// </summary>
        public static void OnWizardTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TitleContentControl crSender = (TitleContentControl)d;
            // Writing back the value just set leaves the effective value unchanged, so WPF raises
            // no further change and this handler is not re-entered.
            crSender.WizardTitle = (string)e.NewValue;
        }
        
        /// <summary>
        /// Gets or sets the wizard title.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the wizard title.")]
        public string WizardTitle
        {
            get { return (string)GetValue(WizardTitleProperty); }
            set { SetValue(WizardTitleProperty, value); }
        }

        /// <summary>
        /// Dependency property for the page title.
        /// </summary>
        public static readonly DependencyProperty PageTitleProperty =
            DependencyProperty.Register("PageTitle", typeof(string), typeof(TitleContentControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPageTitleChanged));

        /// <summary>
        /// Handles changes to the page title property.
        /// </summary>
        public static void OnPageTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TitleContentControl crSender = (TitleContentControl)d;
            // Same write-back as for WizardTitle; an unchanged value does not call this handler
            // again.
            crSender.PageTitle = (string)e.NewValue;
        }

        /// <summary>
        /// Gets or sets the page title.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the page title.")]
        public string PageTitle 
        {
            get { return (string)GetValue(PageTitleProperty); }
            set { SetValue(PageTitleProperty, value); }
        }

        /// <summary>
        /// Dependency property for the Help button's enable state.
        /// </summary>
        public static readonly DependencyProperty IsHelpButtonEnabledProperty =
            DependencyProperty.Register("IsHelpButtonEnabled", typeof(bool), typeof(TitleContentControl),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Gets or sets the enabled state of the help button.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Gets or sets the enabled state of the help button.")]
        public bool IsHelpButtonEnabled
        {
            // Defaults to true and binds two-way by default, per the metadata registered above.
            get { return (bool)GetValue(IsHelpButtonEnabledProperty); }
            set { SetValue(IsHelpButtonEnabledProperty, value); }
        }

        /// <summary>
        /// Dependency property for the Home button's enable state.
        /// </summary>
        public static readonly DependencyProperty IsHomeButtonEnabledProperty =
            DependencyProperty.Register("IsHomeButtonEnabled", typeof(bool), typeof(TitleContentControl),
                new UIPropertyMetadata(true));
        
        /// <summary>
        /// Gets or sets the enabled state of the Home button.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.Description("Gets or sets the enabled state of the Home button.")]
        public bool IsHomeButtonEnabled
        {
            // Defaults to true; UIPropertyMetadata gives one-way binding unless a binding asks for
            // two-way.
            get { return (bool)GetValue(IsHomeButtonEnabledProperty); }
            set { SetValue(IsHomeButtonEnabledProperty, value); }
        }

        public TitleContentControl()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent because BuyNowButton exists only once the XAML is
            // loaded; Buy Now starts collapsed.
            this.BuyNowButtonVisible = false;
        }

        public String BuyNowButtonText
        {
            // The cast assumes the button's Content was set as a string; other content makes it
            // throw.
            get { return (string)BuyNowButton.Content; }
            set { BuyNowButton.Content = value; }
        }

        public Boolean ButtonsVisible
        {
            // Reports only the Home button's state; the setter keeps Help in step with it.
            get { return (HomeButton.Visibility == Visibility.Visible); }
            set
            {
                if (value == true)
                {
                    HomeButton.Visibility = Visibility.Visible;
                    HelpButton.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the buttons' layout space, unlike Buy Now, which collapses.
                    HomeButton.Visibility = Visibility.Hidden;
                    HelpButton.Visibility = Visibility.Hidden;
                }
            }
        }

        public bool BuyNowButtonVisible
        {
            get { return (BuyNowButton.Visibility == Visibility.Visible); }
            set
            {
                // Collapsed removes the button from layout, so the neighbouring header content can
                // take its space.
                if (value) BuyNowButton.Visibility = Visibility.Visible;
                else BuyNowButton.Visibility = Visibility.Collapsed;
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // The explicit cast throws InvalidCastException if the wizard's navigation control is
            // not a WizardNavigationControl.
            WizardNavigationControl nc = (WizardNavigationControl)(AppInfo.Instance.Wizard.NavigationControl);
            nc.DoClickHelp(this);
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            WizardNavigationControl nc = (WizardNavigationControl)(AppInfo.Instance.Wizard.NavigationControl);
            // Home is routed to the navigation control's abort action, not to a page change.
            nc.DoClickAbort(this);
        }

        private void BuyNowButton_Click(object sender, RoutedEventArgs e)
        {
            // The argument string is passed to the helper unchanged.
            Classes.AshInetHelper.ExecuteAshInetMenuIdBuyNow("x-pos=button");
        }
    }
}
