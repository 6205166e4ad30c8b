using System;

namespace Portal
{
	/// <summary>
	/// base class for a single item returned from lists
	/// </summary>
	public class ListItem: Peru.BaseObject
	{
        /// <summary>
        /// Owns its handle unless OwnsInstance is cleared.
        /// </summary>
        public ListItem(IntPtr _instance) : base(_instance) { }
    }
}
