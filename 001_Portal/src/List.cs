/*
 * Base wrapper for a native list. Count and GetItemAt call portal.dll on every use, and derived
 * lists such as AlbumList turn the items into typed objects.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{

    public class List : Peru.BaseObject
    {
        [DllImport("portal.dll", EntryPoint = "PORTAL_ListGetCount", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int PORTAL_ListGetCount(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_ListGetAt", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_ListGetAt(IntPtr instance, int index);

        public List(IntPtr _instance) : base(_instance) { }
        public int Count { get { return PORTAL_ListGetCount(Instance); } }
        /// <summary>
        /// The index is passed on unchecked, and the result is always a new ListItem, never null.
        /// </summary>
        public ListItem GetItemAt(int i) { return new ListItem(PORTAL_ListGetAt(Instance, i)); }
    }
}
