using System;
using System.Runtime.InteropServices;
using Peru;

namespace Portal.Discogs
{
	/// <summary>
	/// Discogs.
	/// </summary>
	public class Discogs : Portal
	{
        [DllImport(GlobalDefines.DllName, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Discogs_createSearch")]
        static extern IntPtr PORTAL_Discogs_createSearch(IntPtr instance);

        [DllImport(GlobalDefines.DllName, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Discogs_executeSearch")]
        static extern IntPtr PORTAL_Discogs_executeSearch(IntPtr instance, IntPtr search);

        /// <summary>
		/// Initializes a new instance of the <see cref="Discogs.Discogs"/> class.
		/// </summary>
		/// <param name="_Instance">Instance.</param>
		public Discogs(IntPtr _Instance) : base(_Instance) {}

      
        /// <summary>
        /// Creates a search.
        /// </summary>
		/// <returns>The search.</returns>
        public Search CreateSearch()
		{
            // A zero pointer yields null instead of an exception, so callers must check the
            // returned Search for null.
            IntPtr cs = PORTAL_Discogs_createSearch(instance);

            if (cs != IntPtr.Zero)
                return new Search(cs);
            else 
				return null;
		}

        
		/// <summary>
		/// Executes the search.
		/// </summary>
		/// <returns>The search.</returns>
		/// <param name="searchRequest">Search request.</param>
		public SearchResult ExecuteSearch(Search searchRequest)
		{
            // searchRequest is dereferenced directly, so passing null throws before the native
            // call.
            IntPtr es = PORTAL_Discogs_executeSearch(instance, searchRequest.Instance);

			// As with CreateSearch, a failed native search returns null rather than throwing.
			if (es != IntPtr.Zero)
				return new SearchResult(es);
			else 
				return null;
		}
    }
}
