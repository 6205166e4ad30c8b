/*
 * Wraps a native album handle and reads its fields on demand. Each property access calls into
 * portal.dll and converts the result: string pointers go through Utils.getStringFromIntPtr, and
 * Int64 times go through Peru.Utils.getDateTimeFromPeruTime. Nothing is cached.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{

    public class Album : Peru.BaseObject
    {
        [DllImport("portal.dll", EntryPoint = "PORTAL_AlbumGetId", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_AlbumGetId(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_AlbumGetName", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_AlbumGetName(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_AlbumGetModifiedTime", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int64 PORTAL_AlbumGetModifiedTime(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_AlbumGetCreatedTime", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int64 PORTAL_AlbumGetCreatedTime(IntPtr instance);

        /// <summary>
        /// Shares the list item's handle and clears OwnsInstance on this wrapper.
        /// AlbumList.GetAlbum takes the reverse route and clears the flag on the item instead.
        /// </summary>
        public Album(ListItem item) : base(item.Instance) { OwnsInstance = false; }
        public Album(IntPtr _instance) : base(_instance) { }
        /// <summary>
        /// Every read makes a fresh native call and builds a new string.
        /// </summary>
        public string Id { get { return Utils.getStringFromIntPtr(PORTAL_AlbumGetId(Instance)); } }
        public string Name { get { return Utils.getStringFromIntPtr(PORTAL_AlbumGetName(Instance)); } }
        public DateTime ModifiedTime { get { return Peru.Utils.getDateTimeFromPeruTime(PORTAL_AlbumGetModifiedTime(Instance)); } }
        public DateTime CreatedTime { get { return Peru.Utils.getDateTimeFromPeruTime(PORTAL_AlbumGetCreatedTime(Instance)); } }
    }
}
