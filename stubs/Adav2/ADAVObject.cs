// Stand-in for the maker's disc-burning engine (not available here): the base of its wrapped objects.
using System;

namespace Adav2.Interop
{
    public class ADAVObject : Peru.BaseObject
    {
        public ADAVObject(IntPtr instance) : base(instance)
        {
        }
    }
}
