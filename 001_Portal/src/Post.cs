/*
 * Base wrapper for a native post that reads its id, message, creation time and update time from
 * the native library on each property access; the Facebook post type extends it.
 */
using System;

using System.Runtime.InteropServices;
using Peru;

namespace Portal
{
    public class Post : Peru.BaseObject
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Post_GetId", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Post_GetId(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Post_GetMessage", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Post_GetMessage(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Post_GetCreationTime", ExactSpelling = true)]
        protected static extern long PORTAL_Post_GetCreationTime(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Post_GetUpdateTime", ExactSpelling = true)]
        protected static extern long PORTAL_Post_GetUpdateTime(IntPtr instance);

        public Post(IntPtr _Instance) : base(_Instance) { }

        public string Id
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Post_GetId(this.Instance)); }
        }

        public string Message
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Post_GetMessage(this.Instance)); }
        }

        public DateTime CreationTime
        {
            // The native time is a 64-bit value that goes through
            // Peru.Utils.getDateTimeFromPeruTime instead of being read as a DateTime directly.
            get { return Peru.Utils.getDateTimeFromPeruTime(PORTAL_Post_GetCreationTime(this.Instance)); }
        }

        public DateTime UpdateTime
        {
            get { return Peru.Utils.getDateTimeFromPeruTime(PORTAL_Post_GetUpdateTime(this.Instance)); }
        }
    }
}
