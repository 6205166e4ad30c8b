/*
 * Shows a modal caption-and-message dialog with an optional abort button and an optional countdown
 * that closes it by itself. Each static ShowMessage overload builds a new box, sets its properties
 * and calls HandleShowModal. Once the content has rendered, a positive SecondsToAutoClose starts a
 * one-second DispatcherTimer. Its ticks update a countdown text and, at zero, close the dialog
 * with AutoCloseResult as the result.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Ash_Lang2.Interop;
using Ash_Lang2;
using System.Windows.Threading;

namespace MovieShrinkBurn.Controls.Dialog
{
    /// <summary>
    /// Interaction logic for MovieShrinkBurnMessagebox.xaml
    /// </summary>
    public partial class MovieShrinkBurnMessagebox : BaseDialog
    {
        public static bool ShowMessage(System.Windows.Window owner, string sCaption, string sMessage, bool bShowAbortButton)
        {
            MovieShrinkBurnMessagebox msgbox = new MovieShrinkBurnMessagebox(owner, bShowAbortButton);
            return msgbox.HandleShowModal(sCaption, sMessage);
        }

        /// <summary>
        /// The countdown variant always shows the abort button, and bAutoCloseResult is the result
        /// given when the countdown runs out.
        /// </summary>
        public static bool ShowMessage(System.Windows.Window owner, string sCaption, string sMessage, int nSecondsToAutoClose, bool bAutoCloseResult = true)
        {
            MovieShrinkBurnMessagebox msgbox = new MovieShrinkBurnMessagebox(owner, true);
            msgbox.SecondsToAutoClose = nSecondsToAutoClose;
            msgbox.AutoCloseResult = bAutoCloseResult;
            return msgbox.HandleShowModal(sCaption, sMessage);
        }
        /// <summary>
        /// Variant without an abort button that stores the given text in LogFileContent.
        /// </summary>
        public static bool ShowMessage(System.Windows.Window owner, string sCaption, string sMessage, string sLogFileContent)
        {
            MovieShrinkBurnMessagebox msgbox = new MovieShrinkBurnMessagebox(owner, false);
            msgbox.LogFileContent = sLogFileContent;
            return msgbox.HandleShowModal(sCaption, sMessage);
        }

        /// <summary>
        /// Non-null only while a countdown runs; it is cleared on the last tick and on closing.
        /// </summary>
        DispatcherTimer m_timer;
        int m_nSecondsTillClose;

        public MovieShrinkBurnMessagebox(System.Windows.Window owner, bool bShowAbortButton)
        {
            this.InitializeComponent();
            AutoCloseRemainingSecondsText = Lang._("MovieShrinkBurn.Dialogs.MessageBox.AutoContinueLabel", "Continue in %SECONDS% seconds");
            // A value of -1, or any value up to 0, disables the countdown, since
            // Window_ContentRendered starts it only for positive values.
            SecondsToAutoClose = -1;
            AutoCloseResult = true;

            this.Owner = owner;
            ShowAbortButton = bShowAbortButton;
            LogFileContent = null;
        }
        public int SecondsToAutoClose { get; set; }
        public bool AutoCloseResult { get; set; }
        public string AutoCloseRemainingSecondsText { get; set; }
        public string LogFileContent { get; set; }

        public bool HandleShowModal(string sTitle, string sMessage)
        {
            CaptionLabel.Content = sTitle;
            MessageTextBlock.Text = sMessage;
            // Blocks until the dialog closes; Owner is cleared afterwards so the closed box no
            // longer points at the owner window.
            bool returnValue = base.HandleShowModal();
            this.Owner = null;
            return returnValue;
        }

        void m_timer_Tick(object sender, EventArgs e)
        {
            // With SecondsToAutoClose 3, the text reads 3 on render, then 2, 1 and 0 on the ticks.
            // The third tick closes the dialog about three seconds after rendering.
            m_nSecondsTillClose--;
            if ((this.m_BottomPanel != null) && (this.m_BottomPanel.Children.Count > 0))
            {
                // Updates the countdown TextBlock that Window_ContentRendered placed as the
                // panel's only child.
                TextBlock txt = m_BottomPanel.Children[0] as TextBlock;
                if (txt != null)
                {
                    txt.Text = AutoCloseRemainingSecondsText.Replace("%SECONDS%", "" + m_nSecondsTillClose);
                }
            }

            if (m_nSecondsTillClose == 0)
            {
                m_timer.Stop();
                m_timer = null;
                // DialogResult and the base Result are both set to AutoCloseResult before the
                // window closes.
                Dispatcher.Invoke(new Action(() =>
                {
                    this.DialogResult = AutoCloseResult;
                    this.Result = AutoCloseResult;
                    this.Close();
                }));
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stopping the timer here means no tick fires after the dialog is closed, whether by
            // the user or by the countdown.
            if (this.m_timer != null)
            {
                this.m_timer.Stop();
            }
            m_timer = null;

            base.OnClosing(e);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Counts from when the content is on screen, and replaces any existing bottom panel
            // children with the countdown text. Without a bottom panel, the timer still closes the
            // dialog but no text is shown.
            if (SecondsToAutoClose > 0)
            {
                m_nSecondsTillClose = SecondsToAutoClose;
                if (m_BottomPanel != null)
                {
                    TextBlock txt = new TextBlock();
                    txt.Style = App.Current.Resources["MovieShrinkBurn.Style.TextBlock"] as Style;
                    txt.Text = AutoCloseRemainingSecondsText.Replace("%SECONDS%", "" + m_nSecondsTillClose);

                    m_BottomPanel.Children.Clear();
                    m_BottomPanel.Children.Add(txt);
                }

                m_timer = new DispatcherTimer();
                m_timer.Interval = TimeSpan.FromSeconds(1);
                m_timer.Tick += new EventHandler(m_timer_Tick);
                m_timer.Start();
            }
        }
    }
}
