using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RalteVia
{
    /// <summary>
    /// Turns a QTPGradient (a background, border, font or grid colour) into a brush, as the
    /// template background is drawn: IMAGE gives an ImageBrush of a media-folder image, RADIAL a
    /// radial gradient from (OriginX, OriginY), anything else a linear gradient from
    /// (StartPoint1, StartPoint2) to (EndPoint1, EndPoint2).
    /// </summary>
    [ValueConversion(typeof(QTPGradient), typeof(Brush))]
    public class QTPColorConverter : IValueConverter
    {
        private string _mediaFolder;

        public QTPColorConverter(string MediaFolder)
        {
            _mediaFolder = MediaFolder;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            QTPGradient gradient = value as QTPGradient;
            if (gradient == null)
                return null;

            GradientBrush gradientBrush;
            switch ((gradient.Type ?? "").ToUpper())
            {
                case "IMAGE":
                    ImageBrush imageBrush = new ImageBrush();
                    imageBrush.ImageSource = QTPImageSourceConverter.LoadImage(
                        QTPImageSourceConverter.MediaPath(_mediaFolder, gradient.ImageSource));
                    return imageBrush;

                case "RADIAL":
                    RadialGradientBrush radial = new RadialGradientBrush();
                    radial.GradientOrigin = new Point(gradient.OriginX, gradient.OriginY);
                    gradientBrush = radial;
                    break;

                default:
                    LinearGradientBrush linear = new LinearGradientBrush();
                    linear.StartPoint = new Point(gradient.StartPoint1, gradient.StartPoint2);
                    linear.EndPoint = new Point(gradient.EndPoint1, gradient.EndPoint2);
                    gradientBrush = linear;
                    break;
            }

            if (gradient.GradientStops != null)
            {
                foreach (QTPGradientStop stop in gradient.GradientStops)
                    gradientBrush.GradientStops.Add(new GradientStop(stop.GradientColor, stop.Offset));
            }
            return gradientBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
