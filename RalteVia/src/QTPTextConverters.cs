using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RalteVia
{
    /// <summary>
    /// Font family name to FontFamily; an empty name gives Arial.
    /// </summary>
    [ValueConversion(typeof(string), typeof(FontFamily))]
    public class QTPFontFamilyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.ToString().Trim() == "")
                return new FontFamily("Arial");
            return new FontFamily(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Font weight name ("NORMAL", "BOLD", ...) in any case to the FontWeights value of that
    /// name; an unknown name gives Normal.
    /// </summary>
    [ValueConversion(typeof(string), typeof(FontWeight))]
    public class QTPFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return NamedValue(typeof(FontWeights), value, FontWeights.Normal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// The static property of holder named by value, ignoring case, else fallback.
        /// </summary>
        internal static object NamedValue(Type holder, object value, object fallback)
        {
            if (value == null)
                return fallback;
            PropertyInfo named = holder.GetProperty(value.ToString().Trim(),
                BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return named != null ? named.GetValue(null, null) : fallback;
        }
    }

    /// <summary>
    /// Font style name in any case: Normal, Italic or Oblique; anything else is Normal.
    /// </summary>
    [ValueConversion(typeof(string), typeof(FontStyle))]
    public class QTPFontStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return QTPFontWeightConverter.NamedValue(typeof(FontStyles), value, FontStyles.Normal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// The bool wrap settings (TextWrapping, WrapDataGridText) to Wrap or NoWrap.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(TextWrapping))]
    public class QTPTextWrapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// A data grid text alignment ("Left", "Right", "Center", "Justify") in any case to
    /// TextAlignment; anything else is Center, the control's default.
    /// </summary>
    [ValueConversion(typeof(string), typeof(TextAlignment))]
    public class QTPDGTextAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TextAlignment alignment;
            if (value != null && Enum.TryParse(value.ToString().Trim(), true, out alignment)
                && Enum.IsDefined(typeof(TextAlignment), alignment))
                return alignment;
            return TextAlignment.Center;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// The same alignment text to a column header's HorizontalAlignment; Justify stretches.
    /// </summary>
    [ValueConversion(typeof(string), typeof(HorizontalAlignment))]
    public class QTPDGHorizontalAlignmentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((TextAlignment)new QTPDGTextAlignmentConverter().Convert(value, targetType, parameter, culture))
            {
                case TextAlignment.Left: return HorizontalAlignment.Left;
                case TextAlignment.Right: return HorizontalAlignment.Right;
                case TextAlignment.Justify: return HorizontalAlignment.Stretch;
                default: return HorizontalAlignment.Center;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
