// Stand-in for the maker's video engine (not available here): the items that encoder and previews take.
using System;

namespace MovieStudio.Interop.ItemData
{
    public class ItemData : Peru.BaseObject
    {
        public ItemData() : base(IntPtr.Zero) { }
    }

    public class VideoItemData : ItemData
    {
        public void Init(Peru.Uri source, double duration)
        {
            Source = source;
            Duration = duration;
        }

        internal Peru.Uri Source { get; private set; }

        internal double Duration { get; private set; }
    }

    /// One menu page of a theme; it keeps the movie of each video item it is given.
    public class MenuLayerThemeItemData : ItemData
    {
        internal const int MaxVideoItems = 3;

        private readonly Peru.Uri[] m_VideoURIs = new Peru.Uri[MaxVideoItems];

        public string PageTitle { set; internal get; }

        public Peru.Uri ThemeURI { set; internal get; }

        public string PrevButtonText { set; internal get; }

        public string NextButtonText { set; internal get; }

        public void SetVideoItemForIndex(int index, MenuLayerThemeItemDataVideoItem item)
        {
            m_VideoURIs[index] = item.VideoURI;
        }

        internal bool HasVideoItem(int index) { return m_VideoURIs[index] != null; }
    }

    public class MenuLayerThemeItemDataVideoItem : Peru.BaseObject
    {
        public MenuLayerThemeItemDataVideoItem() : base(IntPtr.Zero) { }

        public string Title { set; internal get; }

        public Peru.Uri VideoURI { set; internal get; }
    }
}
