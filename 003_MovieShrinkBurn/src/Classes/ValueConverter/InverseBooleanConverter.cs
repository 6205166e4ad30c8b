using System;
using System.Globalization;
using System.Windows.Data;

namespace MovieShrinkBurn.Classes.ValueConverter
{
    /// <summary>
    /// Negates a bool; anything else, such as an unset nullable bool, counts as false and gives
    /// true.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
