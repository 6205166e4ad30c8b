/*
 * Extends the base post wrapper with Facebook fields: picture, link and icon URIs, caption, name,
 * description and post type, each read as a native string and released on every property access. A
 * base Post can be turned into this type through the converting constructor, which reuses the same
 * native handle rather than creating a new one. IsFacebookPost asks the native library about a
 * handle and returns true only for PORTAL_TRUE.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal.Facebook
{
    public class Post : global::Portal.Post
    {
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_FacebookPost_IsFacebookPost", ExactSpelling = true)]
        protected static extern Int32 PORTAL_Facebook_FacebookPost_IsFacebookPost(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_FacebookPost_GetPictureURI", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetPictureURI(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_FacebookPost_GetLinkURI", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetLinkURI(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_FacebookPost_GetCaption", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetCaption(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_FacebookPost_GetName", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetName(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_FacebookPost_GetDescription", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetDescription(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_FacebookPost_GetIconURI", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetIconURI(IntPtr instance);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Facebook_FacebookPost_GetType", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_Facebook_FacebookPost_GetType(IntPtr instance);

        /// <summary>
        /// Both objects now refer to one native handle; the source has OwnsInstance cleared, so
        /// whatever ownership the handle has rests with this new wrapper and the new object should
        /// be the one kept.
        /// </summary>
        public Post(global::Portal.Post post) : base(post.Instance)
        {
            post.OwnsInstance = false;
        }

        public Post(IntPtr _Instance) : base(_Instance) { }

        public static bool IsFacebookPost(Post post)
        {
            // The parameter is this derived type, so a base Post must first go through the
            // converting constructor; any native result other than 1 gives false.
            return (PORTAL_Facebook_FacebookPost_IsFacebookPost(post.Instance) == Types.PORTAL_TRUE);
        }

        public string Name
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetName(this.Instance)); }
        }

        public string PictureURI
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetPictureURI(this.Instance)); }
        }

        public string LinkURI
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetLinkURI(this.Instance)); }
        }

        public string Caption
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetCaption(this.Instance)); }
        }

        public string Description
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetDescription(this.Instance)); }
        }

        public string IconURI
        {
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetIconURI(this.Instance)); }
        }

        public string TypePost
        {
            // Maps to the native GetType entry point, not to object.GetType, and returns the type
            // as text.
            get { return Utils.getStringFromIntPtr(PORTAL_Facebook_FacebookPost_GetType(this.Instance)); }
        }
    }
}
