/*
 * Turns an EncoderPhase into the text shown for it. For each phase it knows, it passes a resource
 * key and an English text to Lang._ and returns the result; phases it does not list give an empty
 * string.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Ash_Lang2.Interop;
using static MovieShrinkBurn.Enumerations.EncoderPhases;
using System.Globalization;

namespace MovieShrinkBurn.Classes.ValueConverter {
    public class EncoderPhaseToDisplayConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The value must be a boxed EncoderPhase or its underlying integer; null cannot be
            // unboxed and throws. The checks below run in order, and the first match returns.
            EncoderPhase phase = (EncoderPhase)value;

            if (phase == EncoderPhase.Encoding ) {
                return Lang._("MovieShrinkBurn.Valueconveter.EncoderPhaseToDisplayConverter.Encoding", "Encoding");
            }

            if (phase == EncoderPhase.Burning) {
                return Lang._("MovieShrinkBurn.Valueconveter.EncoderPhaseToDisplayConverter.Burning", "Burning");
            }

            if (phase == EncoderPhase.Erase ) {
                return Lang._("MovieShrinkBurn.Valueconveter.EncoderPhaseToDisplayConverter.Erase", "Erasing");
            }

            if (phase == EncoderPhase.Waiting) {
                return Lang._("MovieShrinkBurn.Valueconveter.EncoderPhaseToDisplayConverter.Waiting", "Waiting ...");
            }

            if (phase == EncoderPhase.Uploading) {
                return Lang._("MovieShrinkBurn.Valueconveter.EncoderPhaseToDisplayConverter.Uploading", "Uploading ...");
            }

            // Every phase not matched above lands here and shows as blank text.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
