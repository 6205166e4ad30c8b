/*
 * Produces one block of media information text for a URI with a single native call. It returns an
 * empty string when the URI is null or the native call returns a zero pointer.
 */
using System;
using System.Runtime.InteropServices;
using AmfConstants = Amf2_Mediainfo.Interop.Constants;

namespace Amf2_Mediainfo.Interop
{
    public class MediaInfoFetcher
    {
        #region dll imports
     
	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern IntPtr amf2_mediainfo_fetchMediaInfoForLogging([MarshalAs(UnmanagedType.LPWStr)]string sFileURI);
        #endregion

        /// <summary>
        /// Unlike MediaFile, this creates no wrapper object or handle; one native call produces the
        /// text.
        /// </summary>
        public static string FetchMediaInfoForLogging(Peru.Uri uri)
        {
            if (uri == null)
                return string.Empty;

            //call the native method
            IntPtr ptr = amf2_mediainfo_fetchMediaInfoForLogging(uri.ToString());
            
            //take a copy of the string
            if (ptr == IntPtr.Zero)
                return string.Empty;

            return Peru.String.getString(ptr);

        }
    }
}
