// Stand-in for the maker's Peru base library (not available here): time, debug output and the log manager handle.
namespace Peru
{
    public static class TimeManager
    {
        /// Now, in Peru time: milliseconds since 1970-01-01 UTC.
        public static long TimeMillis
        {
            get { return (global::System.DateTime.UtcNow - Utils.Epoch).Ticks / global::System.TimeSpan.TicksPerMillisecond; }
        }
    }

    public static class Debug
    {
        public static void WriteLine(string text)
        {
            global::System.Diagnostics.Debug.WriteLine(text);
        }
    }

    public static class LogManager
    {
        private static global::System.Runtime.InteropServices.GCHandle s_Handle;

        /// An opaque handle of the process-wide log manager that native libraries are given.
        public static global::System.IntPtr GetGlobalLogmanagerInstancePtr()
        {
            lock (typeof(LogManager))
            {
                if (!s_Handle.IsAllocated)
                    s_Handle = global::System.Runtime.InteropServices.GCHandle.Alloc(new object());
                return global::System.Runtime.InteropServices.GCHandle.ToIntPtr(s_Handle);
            }
        }
    }
}
