using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RalteVia
{
    /// <summary>
    /// Loads a control's image: its ImageSource path, or a path read from data. A "\MEDIA\" path
    /// is taken from the media folder. An empty, missing or unreadable image gives null. The
    /// file is read at once, so it is not locked, and the control gets the image's pixel size.
    /// </summary>
    [ValueConversion(typeof(string), typeof(ImageSource))]
    public class QTPImageSourceConverter : IValueConverter
    {
        private QTPControl _control;
        private string _mediaFolder;

        public QTPImageSourceConverter(QTPControl Control, string MediaFolder)
        {
            _control = Control;
            _mediaFolder = MediaFolder;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage image = LoadImage(MediaPath(_mediaFolder, value == null ? "" : value.ToString()));
            if (image != null && _control != null)
            {
                _control.ImageWidthActual = image.PixelWidth;
                _control.ImageHeightActual = image.PixelHeight;
            }
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Maps a "\MEDIA\" prefix (any case) to the media folder, keeping the subfolders, as
        /// QTPVideoSourceConverter does; other paths are kept.
        /// </summary>
        internal static string MediaPath(string mediaFolder, string path)
        {
            if (path != null && path.Length >= 7 && path.Substring(0, 7).ToUpper() == "\\MEDIA\\")
                return mediaFolder + "\\" + path.Substring(7);
            return path;
        }

        internal static BitmapImage LoadImage(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
                image.EndInit();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Image stretch text: NONE, FILL, UNIFORM or UNIFORMTOFILL in any case; anything else is
    /// Uniform.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Stretch))]
    public class QTPImageStretchConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Stretch stretch;
            if (value != null && Enum.TryParse(value.ToString().Trim(), true, out stretch)
                && Enum.IsDefined(typeof(Stretch), stretch))
                return stretch;
            return Stretch.Uniform;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
