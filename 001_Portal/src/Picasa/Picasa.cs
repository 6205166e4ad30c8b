/*
 * Adds Picasa album and photo calls to the base portal. Each call passes the portal handle and
 * UTF-16 strings to portal.dll, then wraps the returned handle in a new managed object.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Picasa
{
    public class Picasa : Portal
    {
        [DllImport("portal.dll", EntryPoint = "PORTAL_Picasa_CreateAlbum", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Picasa_CreateAlbum(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string sTitle, [MarshalAs(UnmanagedType.LPWStr)] string sDescription);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Picasa_GetAlbumList", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Picasa_GetAlbumList(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_Picasa_UploadPhoto", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr PORTAL_Picasa_UploadPhoto(
            IntPtr instance,
            [MarshalAs(UnmanagedType.LPWStr)] string uri,
            [MarshalAs(UnmanagedType.LPWStr)] string title,
            [MarshalAs(UnmanagedType.LPWStr)] string description,
            [MarshalAs(UnmanagedType.LPWStr)] string albumId);

        public Picasa(IntPtr instance) : base(instance) { }

        /// <summary>
        /// Create a new album in Picasa.
        /// RequiresLogin
        /// </summary>
        public Album CreateAlbum(string title, string description)
        {
            // Inside this namespace Album means Portal.Picasa.Album, built here from the raw
            // handle with default ownership.
            return new Album(PORTAL_Picasa_CreateAlbum(Instance, title, description));
        }

        /// <summary>
        /// Get the album list of the connected account.
        /// RequiresLogin
        /// </summary>
        public AlbumList GetAlbumList()
        {
            // The list yields base Portal.Album objects. Wrap one with the
            // Picasa.Album(Portal.Album) constructor to get the Picasa type.
            return new AlbumList(PORTAL_Picasa_GetAlbumList(Instance));
        }

        /// <summary>
        /// Uploads a photo to picasa. Global login required. An album ID can be NULL.
        /// </summary>
        public Photo UploadPhoto(string uri, string title, string description, string albumId)
        {
            // A null albumId is marshalled as a null pointer, which the summary allows. The
            // returned handle becomes a Photo.
            return new Photo(PORTAL_Picasa_UploadPhoto(Instance, uri, title, description, albumId));
        }
    }
}
