/*
 * Adds a photo upload to a portal instance through the native AshFormPost entry point and returns
 * the server reply as an HttpResponse.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Ellavo
{
    public class Ellavo : Portal
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_AshFormPost_uploadItem")]
        protected static extern IntPtr PORTAL_AshFormPost_uploadItem(IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string uri);

        public Ellavo(IntPtr instance) : base(instance) { }

        public Classes.HttpResponse UploadPhoto(string uri)
        {
            IntPtr ptr = PORTAL_AshFormPost_uploadItem(this.Instance, uri);
            // A zero pointer means the native upload produced no response, and that is raised as a
            // PortalException instead of returning null.
            if (ptr == IntPtr.Zero)
                throw new Classes.PortalException("could not upload photo");

            return new Classes.HttpResponse(ptr);
        }
    }
}
