using System;
using System.Runtime.InteropServices;
using Peru;

namespace Portal.Discogs
{
	/// <summary>
	/// Wraps a native search result handle and exposes its items by index.
	/// </summary>
	public class SearchResult : BaseObject
	{
        [DllImport(GlobalDefines.DllName, ExactSpelling=true, CallingConvention=CallingConvention.StdCall, EntryPoint="PORTAL_Discogs_SearchResult_getItemCount")]
        protected static extern int PORTAL_Discogs_SearchResult_getItemCount(IntPtr instance);

        [DllImport(GlobalDefines.DllName, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Discogs_SearchResult_getItemAt")]
        protected static extern IntPtr PORTAL_Discogs_SearchResult_getItemAt(IntPtr instance, Int32 nIndex);
		
        public SearchResult(IntPtr instance) : base(instance) {}

		
        /// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>The count.</value>
        public Int32 Count
		{
			get
			{
                // Each read calls into the native library; cache the value when looping rather
                // than reading Count on every iteration.
                return PORTAL_Discogs_SearchResult_getItemCount(instance);
			}
		}

        
        /// <summary>
		/// Gets the <see cref="Portal.Discogs.SearchResult"/> with the specified i.
		/// </summary>
		/// <param name="i">The index.</param>
        public SearchResultItem this[Int32 i]
		{
            // The indexer forwards to GetResult, so an item missing at that index gives null, not
            // an IndexOutOfRangeException.
            get { return GetResult(i); }
        }

        
		/// <summary>
		/// Gets the result.
		/// </summary>
		/// <returns>The result.</returns>
		/// <param name="nIndex">N index.</param>
        public SearchResultItem GetResult(Int32 nIndex)
		{
            // The index is passed unchecked; range handling is left to the native side, and a zero
            // pointer is mapped to null.
            IntPtr pResult = PORTAL_Discogs_SearchResult_getItemAt(instance, nIndex);
			
			if (pResult != IntPtr.Zero)
                return new SearchResultItem(pResult);
			else
				return null;
		}
    }
}
