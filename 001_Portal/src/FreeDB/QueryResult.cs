/*
 * Read-only view of one FreeDB query result held by portal.dll. Every property calls its native
 * getter on each access and converts the returned pointer with Utils.getStringFromIntPtr. Nothing
 * is cached, and each read allocates a new string.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.FreeDB
{
    public class QueryResult: Peru.BaseObject
    {
        /// <summary>
        /// These imports carry no access modifier, so they are private to this class, unlike the
        /// protected imports in Album and Photo.
        /// </summary>
        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_QueryResult_getGenre", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr PORTAL_FreeDB_QueryResult_getGenre(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_QueryResult_getID", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr PORTAL_FreeDB_QueryResult_getID(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_QueryResult_getArtist", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr PORTAL_FreeDB_QueryResult_getArtist(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_QueryResult_getAlbumName", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr PORTAL_FreeDB_QueryResult_getAlbumName(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_FreeDB_QueryResult_getYear", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr PORTAL_FreeDB_QueryResult_getYear(IntPtr instance);

        /// <summary>
        /// Wraps a handle supplied by the caller; this class never creates one.
        /// </summary>
        public QueryResult(IntPtr instance) : base(instance) { }

        public string Genre
        {
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getGenre(Instance)); }
        }

        public string ID
        {
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getID(Instance)); }
        }

        public string Artist
        {
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getArtist(Instance)); }
        }

        public string AlbumName
        {
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getAlbumName(Instance)); }
        }

        /// <summary>
        /// The year comes back as text and is not parsed, so callers needing a number must convert
        /// it themselves.
        /// </summary>
        public string Year
        {
            get { return Utils.getStringFromIntPtr(PORTAL_FreeDB_QueryResult_getYear(Instance)); }
        }
    }
}
