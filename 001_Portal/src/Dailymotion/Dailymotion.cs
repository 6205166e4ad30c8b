/*
 * Adds a video upload to a portal instance, passing the file URI, message and description to the
 * native library as UTF-16 strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Dailymotion
{
    public class Dailymotion : Portal
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Dailymotion_uploadVideo")]
        protected static extern Int32 PORTAL_Dailymotion_uploadVideo(IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string pFileUri,
            [MarshalAs(UnmanagedType.LPWStr)] string pMessage,
            [MarshalAs(UnmanagedType.LPWStr)] string pDescription);

        public Dailymotion(IntPtr instance) : base(instance) { }

        public bool uploadVideo(Peru.Uri fileURI, string sMessage, string sDescription)
        {
            // Only a native return equal to PORTAL_TRUE (1) counts as success; 0 or any other
            // value gives false. A null fileURI throws before the native call is made.
            return (PORTAL_Dailymotion_uploadVideo(this.Instance, fileURI.ToString(), sMessage, sDescription) == Types.PORTAL_TRUE);
        }
    }
}
