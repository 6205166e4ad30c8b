/*
 * Exposes a native album list as albums, either by index through GetAlbum or by foreach through a
 * private enumerator that walks positions 0 to Count minus one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Portal
{
	/// <summary>
	/// Container for albums.
	/// </summary>
	public class AlbumList: List
	{
		public AlbumList(IntPtr _instance) : base(_instance) {}
		public IEnumerator GetEnumerator()
		{
			return new AlbumEnumerator (this);
		}

		public Album GetAlbum(int i)
		{
            var item = GetItemAt(i);
            if (item == null) return null;
			var album = new Album(item.Instance);
            // Clearing the item's flag leaves the shared handle with the new Album.
            item.OwnsInstance = false;
            return album;
		}

		private class AlbumEnumerator : IEnumerator<Album>
		{
			private int position = -1;
			private AlbumList list;
			
			public AlbumEnumerator(AlbumList list)
			{
				this.list = list;
			}

			public Album Current
			{
				get
				{
					return list.GetAlbum(position);
				}
			}

			public void Dispose()
			{
			}

			/// <summary>
			/// Starting from -1, the first call moves to 0. With Count 2 the calls return true,
			/// true, then false, and Count is re-read from the native side each time.
			/// </summary>
			public bool MoveNext()
			{
				position++;
				return (position < list.Count);
			}

            public void Reset()
			{
				position = -1;
			}

			object IEnumerator.Current
			{
				get
				{
					return list.GetAlbum(position);
				}
			}
		}

	}
}
