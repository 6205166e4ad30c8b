/*
 * Wraps the Facebook functions of the native portal library. Each public method passes the handle
 * from Instance, plus any string arguments, to a native entry point and wraps the returned pointer
 * in a managed result object. Album creation, album listing and photo upload throw PortalException
 * when the native call returns a zero pointer. GetPosts wraps whatever pointer comes back. The
 * overloads without a profile id pass "me".
 */
using System;
using System.Runtime.InteropServices;
using Portal.Classes;

namespace Portal.Facebook
{
    /// <summary>
    /// The Facebook Portal class
    /// </summary>
    public class Facebook : Portal
    {
        [DllImport(GlobalDefines.DllName, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_getPosts")]
        protected static extern IntPtr PORTAL_Facebook_getPosts(IntPtr instance);

        /// <summary>
        /// The string arguments are marshalled as null-terminated UTF-16 (LPWStr) strings, so the
        /// native side receives wide-character text for the message and the profile id.
        /// </summary>
        [DllImport(GlobalDefines.DllName, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_CreateAlbum")]
        protected static extern IntPtr PORTAL_Facebook_CreateAlbum(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string message, [MarshalAs(UnmanagedType.LPWStr)] string profileId);

        [DllImport(GlobalDefines.DllName, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_GetAlbumList")]
        protected static extern IntPtr PORTAL_Facebook_GetAlbumList(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string profileId);

        [DllImport(GlobalDefines.DllName, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_UploadPhoto")]
        protected static extern IntPtr PORTAL_Facebook_UploadPhoto(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string uri, [MarshalAs(UnmanagedType.LPWStr)] string message, [MarshalAs(UnmanagedType.LPWStr)] string albumId);

        /// <summary>
        /// Initializes a new instance of the <see cref="Portal.Facebook.Facebook"/> class.
        /// </summary>
        /// <param name="instance">Instance.</param>
        public Facebook(IntPtr instance) : base(instance) { }

        /// <summary>
        /// Request GetPosts will fetch the Timeline Updates in the authenticated users page.
        /// </summary>
        /// <returns>The posts.</returns>
        public GetPostsResult GetPosts()
        {
            // Unlike the album and photo calls, this one makes no zero check, so a failed native
            // call still produces a GetPostsResult around a zero handle.
            return new GetPostsResult(PORTAL_Facebook_getPosts(Instance));
        }

        public Album CreateAlbum(string message)
        {
            // Passes the literal profile id "me" to the two-argument overload; GetAlbumList does
            // the same.
            return CreateAlbum(message, "me");
        }

        public Album CreateAlbum(string message, string profileId)
        {
            var albumResult = PORTAL_Facebook_CreateAlbum(Instance, message, profileId);

            // A zero pointer from the native call is raised as PortalException rather than
            // returned as null, as CreateAlbum, GetAlbumList and UploadPhoto all do.
            if (albumResult == IntPtr.Zero)
                throw new PortalException("could not create album");

            return new Album(albumResult);
        }

        public AlbumList GetAlbumList()
        {
            return GetAlbumList("me");
        }
    
        public AlbumList GetAlbumList(string profileId) 
        {
            var albumListResult = PORTAL_Facebook_GetAlbumList(Instance, profileId);

            if (albumListResult == IntPtr.Zero)
                throw new PortalException("could not fetch album list");

            return new AlbumList(albumListResult);
        }

        public Photo UploadPhoto(string uri, string message, string albumId)
        {
            // uri, message and albumId reach the native call unchanged; nothing checks these
            // arguments on the managed side.
            var photoResult = PORTAL_Facebook_UploadPhoto(Instance, uri, message, albumId);

            if (photoResult == IntPtr.Zero)
                throw new PortalException("could not upload photo");

            return new Photo(photoResult);
        }
    }
}
