/*
 * Maps a string setting to a DataGrid gridline mode for one-way WPF bindings, with None as the
 * result for null or any unrecognised text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RalteVia
{
    [ValueConversion(typeof(String), typeof(DataGridGridLinesVisibility))]

    public class GridlinesConverter : System.Windows.Data.IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) 
                return System.Windows.Controls.DataGridGridLinesVisibility.None;
            
            // Matching is exact and case-sensitive, so "all" or " All" yields None.
            if (value.ToString() == "All")
                return System.Windows.Controls.DataGridGridLinesVisibility.All;

            if (value.ToString() == "Horizontal")
                return System.Windows.Controls.DataGridGridLinesVisibility.Horizontal;

            if (value.ToString() == "Vertical")
                return System.Windows.Controls.DataGridGridLinesVisibility.Vertical;

            return System.Windows.Controls.DataGridGridLinesVisibility.None;
        }

        /// <summary>
        /// A null return means edits through the binding never update the source string.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
