/*
 * Wraps a native HTTP response handle and exposes its body as text and its status code, both read
 * from the native library on each call.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Classes
{
    public class HttpResponse : Peru.BaseObject
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_HttpResponse_getResponseAsString")]
        protected static extern IntPtr PORTAL_HttpResponse_getResponseAsString(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_HttpResponse_getHttpStatusCode")]
        protected static extern Int32 PORTAL_HttpResponse_getHttpStatusCode(IntPtr instance);

        public HttpResponse(IntPtr _instance) : base(_instance) { }

        public string GetResponseAsString()
        {
            IntPtr p = PORTAL_HttpResponse_getResponseAsString(this.Instance);
            // A zero pointer from the native side yields an empty string here, whereas getters
            // that pass the pointer straight to Utils return null in that case.
            if (p == IntPtr.Zero)
                return string.Empty;

            return Utils.getStringFromIntPtr(p);
        }

        public int GetStatusCode()
        {
            return PORTAL_HttpResponse_getHttpStatusCode(this.Instance);
        }
    }
}
