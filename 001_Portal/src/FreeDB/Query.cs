/*
 * Wraps a native disc query; AddTrack passes one track's start block, length in blocks and pregap
 * to it as 64-bit values and discards the native result.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.FreeDB
{
    public class Query : Peru.BaseObject
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_FreeDB_Query_addTrack", ExactSpelling = true)]
    	protected static extern int PORTAL_FreeDB_Query_AddTrack(IntPtr instance, Int64 StartBlock, Int64 LengthBlocks, Int64 Pregap);


        public Query(IntPtr instance) : base(instance) { }

        public void AddTrack(long StartBlock, long LengthBlocks, long Pregap)
        {
            PORTAL_FreeDB_Query_AddTrack(this.instance, StartBlock, LengthBlocks, Pregap);
        }
    }
}
