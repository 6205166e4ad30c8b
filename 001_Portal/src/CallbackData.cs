/*
 * Wraps a native callback payload handle and reads each field from the native library on every
 * property access, so each value reflects the payload at the moment it is read rather than a
 * stored copy. Type reports which kind of event the payload describes, Message holds text, and the
 * byte counters and speed are plain 64-bit values. The wrapper is built around a pointer it is
 * handed and sets OwnsInstance to false in its constructor.
 */
using System;

using System.Runtime.InteropServices;

namespace Portal
{
    public class CallbackData : Peru.BaseObject
    {
        /// <summary>
        /// The native side returns these as plain integers, so the numbers must keep matching its
        /// numbering. An unknown number casts to an unnamed enum value without any error.
        /// </summary>
        public enum CallbackType : int
        {
            StatusText = 0,
            ProgressDownload = 1,
            ProgressUpload = 2,
        }

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="PORTAL_CallbackDataGetType", ExactSpelling=true)]
        protected static extern int PORTAL_CallbackDataGetType(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="PORTAL_CallbackDataGetMessage", ExactSpelling=true)]
        protected static extern IntPtr PORTAL_CallbackDataGetMessage(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="PORTAL_CallbackDataGetTotalBytes", ExactSpelling=true)]
        protected static extern long PORTAL_CallbackDataGetTotalBytes(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="PORTAL_CallbackDataGetCurrentBytes", ExactSpelling=true)]
        protected static extern long PORTAL_CallbackDataGetCurrentBytes(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_CallbackDataGetCurrentSpeed", ExactSpelling = true)]
        protected static extern long PORTAL_CallbackDataGetCurrentSpeed(IntPtr instance);

        public CallbackData(IntPtr _instance) : base(_instance) { OwnsInstance = false; }

        public CallbackType Type
        {
            get { return (CallbackType) PORTAL_CallbackDataGetType(this.Instance); }
        }

        public string Message
        {
            // The returned native string is copied and then released by Utils.getStringFromIntPtr,
            // so each read makes one native call and one release.
            get { return Utils.getStringFromIntPtr(PORTAL_CallbackDataGetMessage(this.Instance)); }
        }

        public long TotalBytes
        {
            get { return PORTAL_CallbackDataGetTotalBytes(this.Instance); }
        }

        public long CurrentBytes
        {
            get { return PORTAL_CallbackDataGetCurrentBytes(this.Instance); }
        }

        public long CurrentSpeed
        {
            get { return PORTAL_CallbackDataGetCurrentSpeed(this.Instance); }
        }
    }
}
