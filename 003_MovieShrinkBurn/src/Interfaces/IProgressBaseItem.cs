/*
 * Describes one conversion item shown in a progress view, with property change notifications for
 * progress, label, picture, encoder phase, active state and indeterminate state. Convert takes a
 * format profile and target URI, and one overload also returns an output URI. RunFinish is the
 * finishing step.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;
using MovieShrinkBurn.Classes;
using MovieShrinkBurn.Enumerations;
using Peru;

namespace MovieShrinkBurn.Interfaces
{
    public interface IProgressBaseItem : INotifyPropertyChanged
    {
        double Progress { get; set; }
        string Label { get; set; }
        double ItemDuration { get; }
        BitmapSource ProgressPicture { get; set; }
        Enumerations.EncoderPhases.EncoderPhase Phase { get; set; }
        bool IsActiveProgress { get; set; }
        bool IsProgressIndeterminate { get; set; }
        string ItemFinished { get; }
        MovieItem MovieItem { get; set; }
        int IndexPriority { get; set; }
        bool Convert(FormatProfile selectedProfile, Uri targetUri, out string sOutUri);
        bool Convert(FormatProfile selectedProfile, Uri targetUri);
        void RunFinish();
    }
}
