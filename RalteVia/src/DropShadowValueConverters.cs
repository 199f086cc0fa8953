using System;
using System.Windows.Data;

namespace RalteVia
{
    /// <summary>
    /// A drop shadow's depth as text for the spinner's text box; no shadow gives "0". The text is
    /// never written back: the spinner sets the value itself.
    /// </summary>
    [ValueConversion(typeof(QTPDropShadow), typeof(string))]
    public class DropShadowDepthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            QTPDropShadow shadow = value as QTPDropShadow;
            return shadow == null ? "0" : shadow.ShadowDepth.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// A drop shadow's blur radius as text, as DropShadowDepthConverter does for the depth.
    /// </summary>
    [ValueConversion(typeof(QTPDropShadow), typeof(string))]
    public class DropShadowRadiusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            QTPDropShadow shadow = value as QTPDropShadow;
            return shadow == null ? "0" : shadow.BlurRadius.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
