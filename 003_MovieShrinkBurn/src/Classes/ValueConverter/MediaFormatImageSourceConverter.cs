/*
 * Binding converter that turns a relative image path string from media-format metadata into a
 * BitmapImage. It resolves the path against the folder holding the profile file, and it returns
 * null when the value is null, is not a string or names no existing file.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

using Peru;


namespace MovieShrinkBurn.Classes.ValueConverter
{
    class MediaFormatImageSourceConverter : IValueConverter
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // MSB metadata contains a uri of the local file:
            Type fromDataType = value.GetType();
            if (fromDataType != typeof(string))
            {
                return null;
            }

            string sUri = (string)value;

            Peru.Uri uriProfile = AppInfo.Instance.ProfileBasePath;
            // For example, "icons/dvd.png" with the profile at <exe folder>/profile/profile.xml
            // resolves to <exe folder>/profile/icons/dvd.png; a missing file is logged and yields
            // null.
            Peru.Uri localFile = new Peru.Uri(uriProfile.ParentFolderURI, new Peru.Uri(sUri));
            bool bExist = Peru.System.FileExists(localFile);
            if (bExist)
            {
                return new BitmapImage(new System.Uri(localFile.ToString()));
            }
            else
            {
                log.Info("Following uri file does not exist: " + localFile.ToString());
            }

            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
