/*
 * Bare handle wrapper for a native video; adds no members.
 */
using System;

namespace Portal
{
	public class Video: Peru.BaseObject
	{
		public Video(IntPtr _instance) : base(_instance) {}
	}
}
