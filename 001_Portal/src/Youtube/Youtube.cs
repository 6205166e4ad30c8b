/*
 * Adds a video upload with tags to a portal instance. Each tag is copied into its own unmanaged
 * UTF-16 buffer, the array of pointers and its length go to the native call, and every buffer is
 * freed once that call returns.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Security;

using System.Runtime.InteropServices;

namespace Portal.Youtube
{
    public class Youtube : Portal
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="PORTAL_Youtube_uploadVideo")]
        protected static extern IntPtr PORTAL_Youtube_uploadVideo(IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string pFileUri,
            [MarshalAs(UnmanagedType.LPWStr)] string pMessage,
            [MarshalAs(UnmanagedType.LPWStr)] string pDescription,
            IntPtr[] ppTags,
            Int32 nTagCount);
                                
        public Youtube(IntPtr instance) : base(instance) { }

        public Video uploadVideo(Peru.Uri fileURI, string sMessage, string sDescription, List<string> aTags)
        {
            // A null aTags throws here; an empty list sends a zero-length array with a count of 0.
            IntPtr[] sPtrStringArray = new IntPtr[aTags.Count];
            for(int i = 0; i < aTags.Count; i++)
            {                
                sPtrStringArray[i] = Marshal.StringToCoTaskMemUni(aTags[i]);
            }

            IntPtr result = PORTAL_Youtube_uploadVideo(this.Instance, fileURI.ToString(), sMessage, sDescription, sPtrStringArray, sPtrStringArray.Length);

            // release all the strings allocated...
            for (int i = 0; i < sPtrStringArray.Length; i++)
            {
                Marshal.FreeCoTaskMem(sPtrStringArray[i]);
            }            

            // A zero pointer from the native side means no video and is returned as null, not
            // raised as an error.
            if (result != IntPtr.Zero)
            {
                return new Video(result);
            }

            return null;
        }
    }
}
