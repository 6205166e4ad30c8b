/*
 * Wraps a native thumbnail and exposes its URI, width, height and MIME type through getter
 * methods, each of which makes a fresh native call.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{
    public class Thumbnail : Peru.BaseObject
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_ThumbnailGetURI", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_ThumbnailGetURI(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_ThumbnailGetWidth", ExactSpelling = true)]
        protected static extern Int32 PORTAL_ThumbnailGetWidth(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_ThumbnailGetHeight", ExactSpelling = true)]
        protected static extern Int32 PORTAL_ThumbnailGetHeight(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_ThumbnailGetMimeType", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_ThumbnailGetMimeType(IntPtr instance);

        public Thumbnail(IntPtr _Instance) : base(_Instance) { }

        public string GetURI()
        {            
            // The URI comes back as a native string that is copied and released, so a zero pointer
            // yields null rather than an empty string.
            return Utils.getStringFromIntPtr(PORTAL_ThumbnailGetURI(this.Instance));
        }

        public Int32 GetWidth()
        {
            // Width and height come from separate native calls and are returned as raw 32-bit
            // values without any checks.
            return PORTAL_ThumbnailGetWidth(this.Instance);
        }

        public Int32 GetHeight()
        {
            return PORTAL_ThumbnailGetHeight(this.Instance);
        }

        public string GetMimeType()
        {
            return Utils.getStringFromIntPtr(PORTAL_ThumbnailGetMimeType(this.Instance));
        }
    }
}
