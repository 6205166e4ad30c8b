// Stand-in for the maker's video engine (not available here): still pictures of menu pages and the movie preview window.
using System;
using System.Runtime.InteropServices;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.Video;

namespace MovieStudio.Interop.StillPreview
{
    public static class StillPreview
    {
        /// A menu page in its theme's background colour with a slot for each movie on it; other
        /// items give a black picture. Nothing moves, so the time does not matter.
        public static VideoPicture CreatePicture(global::MovieStudio.Interop.ItemData.ItemData[] items, double time, double width, double height)
        {
            VideoPicture picture = new VideoPicture((int)width, (int)height, VideoPicture.Black);
            foreach (global::MovieStudio.Interop.ItemData.ItemData item in items)
            {
                MenuLayerThemeItemData page = item as MenuLayerThemeItemData;
                if (page == null || page.ThemeURI == null)
                    continue;
                using (global::MovieStudio.Interop.ThemeXml.ThemeXml theme = global::MovieStudio.Interop.ThemeXml.ThemeXml.Load(page.ThemeURI))
                {
                    picture.FillRectangle(0, 0, (int)width, (int)height, theme.BackgroundColor);
                    // Three 16:9 slots side by side, a quarter of the width each.
                    int slotWidth = (int)(width / 4);
                    for (int index = 0; index < MenuLayerThemeItemData.MaxVideoItems; index++)
                    {
                        if (page.HasVideoItem(index))
                            picture.FillRectangle((int)(width / 16 + index * width * 5 / 16), (int)(height * 2 / 5), slotWidth, slotWidth * 9 / 16, theme.SlotColor);
                    }
                }
            }
            return picture;
        }
    }
}

namespace MovieStudio.Interop.VideoPreview
{
    /// A plain child window of the parent on Windows; elsewhere there is no window. It shows no picture.
    public class VideoPreview : Peru.BaseObject
    {
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr window);

        public VideoPreview(IntPtr parentHwnd, Peru.Uri skinPath, Peru.Uri effectPath) : base(IntPtr.Zero)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                instance = CreateWindowEx(0, "STATIC", string.Empty, WS_CHILD | WS_VISIBLE, 0, 0, 1, 1, parentHwnd, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        public IntPtr NativeHandle { get { return Instance; } }

        /// Flags of the player controls to show; the stand-in has none.
        public void SetControlsVisible(int flags) { }

        /// Opens the movie to show; false when it cannot be opened.
        public bool Open(Peru.Uri movie)
        {
            try
            {
                using (VideoSource source = new VideoSource(movie, true))
                    return source.IsOpened;
            }
            catch (FileCouldNotBeOpenedException)
            {
                return false;
            }
        }

        public override void Dispose()
        {
            if (Instance != IntPtr.Zero)
                DestroyWindow(Instance);
            base.Dispose();
        }
    }
}

namespace MovieStudio.Interop.MovieGoodies
{
    /// Keeps the namespace that 003 imports; nothing is used from it.
    internal static class Namespace { }
}
