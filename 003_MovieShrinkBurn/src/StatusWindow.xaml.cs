/*
 * Shows a progress window over the main window. ShowWindow turns on the busy indicator, shows the
 * window and blurs the main window, and HideWindow undoes those steps in reverse before closing.
 * Progress is held as Value against Maximum, and setting Value tells bindings to refresh the
 * ProcentString text. The close button raises ProgressAbort with true before hiding the window.
 */
using System;
using System.Windows;
using Common;
using System.ComponentModel;

namespace MovieShrinkBurn
{
    /// <summary>
    /// Interaction logic for StatusWindow.xaml
    /// </summary>
    public partial class StatusWindow : ChromelessWindow, INotifyPropertyChanged
    {
        public delegate void ProgressAbortHandler(bool isAbort);
        public event ProgressAbortHandler ProgressAbort;

        public StatusWindow(System.Windows.Window parent)
        {
            InitializeComponent();
            this.m_MainWindow = parent;
            Init();
            this.Moveable = false;
            this.Resizable = false;
            this.CenterOnParent(m_MainWindow);

            this.ShowInTaskbar = false;
            this.Value = 0;
            this.button_close.Visibility = Visibility.Visible;

            // With the window as its own DataContext, XAML bindings such as ProcentString read
            // this object's properties.
            this.DataContext = this;
        }
        public void ShowWindow()
        {
            startRotaion();
            Show();
            AppInfo.Instance.MainWindow.BlurBackground();
        }
        public void HideWindow()
        {
            AppInfo.Instance.MainWindow.RevertBackground();
            stopRotaion();
            Close();
        }

        private void startRotaion()
        {
            metroStyle.Visibility = Visibility.Visible;
        }

        private void stopRotaion()
        {
            metroStyle.Visibility = Visibility.Hidden;
        }
        int m_Value;
        int m_Maximum;
        Window m_MainWindow;

        public int Value
        {
            get
            {
                return this.m_Value;
            }
            set
            {
                this.m_Value = value;
                // Only ProcentString is announced. Maximum has no notification, so a new Maximum
                // shows in the text only after the next Value change.
                OnPropertyChanged("ProcentString");
            }
        }
        public int Maximum
        {
            get
            {
                return this.m_Maximum;
            }
            set
            {
                this.m_Maximum = value;
            }
        }
        public string ProcentString
        {
            get
            {
                // Zero or negative progress shows an empty string rather than 0 %.
                if (Value <= 0)
                {
                    return "";
                }
                else
                {
                    // Value 50 and Maximum 200 give 25.0, shown as "25 %". The # placeholders drop
                    // the fraction, rounding to a whole number.
                    double percent = 100.0 * Value / Maximum;
                    return String.Format("{0:#####} %", percent);
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        public bool IsCloseButtonVisible
        {
            get
            {
                // IsVisible is WPF's actual rendered state, so it reads false while the window is
                // not shown, even when Visibility is Visible.
                return this.button_close.IsVisible;
            }
            set
            {
                if (value)
                {
                    this.button_close.Visibility = Visibility.Visible;
                }
                else
                {
                    // Collapsed frees the button's layout space, unlike the Hidden state used for
                    // the busy indicator.
                    this.button_close.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Subscribers learn of the abort before the window hides and closes.
            if (ProgressAbort != null)
            {
                ProgressAbort(true);
            }
            HideWindow();
        }
    }
}
