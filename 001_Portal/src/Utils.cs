/*
 * Converts a native UTF-16 string pointer to a managed string and then hands the pointer back to
 * the native library for release.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Portal
{
    public static class Utils
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="PORTAL_ReleaseString", ExactSpelling=true)]
        private static extern void PORTAL_ReleaseString(IntPtr pObject);

        public static string getStringFromIntPtr(IntPtr p)
        {
            string s = Marshal.PtrToStringUni(p);
            // The pointer is released right after the copy, so it must not be read again; a zero
            // pointer yields a null string.
            PORTAL_ReleaseString(p);
            return s;
        }
    }
}
