using System.Windows;
using MovieShrinkBurn.Classes;

namespace MovieShrinkBurn.Controls.Dialog.PopupWindow
{
    /// <summary>
    /// Plays one movie in the engine's preview player, hosted by VideoPreviewHwndHost; the
    /// player's own controls start, pause and seek. Closing the window destroys the host and with
    /// it the player.
    /// </summary>
    public class MoviePreviewWindow : Window
    {
        private VideoPreviewHwndHost m_PreviewHost;
        private MovieItem m_MovieItem;

        public MoviePreviewWindow(MovieItem movie)
        {
            m_MovieItem = movie;

            Title = movie.Label;
            Width = 800;
            Height = 500;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;

            // No skin and no effects: the player's plain look.
            m_PreviewHost = new VideoPreviewHwndHost(null, null);
            Content = m_PreviewHost;

            Loaded += new RoutedEventHandler(MoviePreviewWindow_Loaded);
        }

        /// <summary>
        /// The host builds the player when the window gets its handle, so it exists by Loaded.
        /// </summary>
        private void MoviePreviewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_PreviewHost.Preview != null)
            {
                m_PreviewHost.Preview.Open(m_MovieItem.SourceUri);
            }
        }
    }
}
