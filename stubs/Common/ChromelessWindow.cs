// Stand-in for the maker's Common library (not available here): a window without system frame that moves and resizes itself.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shell;

namespace Common
{
    /// The window draws its own title bar: it is moved by dragging it anywhere outside a control that
    /// takes the click, and resized at a border ResizeBorderSize wide.
    public class ChromelessWindow : Window
    {
        private readonly WindowChrome m_Chrome = new WindowChrome { CaptionHeight = 0, GlassFrameThickness = new Thickness(0), UseAeroCaptionButtons = false };
        private bool m_Resizable = true;
        private double m_ResizeBorderSize = 4;

        public ChromelessWindow()
        {
            // ProgressPage reports its progress on the task bar button.
            TaskbarItemInfo = new TaskbarItemInfo();
        }

        public void Init()
        {
            WindowStyle = WindowStyle.None;
            WindowChrome.SetWindowChrome(this, m_Chrome);
            Resizable = m_Resizable;
        }

        public bool Moveable { get; set; }

        public bool Resizable
        {
            get { return m_Resizable; }
            set
            {
                m_Resizable = value;
                ResizeMode = value ? ResizeMode.CanResize : ResizeMode.CanMinimize;
                m_Chrome.ResizeBorderThickness = new Thickness(value ? m_ResizeBorderSize : 0);
            }
        }

        public double ResizeBorderSize
        {
            get { return m_ResizeBorderSize; }
            set
            {
                m_ResizeBorderSize = value;
                Resizable = m_Resizable;
            }
        }

        public bool Maximized
        {
            get { return WindowState == WindowState.Maximized; }
            set { WindowState = value ? WindowState.Maximized : WindowState.Normal; }
        }

        public bool Minimized
        {
            get { return WindowState == WindowState.Minimized; }
            set { WindowState = value ? WindowState.Minimized : WindowState.Normal; }
        }

        /// Centres the window over parent, which becomes its owner when it is shown already.
        public void CenterOnParent(Window parent)
        {
            if (parent == null || parent == this)
                return;
            if (Owner == null && new WindowInteropHelper(parent).Handle != IntPtr.Zero)
                Owner = parent;
            if (IsLoaded)
            {
                Left = parent.Left + (parent.ActualWidth - ActualWidth) / 2;
                Top = parent.Top + (parent.ActualHeight - ActualHeight) / 2;
            }
            else
            {
                WindowStartupLocation = Owner == parent ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Moveable && !Maximized && e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
