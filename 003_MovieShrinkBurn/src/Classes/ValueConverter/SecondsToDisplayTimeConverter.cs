/*
 * Turns a remaining time in seconds, given as a double, into localized wording for a WPF binding.
 * Null, non-double input and values below 0.01 all show the "estimating..." text. Times under a
 * minute and under three minutes get fixed phrases. Times under an hour show whole minutes, and
 * longer times show hours and minutes. Each template's %MINUTES% and %HOURS% placeholders are
 * filled by string replacement.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ash_Lang2.Interop;
using System.Windows;

namespace MovieShrinkBurn.Classes.ValueConverter
{
    class SecondsToDisplayTimeConverter : IValueConverter
    {
        public Object Convert(Object value,
          Type targetType,
          Object parameter,
          CultureInfo culture)
        {
            if (value == null) return Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.estimating", "estimating...");

            // Check input value
            Type type = value.GetType();
            if (type != typeof(Double))
            {
                return Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.estimating", "estimating...");
            }

            // Handle getting value
            double dSeconds = (double)value;
            // Values below 0.01, including zero and negatives, are treated as "no estimate yet"
            // rather than as a finished time.
            if (dSeconds < 0.01) return Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.estimating", "estimating...");

            if (dSeconds < 60) return Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.lessThanAMinute", "less than a minute");
            if (dSeconds < 3 * 60) return Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.fewMinute", "a few minutes");
            if (dSeconds < 3600)
            {
                // Minutes are truncated: 2000 seconds is 33.3 minutes and shows as "33 minutes".
                int nMinutes = (int)(dSeconds / 60);
                return Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.minutes", "%MINUTES% minutes").Replace("%MINUTES%", nMinutes.ToString());
            }
            else
            {
                // For 5000 seconds, hours = (int)(5000 / 3600) = 1 and minutes = (int)((5000 -
                // 3600) / 60) = (int)23.3 = 23, giving "1 hours and 23 minutes".
                int hours = (int)(dSeconds / 60 / 60);
                int minutes = (int)((dSeconds - hours * 60 * 60) / 60);

                string sZeit = "";
                // Exactly one minute selects the "and a minute" text.
                if (hours >= 1 && minutes == 1)
                {
                    sZeit = Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.hoursminute", "%HOURS% hours and a minute");
                }
                else
                {
                    sZeit = Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.hoursminutes", "%HOURS% hours and %MINUTES% minutes");
                }

                // Both placeholders are replaced in either template, so a translation may leave
                // one of them out.
                return sZeit.Replace("%HOURS%", hours.ToString()).Replace("%MINUTES%", minutes.ToString());
            }
        }


        public Object ConvertBack(Object value,
            Type targetType,
            Object parameter,
            CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
