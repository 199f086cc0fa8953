using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace RalteVia
{
    /// <summary>
    /// Picks a data view item's template: the template of the first condition that holds for the
    /// item, else StandardTemplate.
    /// </summary>
    public class ConditionalTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StandardTemplate { get; set; }

        public List<DataControlCondition> DataControlConditions { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (DataControlConditions != null)
            {
                foreach (DataControlCondition condition in DataControlConditions)
                {
                    if (condition != null && condition.ConditionalTemplate != null && condition.IsMet(item))
                        return condition.ConditionalTemplate;
                }
            }
            return StandardTemplate;
        }
    }

    /// <summary>
    /// One row condition of a data view, "SourceColumn Opperand TargetValue", e.g. "Qty > 5".
    /// Operators are = <> != > < >= <=. Both sides are compared as numbers when both parse,
    /// otherwise as text ignoring case.
    /// </summary>
    public class DataControlCondition
    {
        public string SourceColumn { get; set; }
        public string Opperand { get; set; }
        public string TargetValue { get; set; }
        public DataTemplate ConditionalTemplate { get; set; }

        /// <summary>
        /// False for an item that has no such column or is neither a DataRowView nor a
        /// KSDataPortLineItem.
        /// </summary>
        internal bool IsMet(object item)
        {
            object value;
            if (!TryGetColumn(item, SourceColumn, out value))
                return false;

            string left = value == null || value == DBNull.Value ? "" : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            string right = TargetValue ?? "";

            double leftNumber, rightNumber;
            int compare;
            if (double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out leftNumber)
                && double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out rightNumber))
                compare = leftNumber.CompareTo(rightNumber);
            else
                compare = string.Compare(left, right, StringComparison.OrdinalIgnoreCase);

            switch ((Opperand ?? "").Trim())
            {
                case "=": return compare == 0;
                case "<>":
                case "!=": return compare != 0;
                case ">": return compare > 0;
                case "<": return compare < 0;
                case ">=": return compare >= 0;
                case "<=": return compare <= 0;
                default: return false;
            }
        }

        /// <summary>
        /// Reads a column of a DataRowView, or the property of that name of a KSDataPortLineItem.
        /// </summary>
        private static bool TryGetColumn(object item, string column, out object value)
        {
            value = null;
            if (item == null || string.IsNullOrEmpty(column))
                return false;

            DataRowView row = item as DataRowView;
            if (row != null)
            {
                if (row.DataView == null || row.DataView.Table == null || !row.DataView.Table.Columns.Contains(column))
                    return false;
                value = row[column];
                return true;
            }

            if (item is DataSources.KSDataPortLineItem)
            {
                PropertyInfo property = item.GetType().GetProperty(column);
                if (property == null)
                    return false;
                value = property.GetValue(item, null);
                return true;
            }
            return false;
        }
    }
}
