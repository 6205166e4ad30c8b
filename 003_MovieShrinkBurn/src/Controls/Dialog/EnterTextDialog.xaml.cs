/*
 * Asks the user for one line of text under a given title and label. It subscribes to its base
 * dialog's CanClose, so Cancel always closes but OK closes only when the OnValidateInputText
 * handler accepts the current text. A rejected OK keeps the dialog open and refocuses the text
 * box. InputText returns the entered text only after the dialog was confirmed.
 */
using System.Windows.Controls;
using Common.Logging.Interfaces;

namespace MovieShrinkBurn.Controls.Dialog {
    public partial class EnterTextDialog : BaseDialog {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public delegate bool ValidateInputTextHandler(object sender, string inputText);

        /// <summary>
        /// Backing field of OnValidateInputText; when null, any text is accepted.
        /// </summary>
        private ValidateInputTextHandler m_ValidateInputTextHandler = null;

        public EnterTextDialog(
            System.Windows.Window owner,
            string windowTitle,
            string inputBoxLabel) {
            this.InitializeComponent();

            // Setting Owner enables the base dialog's centring on its parent once it is loaded.
            this.Owner = owner;

            this.CanClose += new BaseDialogCanCloseHandler(EnterTextDialog_CanClose);

            this.TitleLabel.Content = windowTitle;
            this.InputLabel.Content = inputBoxLabel;

            this.InputTextBox.Focus();
        }

        private bool EnterTextDialog_CanClose(bool bIsAborted) {
            if(bIsAborted == true) {
                return true;
            }

            // Invoking a multicast delegate returns only the last handler's result, so with
            // several validators the last one subscribed decides.
            if(this.m_ValidateInputTextHandler == null || this.m_ValidateInputTextHandler(this, this.InputTextBox.Text) == true) {
                return true;
            }

            this.InputTextBox.Focus();

            return false;
        }

        public event ValidateInputTextHandler OnValidateInputText {
            add {
                ValidateInputTextHandler original, expected;

                do {
                    original = m_ValidateInputTextHandler;
                    expected = (ValidateInputTextHandler)System.Delegate.Combine(original, value);
                } while(original != System.Threading.Interlocked.CompareExchange(ref m_ValidateInputTextHandler, expected, original));
            }
            remove {
                ValidateInputTextHandler original, expected;

                do {
                    original = m_ValidateInputTextHandler;
                    expected = (ValidateInputTextHandler)System.Delegate.Remove(original, value);
                } while(original != System.Threading.Interlocked.CompareExchange(ref m_ValidateInputTextHandler, expected, original));
            }
        }

        /// <summary>
        /// Returns an empty string unless OK closed the dialog, because Result is false after
        /// Cancel or any other close.
        /// </summary>
        public string InputText
        {
            get
            {
                if (!this.Result)
                    return "";

                string sText = this.InputTextBox.Text;

                if (sText == null || sText.Length < 0)
                {
                    return "";
                }

                return sText;
            }
        }
    }
}
