/*
 * Provides a borderless modal dialog base whose template supplies OK and Cancel buttons; their
 * visibility and enabled state follow ShowOkButton and ShowAbortButton. A click first asks every
 * CanClose subscriber, which can veto it, then sets DialogResult and Result. HandleShowModal blurs
 * the main window, blocks in ShowDialog and returns Result. When blurring is on, OnClosing cancels
 * the first close request and asks the main window to revert its background. Its callback sets
 * m_bShouldClose and calls Close again, and that second pass is let through.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using Common.Logging.Interfaces;

namespace MovieShrinkBurn.Controls.Dialog {
    [TemplatePart(Name = "PART_CancelButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_OKButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_BottomPanel", Type = typeof(StackPanel))]
    [TemplatePart(Name = "PART_ButtonPanel", Type = typeof(StackPanel))]
    public class BaseDialog : Common.ChromelessWindow {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Handlers get true when Cancel was clicked and false for OK; returning false keeps the
        /// dialog open.
        /// </summary>
        public delegate bool BaseDialogCanCloseHandler(bool bIsAborted);

        /// <summary>
        /// Stays false until the main window's background has been reverted; OnClosing uses it to
        /// tell the deferred second close from the first request.
        /// </summary>
        protected bool m_bShouldClose = false;
        /// <summary>
        /// The template parts below are null until OnApplyTemplate finds them, and stay null if the
        /// template lacks them, so every use checks for null first.
        /// </summary>
        protected Button m_okButton = null;
        protected Button m_cancelButton = null;
        protected StackPanel m_BottomPanel = null;
        protected StackPanel m_buttonPanel = null;

        /// <summary>
        /// Backing field of the CanClose event, changed only through the lock-free add and remove
        /// accessors.
        /// </summary>
        private BaseDialogCanCloseHandler m_dlgCanClosHandler = null;

		public static readonly DependencyProperty ShowOkButtonProperty = DependencyProperty.Register(
			"ShowOkButton", typeof (bool), typeof (BaseDialog), new UIPropertyMetadata(true));

        public static readonly DependencyProperty ShowAbortButtonProperty = DependencyProperty.Register(
			"ShowAbortButton", typeof (bool), typeof (BaseDialog), new UIPropertyMetadata(true));

        #region BottomContent
        public static readonly DependencyProperty BottomContentProperty =
            DependencyProperty.Register("BottomContent", typeof(object), typeof(BaseDialog),
                new PropertyMetadata(null));
        #endregion //BottomContent

        static BaseDialog() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseDialog), new FrameworkPropertyMetadata(typeof(BaseDialog)));
        }

        /// <summary>
        /// Init, the event hook and the property settings run before the style fallback, so a
        /// derived class that sets its own Style keeps it.
        /// </summary>
        public BaseDialog() {
            this.Init();

            this.Loaded += new RoutedEventHandler(BaseDialog_Loaded);

            this.Resizable = false;
            this.Moveable = true;

            this.BlurMainWindow = true;

            // Falls back to the application-wide dialog style only when no style was set; if that
            // resource key is missing, the as-cast leaves Style null.
            if(this.Style == null) {
                this.Style = Application.Current.Resources["MovieShrinkBurn.Style.ModalPopupDialog"] as Style;
            }

            log.Info("Created Dialog");
        }

        ~BaseDialog() {
            if(this.m_okButton != null) {
                this.m_okButton.Click -= new RoutedEventHandler(m_okButton_Click);
            }

            this.m_okButton = null;

            if(this.m_cancelButton != null) {
                this.m_cancelButton.Click -= new RoutedEventHandler(m_cancelButton_Click);
            }

            this.m_cancelButton = null;

            this.m_BottomPanel = null;
            this.m_buttonPanel = null;
        }


        /// <summary>
        /// False by default, so a dialog closed other than through its buttons reports false;
        /// HandleShowModal reads it only after ShowDialog returns, when the click handler has
        /// finished.
        /// </summary>
        public bool Result {
            get;
            protected set;
        }


        /// <summary>
        /// The constructor turns this on; a derived class can switch it off so that no blur is
        /// applied and OnClosing lets the first close through.
        /// </summary>
        protected bool BlurMainWindow {
            get;
            set;
        }


        /// <summary>
        /// The blur is applied before the blocking ShowDialog call, and OnClosing later reverts it,
        /// so the two stay paired for each display.
        /// </summary>
        public bool HandleShowModal() {
            if(this.BlurMainWindow == true) {
                AppInfo.Instance.MainWindow.BlurBackground();
            }

            this.ShowDialog();

            return this.Result;
        }


        private void BaseDialog_Loaded(object sender, RoutedEventArgs e) {
            // Width or Height left at Auto reads as NaN, and in that case the dialog is not
            // centred on its owner.
            if(this.Owner != null && double.IsNaN(this.Width) == false && double.IsNaN(this.Height) == false) {
                CenterOnParent(this.Owner);
            }
        }


        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            // First pass with blurring on: the close is cancelled and repeated from the revert
            // callback, so the dialog stays visible until the background is restored.
            if(this.BlurMainWindow == true && this.m_bShouldClose == false) {
                e.Cancel = true;

                AppInfo.Instance.MainWindow.RevertBackground(delegate {
                    this.m_bShouldClose = true;
                    Close();
                });
            }
            else {
                this.m_bShouldClose = true;
                log.Info("Closing Dialog");
            }

            base.OnClosing(e);
        }


        #region ShowOkButton
        public bool ShowOkButton
        {
            get { return (bool)GetValue(ShowOkButtonProperty); }
            set { SetValue(ShowOkButtonProperty, value); }
        }
        #endregion //ShowOkButton


        #region ShowAbortButton
        public bool ShowAbortButton
        {
            get { return (bool)GetValue(ShowAbortButtonProperty); }
            set { SetValue(ShowAbortButtonProperty, value); }
        }
        #endregion //ShowAbortButton


        #region BottomContent
        /// <summary>
        /// Gets or sets the content to be displayed at the bottom left of the dialog.
        /// </summary>
        [Description("Gets or sets the content to be displayed at the bottom left of the dialog.")]
        [Category("Layout")]
        public object BottomContent {
            get { return GetValue(BottomContentProperty); }
            set { SetValue(BottomContentProperty, value); }
        }
        #endregion //BottomContent


        /// <summary>
        /// A template can be applied more than once, so the Click handler is taken off the old
        /// button before the part is looked up again; this avoids leaving a handler on a discarded
        /// button.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            if(this.Template == null) {
                return;
            }

            if(this.m_okButton != null) {
                this.m_okButton.Click -= new RoutedEventHandler(m_okButton_Click);
            }

            this.m_okButton = this.Template.FindName("PART_OKButton", this) as Button;

            if(this.m_okButton != null) {
                this.m_okButton.Click += new RoutedEventHandler(m_okButton_Click);

                // BooleanToVisibilityConverter maps false to Collapsed, so ShowOkButton = false
                // removes the button from the layout.
                var bindingVisibility = new System.Windows.Data.Binding("ShowOkButton");
                bindingVisibility.Source = this;
                bindingVisibility.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();

                this.m_okButton.SetBinding(Button.VisibilityProperty, bindingVisibility);


                // The same flag also drives IsEnabled, so a hidden button is disabled as well and
                // cannot raise Click.
                var bindingEnabled = new System.Windows.Data.Binding("ShowOkButton");
                bindingEnabled.Source = this;

                this.m_okButton.SetBinding(Button.IsEnabledProperty, bindingEnabled);
            }

            if(this.m_cancelButton != null) {
                this.m_cancelButton.Click -= new RoutedEventHandler(m_cancelButton_Click);
            }

            this.m_cancelButton = this.Template.FindName("PART_CancelButton", this) as Button;

            // Mirrors the OK wiring, but follows ShowAbortButton.
            if(this.m_cancelButton != null) {
                this.m_cancelButton.Click += new RoutedEventHandler(m_cancelButton_Click);

                var bindingVisibility = new System.Windows.Data.Binding("ShowAbortButton");
                bindingVisibility.Source = this;
                bindingVisibility.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();

                this.m_cancelButton.SetBinding(Button.VisibilityProperty, bindingVisibility);


                var bindingEnabled = new System.Windows.Data.Binding("ShowAbortButton");
                bindingEnabled.Source = this;

                this.m_cancelButton.SetBinding(Button.IsEnabledProperty, bindingEnabled);
            }

            // Both panels are only stored here; a missing part leaves the field null.
            this.m_BottomPanel = this.Template.FindName("PART_BottomPanel", this) as StackPanel;
            this.m_buttonPanel = this.Template.FindName("PART_ButtonPanel", this) as StackPanel;
        }


        protected virtual void m_okButton_Click(object sender, RoutedEventArgs e) {
            // Any subscriber that returns false keeps the dialog open, whatever the others return.
            if(m_dlgCanClosHandler != null && Array.Exists(m_dlgCanClosHandler.GetInvocationList(), handler => ((BaseDialogCanCloseHandler)handler)(false) == false)) {
                return;
            }

            // Setting DialogResult closes the modal dialog.
            this.DialogResult = true;
            this.Result = true;
        }

        /// <summary>
        /// Subscribers get true here and can refuse even an abort, in which case the dialog stays
        /// open.
        /// </summary>
        protected virtual void m_cancelButton_Click(object sender, RoutedEventArgs e) {
            if(m_dlgCanClosHandler != null && Array.Exists(m_dlgCanClosHandler.GetInvocationList(), handler => ((BaseDialogCanCloseHandler)handler)(true) == false)) {
                return;
            }

            this.DialogResult = false;
            this.Result = false;
        }

        /// <summary>
        /// This does nothing before OnApplyTemplate has found the OK button, so calling it from a
        /// constructor has no effect.
        /// </summary>
        protected void setOkButtonAsDefault(bool bIsDefault) {
            if(this.m_okButton == null) {
                return;
            }

            this.m_okButton.IsDefault = bIsDefault;
        }

        #region CustomEvents
        /// <summary>
        /// A compare-exchange loop makes add and remove lock-free: if another thread changes the
        /// field between the read and the swap, the swap fails and the combine or remove is retried
        /// on the new value.
        /// </summary>
        public event BaseDialogCanCloseHandler CanClose {
            add {
                BaseDialogCanCloseHandler original, expected;

                do {
                    original = m_dlgCanClosHandler;
                    expected = (BaseDialogCanCloseHandler)System.Delegate.Combine(original, value);
                } while(original != System.Threading.Interlocked.CompareExchange(ref m_dlgCanClosHandler, expected, original));
            }
            remove {
                BaseDialogCanCloseHandler original, expected;

                do {
                    original = m_dlgCanClosHandler;
                    expected = (BaseDialogCanCloseHandler)System.Delegate.Remove(original, value);
                } while(original != System.Threading.Interlocked.CompareExchange(ref m_dlgCanClosHandler, expected, original));
            }
        }
        #endregion
    }
}
