/*
 * Wraps a native handle; its one method returns fixed text without calling the native library.
 */
using System;

using Peru;

namespace Portal.Classes
{
    public class CallbackRequest : Peru.BaseObject
    {
        public CallbackRequest(IntPtr instance) : base(instance) { }

        public string GetWaitForMessage()
        {
            return "Unknown";
        }
    }
}
