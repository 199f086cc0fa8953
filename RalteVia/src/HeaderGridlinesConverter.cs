using System;
using System.Windows;
using System.Windows.Data;

namespace RalteVia
{
    /// <summary>
    /// The border of a data grid column header for the grid's GridLines text, matched exactly as
    /// GridlinesConverter does: All draws the right and bottom edges, Horizontal the bottom,
    /// Vertical the right, anything else none.
    /// </summary>
    [ValueConversion(typeof(String), typeof(Thickness))]
    public class HeaderGridlinesConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return new Thickness(0);

            if (value.ToString() == "All")
                return new Thickness(0, 0, 1, 1);

            if (value.ToString() == "Horizontal")
                return new Thickness(0, 0, 0, 1);

            if (value.ToString() == "Vertical")
                return new Thickness(0, 0, 1, 0);

            return new Thickness(0);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
