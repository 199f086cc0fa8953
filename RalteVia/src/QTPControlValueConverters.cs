/*
 * Three WPF binding converters. QTPThicknessConverter keeps the first number of a comma-separated
 * thickness string. QTPVideoSourceConverter rewrites paths that start with "\MEDIA\" to sit under
 * a configured media folder. ListItemIndexConverter resolves a control's DataPath against the
 * bound element's data context: a DataRowView column, a KSDataPortLineItem property, or a
 * calculation built through CalculationDataSource. All three are one-way in practice.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using RalteVia.DataSources;
using NCalc;

namespace RalteVia
{
    /// <summary>
    /// Convert QTPThickness saved as a string to double for use in XAML
    /// </summary>
    [ValueConversion(typeof(string), typeof(double))]
    public class QTPThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            string[] tmpstr;
            double retVal;

            // "10,5,10,5" gives 10.0. Parsing uses the current thread culture, not the culture
            // argument, and a null value throws.
            tmpstr = value.ToString().Split(',');
            retVal = System.Convert.ToDouble(tmpstr[0]);

            return retVal;          
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Back conversion returns the value unchanged.
            return value;
        }
    }
    
    /// <summary>
    /// Convert local media files to mediafolder.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class QTPVideoSourceConverter : IValueConverter
    {
        private string _mediaFolder;
        public QTPVideoSourceConverter(string MediaFolder)
        {
            _mediaFolder = MediaFolder;
        }

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            string tmpstr = string.Empty;
            try
            {
                if (value != null && value.ToString().Length >= 7
                    && value.ToString().Substring(0, 7).ToUpper() == "\\MEDIA\\")
                {
                    // The prefix match ignores case: "\media\clip.mp4" with MediaFolder "D:\Media"
                    // becomes "D:\Media\clip.mp4".
                    tmpstr = _mediaFolder + "\\" + value.ToString().Substring(7, value.ToString().Length - 7);
                }
                else
                    tmpstr = value.ToString();
            }
            catch (Exception)
            {
            }
            return tmpstr;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Convert DataPort LineItem to Parameter
    /// </summary>
    [ValueConversion(typeof(object), typeof(string))]
    public class ListItemIndexConverter : IValueConverter
    {
        public ListItemIndexConverter() { }

        /// <summary>
        /// Convert DataPath to Item value.
        /// The element's DataContext is either a KSDataPortLineItem or a DataRowView;
        /// calculation data paths are evaluated through a CalculationDataSource.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object OrderDetail = null;
            FrameworkElement fe = value as FrameworkElement;
            // The value must be a FrameworkElement; anything else leaves fe null and throws here.
            object dataContext = fe.DataContext;

            // Exact type checks, so subclasses of either type are not recognised and end with a
            // null result.
            if (dataContext?.GetType() == typeof(KSDataPortLineItem))
                OrderDetail = dataContext as KSDataPortLineItem;
            else if (dataContext?.GetType() == typeof(DataRowView))
                OrderDetail = dataContext as DataRowView;

            // The parameter must be a List<object> holding, in order, the builder-parameter
            // delegate, the calculation-lookup delegate and the QTPControl.
            List<object> args = parameter as List<object>;
            ProcessSourceControlBuilderParametersDelegate _ProcessSourceControlBuilderParameters = args[0] as ProcessSourceControlBuilderParametersDelegate;
            ProcessGetCalculationDatasourceDelegate _ProcessGetCalculationDatasource = args[1] as ProcessGetCalculationDatasourceDelegate;
            QTPControl ctr = args[2] as QTPControl;

            if (OrderDetail != null && ctr.DataPath.Contains(".qtpds"))
            {
                CalculationDataSource calNew = null;
                // Strips the suffix to form the lookup key: "x.qtpds.Calculation" becomes
                // "x.qtpds".
                string computeString = ctr.DataPath.Replace(".CalculationWithVariables", "").Replace(".Calculation", "");
                if (OrderDetail.GetType() == typeof(DataRowView))
                {
                    CalculationDataSource tmpds = _ProcessGetCalculationDatasource(computeString);
                    calNew = new CalculationDataSource(_ProcessSourceControlBuilderParameters,
                        tmpds.Parameter3, tmpds.Parameter4, (DataRowView)OrderDetail, null, ctr);
                }
                else if (OrderDetail.GetType() == typeof(KSDataPortLineItem))
                {
                    CalculationDataSource tmpds = _ProcessGetCalculationDatasource(computeString);
                    calNew = new CalculationDataSource(_ProcessSourceControlBuilderParameters,
                        tmpds.Parameter3, tmpds.Parameter4, null, (KSDataPortLineItem)OrderDetail, ctr);
                }

                // The suffix picks which CalculationDataSource member is returned; a path with
                // neither suffix returns Result.
                if (ctr.DataPath.EndsWith(".Calculation"))
                    return calNew.Calculation;
                else if (ctr.DataPath.EndsWith(".CalculationWithVariables"))
                    return calNew.CalculationWithVariables;

                else
                    return calNew.Result;
            }
            else if (OrderDetail?.GetType() == typeof(DataRowView))
            {
                DataRowView drv = (DataRowView)OrderDetail;
                // DataPath is used as the column name.
                return drv.Row[ctr.DataPath];
            }
            else if (OrderDetail?.GetType() == typeof(KSDataPortLineItem))
            {
                KSDataPortLineItem item = (KSDataPortLineItem)OrderDetail;

                // Looks up the public property named by DataPath. An unknown name leaves
                // GetProperty null, and GetValue then throws.
                return item.GetType().GetProperty(ctr.DataPath).GetValue(item, null);
            }
            // Reached when the data context is null or of another type.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
