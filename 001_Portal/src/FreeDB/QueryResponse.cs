/*
 * Wraps the native list of matches returned by FreeDB.Query; Count and getResult read from the
 * native side on each call.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.FreeDB
{
    public class QueryResponse : Peru.BaseObject
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_FreeDB_QueryResponse_getResultCount", ExactSpelling = true)]
        private static extern int PORTAL_FreeDB_QueryResponse_getResultCount(IntPtr instance);


        


        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_FreeDB_QueryResponse_getResult", ExactSpelling = true)]
        private static extern IntPtr PORTAL_FreeDB_QueryResponse_getResult(IntPtr instance, int index);




        
        public QueryResponse(IntPtr instance) : base(instance) { }

        public int Count
        {
            get { return PORTAL_FreeDB_QueryResponse_getResultCount(this.Instance); }
        }

        public QueryResult getResult(int index)
        {
            // Each call builds a new QueryResult around the pointer returned for index, without
            // checking index against Count or the pointer against zero.
            return new QueryResult(PORTAL_FreeDB_QueryResponse_getResult(this.Instance, index));
        }
    }
}
