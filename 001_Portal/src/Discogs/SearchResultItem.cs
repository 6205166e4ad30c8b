/*
 * Wraps one native search result handle and reads its title, year, first genre, first style and
 * numeric id from the native library on every property access. The text properties go through
 * Utils.getStringFromIntPtr, which copies and releases each returned string, so repeated reads
 * each make a fresh native call. Year comes back as text, not a number, so callers must parse it
 * themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Discogs
{
    public class SearchResultItem : Peru.BaseObject
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Discogs_SearchResultItem_getTitle", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_SearchResultItem_getTitle(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Discogs_SearchResultItem_getYear", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_SearchResultItem_getYear(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Discogs_SearchResultItem_getFirstGenre", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_SearchResultItem_getFirstGenre(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Discogs_SearchResultItem_getFirstStyle", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_SearchResultItem_getFirstStyle(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="PORTAL_Discogs_SearchResultItem_getId", ExactSpelling=true)]
        protected static extern Int32 PORTAL_Discogs_SearchResultItem_getId(IntPtr instance);

        


        public SearchResultItem(IntPtr instance) : base(instance) { }

        public string Title
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Discogs_SearchResultItem_getTitle(this.instance)); }
        }

        public string Year
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Discogs_SearchResultItem_getYear(this.instance)); }
        }

        public string Genre
        {
            // Only the first genre is exposed; the native call returns a single string, not a
            // list.
            get { return Utils.getStringFromIntPtr(PORTAL_Discogs_SearchResultItem_getFirstGenre(this.instance)); }
        }

        public string Style
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Discogs_SearchResultItem_getFirstStyle(this.instance)); }
        }

        public int Id
        {
            // Id is the one value returned directly as a 32-bit integer, so no native string is
            // copied or released here.
            get { return PORTAL_Discogs_SearchResultItem_getId(this.instance); }
        }
    }
}
