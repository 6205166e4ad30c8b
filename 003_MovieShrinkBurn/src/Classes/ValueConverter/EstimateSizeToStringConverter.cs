/*
 * Turns an estimated size in bytes into display text for a WPF binding. A null value, or a size of
 * zero or less, gives the "estimating..." text. Any other size is shown in whole Bytes, KB or MB,
 * using integer division by 1024. Converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MovieShrinkBurn.Classes.ValueConverter
{
    class EstimateSizeToStringConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.estimating", "estimating...");

            // This cast unboxes, so the bound value must be a boxed long; an int or any other type
            // throws InvalidCastException.
            long estimatedSize = (long)value;
            if (estimatedSize > 0)
            {
                // Integer division: 1000 bytes gives 1000/1024 = 0, so the text is "1000 Bytes".
                if ((estimatedSize / 1024) == 0)
                {
                    return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.EstimateSizeToStringConverter.SizeBytes",
                        "%SIZE% Bytes").Replace("%SIZE%", estimatedSize.ToString());
                }

                long estimatedSizeKB = estimatedSize / 1024;
                // Example: 5,000,000 bytes gives 4882 KB, and 4882/1024 = 4, so the code falls
                // through and shows "4 MB". Fractions are cut off, not rounded.
                if ((estimatedSizeKB / 1024) == 0)
                {
                    return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.EstimateSizeToStringConverter.SizeKB",
                        "%SIZE% KB").Replace("%SIZE%", estimatedSizeKB.ToString());
                }

                // MB is the largest unit, so a size of 3 GB shows as "3072 MB".
                long estimatedSizeMB = estimatedSizeKB / 1024;
                return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.EstimateSizeToStringConverter.SizeMB",
                        "%SIZE% MB").Replace("%SIZE%", estimatedSizeMB.ToString());

            }
            
            return Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Valueconveter.SecondsToDisplayTimeConverter.estimating", "estimating...");

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way, so any binding that writes back to the source gets this
            // exception.
            throw new NotSupportedException();
        }

        #endregion
    }
}
