/*
 * Looks up disc data in three steps: CreateQuery makes a native query object for the caller to
 * fill with tracks, Query sends it and returns the matches as a QueryResponse, and Read fetches
 * details for one match as a ReadResponse. Read takes either a QueryResult, using its ID and
 * Genre, or those two strings directly, and both forms reach the same native call.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Portal.FreeDB
{
    public class FreeDB : Portal
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="PORTAL_FreeDB_createQuery", ExactSpelling=true)]
        private static extern IntPtr PORTAL_FreeDB_CreateQuery(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="PORTAL_FreeDB_query", ExactSpelling=true)]
        private static extern IntPtr PORTAL_FreeDB_query(IntPtr instance, IntPtr query);

        [DllImport("portal.dll", 
            CallingConvention = CallingConvention.StdCall, 
            EntryPoint="PORTAL_FreeDB_read", 
            ExactSpelling=true)]
        private static extern IntPtr PORTAL_FreeDB_read(IntPtr instance, 
            [MarshalAs(UnmanagedType.LPWStr)] string sID,
            [MarshalAs(UnmanagedType.LPWStr)] string sGenre);

        public FreeDB(IntPtr _Instance) : base(_Instance) { }

        public Query CreateQuery()
        {
            return new Query(PORTAL_FreeDB_CreateQuery(instance));
        }

        public QueryResponse Query(Query query)
        {
            return new QueryResponse(PORTAL_FreeDB_query(this.Instance, query.Instance));
        }

        public ReadResponse Read(QueryResult result)
        {
            // Forwards result.ID and result.Genre; a null result throws before any native call.
            return Read(result.ID, result.Genre);
        }

        public ReadResponse Read(string ID, string Genre)
        {
            return new ReadResponse(PORTAL_FreeDB_read(this.Instance, ID, Genre));
        }      
    }
}
