/*
 * Hosts a native VideoPreview window inside WPF by creating it under the parent handle WPF
 * supplies, passing the skin and effect URIs stored at construction. Preview stays null until WPF
 * calls BuildWindowCore, and DestroyWindowCore and DisposeInstance each dispose the preview when
 * one exists.
 */
using System;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Peru;
using MovieStudio.Interop.VideoPreview;


namespace MovieShrinkBurn.Classes
{
    class VideoPreviewHwndHost :
        System.Windows.Interop.HwndHost
    {

        #region Variables
        private VideoPreview m_VideoPreview;
        private Peru.Uri m_SkinPathUri;
        private Peru.Uri m_EffectPathUri;
        #endregion Variables


        #region Construction and Deconstruction
        /// <summary>
        /// The URIs are only stored here; no preview exists until WPF builds the window.
        /// </summary>
        public VideoPreviewHwndHost(Peru.Uri SkinPathUri, Peru.Uri EffectPathUri)
        {
            m_SkinPathUri   = SkinPathUri;
            m_EffectPathUri = EffectPathUri;
        }
        #endregion Construction and Deconstruction


        #region Methods
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            m_VideoPreview = new VideoPreview(hwndParent.Handle, m_SkinPathUri, m_EffectPathUri);
            m_VideoPreview.SetControlsVisible(31);
            // The HandleRef ties the native handle to the preview object so the wrapper stays
            // reachable while the handle is used.
            return new HandleRef(m_VideoPreview, m_VideoPreview.NativeHandle);
        }


        protected override IntPtr WndProc(
                IntPtr hwnd,
                int    msg,
                IntPtr wParam,
                IntPtr lParam,
                ref Boolean handled
            )
        {
            // Leaving every message unhandled hands all processing on to default handling.
            handled = false;
            return IntPtr.Zero;
        }


        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            if (m_VideoPreview != null)
            {
                m_VideoPreview.Dispose();
            }
        }


        /// <summary>
        /// Lets callers dispose the preview outside WPF's window teardown; it does nothing if no
        /// window was built.
        /// </summary>
        public void DisposeInstance()
        {
            if (m_VideoPreview != null)
            {
                m_VideoPreview.Dispose();
            }
        }
        #endregion Methods


        #region Properties
        /// <summary>
        /// Null until BuildWindowCore has run.
        /// </summary>
        public VideoPreview Preview
        {
            get { return m_VideoPreview; }
        }
        #endregion Properties
    }
}
