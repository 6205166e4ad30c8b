using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Common;
using Common.Wizard.Delegates;
using Ash_Lang2.Interop;


namespace MovieShrinkBurn.Controls
{
    /// <summary>
    /// Interaction logic for WizardNavigationControl.xaml
    /// </summary>
    public partial class WizardNavigationControl : UserControl, INavigationControl
    {
        /// <summary>
        /// Fired, when the wizard is to be aborted
        /// </summary>
        public event RoutedEventHandler AbortClick;

        /// <summary>
        /// Fired, when the help button wants to open the help
        /// </summary>
        public event HelpClickHandler HelpClick;

        /// <summary>
        /// Fired, when the next button wants to move to next
        /// </summary>
        public event RoutedEventHandler NextClick;

        /// <summary>
        /// Fired, when the previous button wants to move to back
        /// </summary>
        public event RoutedEventHandler PrevClick;

        public WizardNavigationControl()
        {
            InitializeComponent();

            // The return value is discarded. The call only looks up this page-progress text.
            Lang._("MovieShrinkBurn.WizardNavigationControl.CurrentPageProgress", "Page %CURRENTPAGE% of %MAXPAGE%");
        }

        /// <summary>
        /// Gets or sets the help topic.
        /// </summary>
        /// <value>The help topic.</value>
        public string HelpTopic { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the next button enabled.
        /// </summary>
        /// <value><c>true</c> if the next button enabled; otherwise, <c>false</c>.</value>
        public bool NextButtonEnabled { get { return NextButton.IsEnabled; } set { NextButton.IsEnabled = value; } }
        /// <summary>
        /// Gets or sets the next button text.
        /// </summary>
        /// <value>The next button text.</value>
        public string NextButtonText { get { return Lang._("MovieShrinkBurn.Wizard.Navgation.Next", "Next"); } set { NextButton.Content = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether the previous button enabled.
        /// </summary>
        /// <value><c>true</c> if the previous button enabled; otherwise, <c>false</c>.</value>
        public bool PreviousButtonEnabled { get { return PrevButton.IsEnabled; } set { PrevButton.IsEnabled = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether the help button enabled.
        /// </summary>
        /// <value><c>true</c> if the help button enabled; otherwise, <c>false</c>.</value>
        public bool HelpButtonEnabled { get { return AppInfo.Instance.MainWindowTitleControl.IsHelpButtonEnabled; } set { AppInfo.Instance.MainWindowTitleControl.IsHelpButtonEnabled = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether the abort button enabled.
        /// </summary>
        /// <value><c>true</c> if the abort button enabled; otherwise, <c>false</c>.</value>
        public bool AbortButtonEnabled { get; set; }


        /// <summary>
        /// Gets or sets the previous button text.
        /// </summary>
        /// <value>The previous button text.</value>
        public string PreviousButtonText { get {return Lang._("MovieShrinkBurn.Wizard.Navgation.Back", "Back"); } set { PrevButton.Content = value; } }

        /// <summary>
        /// Explicit implementation that passes the interface's Visibility through to the control's
        /// own Visibility.
        /// </summary>
        Visibility INavigationControl.Visibility { get { return this.Visibility; } set { this.Visibility = value; } }

        public void DoClickHelp(object sender)
        {
            // Forwards the current HelpTopic with the click. If nobody subscribes to HelpClick,
            // nothing happens.
            if (this.HelpClick != null)
                this.HelpClick(sender, this.HelpTopic);
        }

        public void DoClickAbort(object sender)
        {
            // Raised with this control as the sender and null event args, not the passed-in
            // sender.
            if (this.AbortClick != null)
                this.AbortClick(this, null);
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            // Rechecks IsEnabled before raising PrevClick, so a click on a disabled button does
            // nothing.
            if (PrevButton.IsEnabled == true && PrevClick != null)
                PrevClick(this, null);
            // The click is marked handled whether or not PrevClick was raised, so it never bubbles
            // further.
            e.Handled = true;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (NextButton.IsEnabled == true && NextClick != null)
                NextClick(this, null);
            e.Handled = true;
        }

        private void OnButtonMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as FrameworkElement).BeginStoryboard(this.Resources["ButtonMouseEnter"] as Storyboard);
        }

        private void OnButtonMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as FrameworkElement).BeginStoryboard(this.Resources["ButtonMouseLeave"] as Storyboard);
        }
    }
}
