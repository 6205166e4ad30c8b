// Stand-in for the maker's Common library (not available here): the busy indicator and the background worker.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    /// A running bar that shows that work goes on without telling how far it is.
    public class MetroStyleProgressIndicator : ProgressBar
    {
        public MetroStyleProgressIndicator()
        {
            IsIndeterminate = true;
            Width = 200;
            Height = 6;
            Margin = new Thickness(10);
        }
    }

    public class AshBackgroundWorker : BackgroundWorker
    {
    }
}
