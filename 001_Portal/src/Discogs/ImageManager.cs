/*
 * Creates a native image cache bound to a temporary subfolder name, then resolves the folder and
 * individual image locations either as strings or as Peru.Uri objects. Each Uri method calls its
 * string counterpart and wraps only a non-null result, so a zero native pointer surfaces as null
 * at both levels. Image lookups take a release id and an index, and ClearCache forwards to the
 * native clear call and discards its result.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Discogs
{
    public class ImageManager : Peru.BaseObject
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Discogs_ImageManager_create", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_ImageManager_create([MarshalAs(UnmanagedType.LPWStr)] string sTempSubFolderName);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Discogs_ImageManager_getLocalTempFolderUri", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_ImageManager_getLocalTempFolderUri(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Discogs_ImageManager_getImage", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Discogs_ImageManager_getImage(IntPtr instance, int nReleaseId, int nIndex);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Discogs_ImageManager_clearCache", ExactSpelling = true)]
        protected static extern Int32 PORTAL_Discogs_ImageManager_clearCache(IntPtr instance);

        /// <summary>
        /// The base is given a zero handle and the instance field is set afterwards from the native
        /// create call, so the handle exists only once this constructor body has run.
        /// </summary>
        public ImageManager(string tempSubFolderName) : base(IntPtr.Zero)
        {
            instance = PORTAL_Discogs_ImageManager_create(tempSubFolderName);
        }

        public string GetLocalTempFolderUriString()
        {
            IntPtr p = PORTAL_Discogs_ImageManager_getLocalTempFolderUri(instance);
            if (p != IntPtr.Zero)
                return Utils.getStringFromIntPtr(p);

            return null;
        }

        public Peru.Uri GetLocalTempFolderUri()
        {
            string str = GetLocalTempFolderUriString();
            if (str != null)
                return new Peru.Uri(str);

            return null;
        }

        public string GetImageUriString(int releaseId, int index)
        {
            // releaseId and index are passed through unchanged; a zero pointer back becomes null
            // rather than an empty string, and a non-zero one is copied and released.
            IntPtr p = PORTAL_Discogs_ImageManager_getImage(instance, releaseId, index);
            if (p != IntPtr.Zero)
                return Utils.getStringFromIntPtr(p);

            return null;
        }

        public Peru.Uri GetImageUri(int releaseId, int index)
        {
            string str = GetImageUriString(releaseId, index);
            if (str != null)
                return new Peru.Uri(str);

            return null;
        }

        public void ClearCache()
        {
            PORTAL_Discogs_ImageManager_clearCache(instance);
        }
    }
}
