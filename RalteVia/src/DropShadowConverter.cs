/*
 * WPF binding converter that builds a DropShadowEffect copying the depth, blur radius and color of
 * a QTPDropShadow. Any other value, including null, converts to null, which leaves the element
 * with no effect.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Effects;

namespace RalteVia
{
    [ValueConversion(typeof(QTPDropShadow), typeof(Effect))]
    public class DropShadowConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            QTPDropShadow shadow = value as QTPDropShadow;

            if (shadow == null)
                return null;

            return new DropShadowEffect()
            {
                ShadowDepth = shadow.ShadowDepth,
                BlurRadius = shadow.BlurRadius,
                Color = shadow.ShadowColor,
            };                    
        }

        public object ConvertBack(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // One-way only: converting back always yields null.
            return null;
        }
    }
}
