/*
 * Facebook album type; when built from a base Album it shares that handle with OwnsInstance
 * cleared.
 */
using System;

namespace Portal.Facebook
{
    public class Album: global::Portal.Album
    {
        public Album(global::Portal.Album album) : base(album.Instance) {
            OwnsInstance = false;
        }
        public Album(IntPtr _instance) : base(_instance) { }
    }
}
