/*
 * Wraps a native photo handle in the same way as Album. Id and Name convert returned string
 * pointers through Utils.getStringFromIntPtr, and the two times arrive as Int64 values converted
 * by Peru.Utils.getDateTimeFromPeruTime.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{

    public class Photo : Peru.BaseObject
    {
        [DllImport("portal.dll", EntryPoint = "PORTAL_PhotoGetId", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_PhotoGetId(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_PhotoGetName", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_PhotoGetName(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_PhotoGetModifiedTime", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int64 PORTAL_PhotoGetModifiedTime(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_PhotoGetCreatedTime", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern Int64 PORTAL_PhotoGetCreatedTime(IntPtr instance);

        /// <summary>
        /// Unlike Album there is no ListItem constructor, so a Photo is built only from a raw
        /// handle, as Picasa.UploadPhoto does.
        /// </summary>
        public Photo(IntPtr _instance) : base(_instance) { }
        /// <summary>
        /// Each property read makes a fresh native call; nothing is cached.
        /// </summary>
        public string Id { get { return Utils.getStringFromIntPtr(PORTAL_PhotoGetId(Instance)); } }
        public string Name { get { return Utils.getStringFromIntPtr(PORTAL_PhotoGetName(Instance)); } }
        public DateTime ModifiedTime { get { return Peru.Utils.getDateTimeFromPeruTime(PORTAL_PhotoGetModifiedTime(Instance)); } }
        public DateTime CreatedTime { get { return Peru.Utils.getDateTimeFromPeruTime(PORTAL_PhotoGetCreatedTime(Instance)); } }
    }
}
