using System;
using System.Globalization;
using System.Windows.Data;

namespace MovieShrinkBurn.Classes.ValueConverter
{
    public class DriveSpeedToDisplayConverter : IValueConverter
    {
        /// <summary>
        /// A value of 0 means automatic speed and shows "Auto". Anything other than a boxed double
        /// shows nothing.
        /// </summary>
        public Object Convert(Object value,
          Type targetType,
          Object parameter,
          CultureInfo culture)
        {
            if (value == null) return "";

            // Check input value
            Type type = value.GetType();
            if (type != typeof(Double))
            {
                return "";
            }

            try
            {
                if ((double)value == 0)
                {
                    return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Drivespeed.Auto", "Auto");
                }
                else
                {
                    double dSpeed = (double)value;
                    // Truncates to one decimal with a fixed ".": 8.96 gives "8.9x" and 16.0 gives
                    // "16.0x".
                    return (int)(dSpeed) + "." + (int)(dSpeed * 10) % 10 + "x";
                }
            }
            catch (System.Exception)
            {
                return "";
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
