/*
 * Wraps the native details for one disc returned by FreeDB.Read: a track count, an artist and a
 * title per index, and a year as text. Every read calls into the native library, and the string
 * results are copied and released through Utils.getStringFromIntPtr, so nothing is cached between
 * reads.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.FreeDB
{
    public class ReadResponse : Peru.BaseObject
    {
        [DllImport("portal.dll", 
            CallingConvention = CallingConvention.StdCall, 
            EntryPoint = "PORTAL_FreeDB_ReadResponse_getTrackCount", 
            ExactSpelling = true)]
        private static extern Int32 PORTAL_FreeDB_ReadResponse_getTrackCount(IntPtr instance);

        public ReadResponse(IntPtr instance) : base(instance) { }

        public int TrackCount
        {
            get { return PORTAL_FreeDB_ReadResponse_getTrackCount(Instance); }
        }

        [DllImport("portal.dll", 
            CallingConvention = CallingConvention.StdCall, 
            EntryPoint = "PORTAL_FreeDB_ReadResponse_getArtist", 
            ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_ReadResponse_getArtist(IntPtr instance, Int32 index);

        public string getArtist(int index)
        {
            // Artist takes an index just as title does; the index is passed through without a
            // check against TrackCount.
            return Utils.getStringFromIntPtr(PORTAL_FreeDB_ReadResponse_getArtist(Instance, index));
        }

        
        [DllImport("portal.dll", 
            CallingConvention = CallingConvention.StdCall, 
            EntryPoint = "PORTAL_FreeDB_ReadResponse_getTitle", 
            ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_ReadResponse_getTitle(IntPtr instance, Int32 index);

        public string getTitle(int index)
        {
            return Utils.getStringFromIntPtr(PORTAL_FreeDB_ReadResponse_getTitle(Instance, index));
        }

        
        [DllImport("portal.dll", 
            CallingConvention = CallingConvention.StdCall, 
            EntryPoint = "PORTAL_FreeDB_ReadResponse_getYear", 
            ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_ReadResponse_getYear(IntPtr instance);

        public string Year
        {
            // Year takes no index, unlike artist and title, and is returned as text rather than a
            // number.
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_ReadResponse_getYear(Instance)); }
        }       
    }
}
