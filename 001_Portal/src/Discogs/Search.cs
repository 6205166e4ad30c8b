/*
 * Collects Discogs search criteria on a native search object. Each setter forwards one UTF-16
 * string to its matching portal.dll function, and the setters need no particular order.
 * NormalizeSearchText is a static helper that needs no search object at all.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Discogs
{
    public class Search: Peru.BaseObject
    {
        /// <summary>
        /// All strings below are marshalled as LPWStr, so a null argument reaches the native side
        /// as a null pointer.
        /// </summary>
        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_Search_setType", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int PORTAL_Discogs_Search_setType(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sType);

        /// <summary>
        /// The query is passed on as given; NormalizeSearchText is not applied here.
        /// </summary>
        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_Search_setQuery", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int PORTAL_Discogs_Search_setQuery(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sQuery);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_Search_setTitle", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int PORTAL_Discogs_Search_setTitle(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sTitle);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_Search_setReleaseTitle", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int PORTAL_Discogs_Search_setReleaseTitle(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sReleaseTitle);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_Search_setArtist", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int PORTAL_Discogs_Search_setArtist(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sArtist);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_Search_setFormat", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int PORTAL_Discogs_Search_setFormat(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sFormat);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_Search_setTrack", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int PORTAL_Discogs_Search_setTrack(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sTrackName);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Discogs_Search_normalize", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Discogs_Search_normalize([MarshalAs(UnmanagedType.LPWStr)] string sText);

        /// <summary>
        /// Wraps an existing native search handle; nothing in this class creates one.
        /// </summary>
        public Search(IntPtr instance) : base(instance) { }

        /// <summary>
        /// The int status returned by the native setter is discarded, here and in every setter
        /// below, so callers get no success signal.
        /// </summary>
        public void SetType(string type)
        {
            PORTAL_Discogs_Search_setType(instance, type);
        }

        public void SetQuery(string query)
        {
            PORTAL_Discogs_Search_setQuery(instance, query);
        }

        public void SetTitle(string title)
        {
            PORTAL_Discogs_Search_setTitle(instance, title);
        }

        /// <summary>
        /// This sets a native field separate from SetTitle, through its own entry point.
        /// </summary>
        public void SetReleaseTitle(string releaseTitle)
        {
            PORTAL_Discogs_Search_setReleaseTitle(instance, releaseTitle);
        }

        public void SetArtist(string artist)
        {
            PORTAL_Discogs_Search_setArtist(instance, artist);
        }

        public void SetFormat(string format)
        {
            PORTAL_Discogs_Search_setFormat(instance, format);
        }

        public void SetTrack(string trackName)
        {
            PORTAL_Discogs_Search_setTrack(instance, trackName);
        }

        /// <summary>
        /// Works without a Search instance. The text goes straight to portal.dll, and the returned
        /// pointer is turned into a string by Utils.getStringFromIntPtr.
        /// </summary>
        public static string NormalizeSearchText(string sText)
        {
            return Utils.getStringFromIntPtr(PORTAL_Discogs_Search_normalize(sText));
        }

    }
}
