/*
 * Wraps a native paged list of posts: GetPostCount and GetPost read the posts the handle currently
 * holds, and FetchNextPage asks the native side for the next page. The native result code of
 * FetchNextPage is not passed back to the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Facebook
{
    public class GetPostsResult : Peru.BaseObject
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_GetPostsResult_fetchNextPage", ExactSpelling = true)]
        protected static extern Int32 PORTAL_Facebook_GetPostsResult_fetchNextPage(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_GetPostsResult_getPostCount", ExactSpelling = true)]
        protected static extern Int32 PORTAL_Facebook_GetPostsResult_getPostCount(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_GetPostsResult_getPost", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_GetPostsResult_getPost(IntPtr instance, Int32 index);

        public GetPostsResult(IntPtr _Instance) : base(_Instance) { }

        public void FetchNextPage()
        {
            PORTAL_Facebook_GetPostsResult_fetchNextPage(this.Instance);
        }

        public int GetPostCount()
        {
            return PORTAL_Facebook_GetPostsResult_getPostCount(this.Instance);
        }

        public Post GetPost(int index)
        {
            // Each call builds a new Post wrapper around whatever pointer comes back, with no
            // check of the pointer against zero or of index against GetPostCount.
            return new Post(PORTAL_Facebook_GetPostsResult_getPost(this.Instance, index));            
        }
    }
}
