using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MovieShrinkBurn.Classes.ValueConverter
{
    /// <summary>
    /// Turns remaining seconds (a boxed double) into rough text. Null, other types and values below
    /// 0.01 show "estimating...". The ranges are: under 60 s, under 180 s, whole minutes under an
    /// hour, then hours and minutes.
    /// </summary>
    class SecondsToDisplayTimeConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.estimating", "estimating...");

            Type propertytype = value.GetType();
            if (propertytype != typeof(double))
                return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.estimating", "estimating...");

            double sec = (double)value;
            if (sec < 0.01)
                return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.estimating", "estimating...");

            if (sec < 60)
            {
                return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.lessThanAMinute", "less than a minute");
            }
            else if (sec < (60 * 3))
            {
                return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.fewMinute", "a few minutes");
            }
            else if (sec < (60 * 60))
            {
                // Minutes are truncated. Example: 179.9 s falls in the earlier band, 599 s gives
                // "9 minutes".
                int min = (int)((double)sec / (double)60f);

                return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.minutes",
                    "%MINUTES% minutes").Replace("%MINUTES%", min.ToString());

            }
            else
            {
                int hours = (int)(sec / 60f / 60f);
                // The leftover minutes after whole hours are also truncated. Example: 3725 s gives
                // 1 hour and 2 minutes.
                int min = (int)((sec - ((double)hours * 60f * 60f)) / 60f);

                string sDisplayStr = string.Empty;
                // A remainder of 0 or 1 minute uses the "and a minute" text. Example: 3600 s gives
                // "1 hours and a minute".
                if (hours >= 1 && min <= 1)
                    sDisplayStr = Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.hoursminute",
                        "%HOURS% hours and a minute");
                else
                    sDisplayStr = Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.hoursminutes",
                        "%HOURS% hours and %MINUTES% minutes");

                return sDisplayStr.Replace("%HOURS%", hours.ToString()).Replace("%MINUTES%", min.ToString());
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
