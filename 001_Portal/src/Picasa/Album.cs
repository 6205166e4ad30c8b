/*
 * Picasa album type; a base Album passed in lends its handle, with OwnsInstance cleared here.
 */
using System;

namespace Portal.Picasa
{
    public class Album : global::Portal.Album
    {
        public Album(global::Portal.Album album) : base(album.Instance) {
            OwnsInstance = false;
        }
        public Album(IntPtr _instance) : base(_instance) { }
    }
}
