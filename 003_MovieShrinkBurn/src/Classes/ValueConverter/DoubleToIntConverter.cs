/*
 * Turns a boxed double into the nearest int for display by adding 0.5 and truncating, so 2.5 gives
 * 3 and 2.4 gives 2; null or any other type, even int or float, gives 0.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace MovieShrinkBurn.Classes.ValueConverter {
    public class DoubleToIntConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            
            if (value == null) return 0;

            Type type = value.GetType();
            if (type != typeof(double)) return 0;

            return (int)((double)value + 0.5);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
