/*
 * Holds the native library name used by every DllImport here, plus a helper that turns a native
 * string pointer into a string and checks for null first.
 */
using System;

namespace Amf2_Mediainfo.Interop
{
    public static class Constants
    {
        public const string DllName = "amf2_mediainfo.dll";

        public static class Converter
        {
            public static string ToPeruString(IntPtr ptr)
            {
                // A zero pointer becomes string.Empty and never reaches Peru.String.getString.
                if (ptr == IntPtr.Zero)
                    return string.Empty;

                return Peru.String.getString(ptr);
            }
        }
    }

}
