using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace RalteVia.DataSources
{
    /// <summary>
    /// Resolves each variable's source (a placeholder such as =[DataSource.\Programs\Till.Total]) to its value;
    /// the main window's ProcessSourceControlBuilderParameters. A name whose source gives nothing is left out.
    /// </summary>
    public delegate Dictionary<string, string> ProcessSourceControlBuilderParametersDelegate(Dictionary<string, string> sourceValues);

    /// <summary>
    /// Gives the cached calculation data source of a .qtpds file; the main window's GetCalculationDataSource.
    /// </summary>
    public delegate CalculationDataSource ProcessGetCalculationDatasourceDelegate(string FileName);

    /// <summary>
    /// A formula (Parameter3), e.g. "[Price] * [Quantity]", with its variables (Parameter4) written as
    /// "Name=Source;Name=Source". A source that names a column of the row, or a property of the line
    /// item, takes that value; the others are resolved through the builder. The formula is evaluated
    /// with NCalc each time Result is read; a formula that cannot be evaluated gives 0.
    /// </summary>
    public class CalculationDataSource
    {
        private readonly ProcessSourceControlBuilderParametersDelegate _builder;
        private readonly DataRowView _row;
        private readonly KSDataPortLineItem _lineItem;

        public string Parameter3 { get; private set; }
        public string Parameter4 { get; private set; }
        public string Name { get; set; }
        public string DataSourceFileName { get; set; }

        public CalculationDataSource(ProcessSourceControlBuilderParametersDelegate builder, string parameter3, string parameter4,
            DataRowView row, KSDataPortLineItem lineItem, QTPControl control)
        {
            _builder = builder;
            Parameter3 = parameter3;
            Parameter4 = parameter4;
            _row = row;
            _lineItem = lineItem;
        }

        public string Calculation
        {
            get { return Parameter3 ?? ""; }
        }

        public string CalculationWithVariables
        {
            get
            {
                string s = Calculation;
                foreach (KeyValuePair<string, object> v in Variables())
                    s = s.Replace("[" + v.Key + "]", Convert.ToString(v.Value, CultureInfo.CurrentCulture));
                return s;
            }
        }

        public object Result
        {
            get
            {
                try
                {
                    NCalc.Expression e = new NCalc.Expression(Calculation);
                    foreach (KeyValuePair<string, object> v in Variables())
                        e.Parameters[v.Key] = v.Value;
                    return e.Evaluate() ?? 0d;
                }
                catch (Exception)
                {
                    return 0d;
                }
            }
        }

        /// <summary>
        /// The variables' values: numbers as double, anything else as text.
        /// </summary>
        private Dictionary<string, object> Variables()
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            Dictionary<string, string> toBuild = new Dictionary<string, string>();
            foreach (string pair in (Parameter4 ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0)
                    continue;
                string name = pair.Substring(0, eq).Trim();
                string source = pair.Substring(eq + 1).Trim();
                if (_row != null && _row.Row.Table.Columns.Contains(source))
                    values[name] = ToValue(_row.Row[source]);
                else if (_lineItem != null && _lineItem.GetType().GetProperty(source) != null)
                    values[name] = ToValue(_lineItem.GetType().GetProperty(source).GetValue(_lineItem, null));
                else
                    toBuild[name] = source;
            }
            if (toBuild.Count > 0 && _builder != null)
            {
                foreach (KeyValuePair<string, string> v in _builder(toBuild))
                    values[v.Key] = ToValue(v.Value);
            }
            return values;
        }

        private static object ToValue(object value)
        {
            double d;
            if (value is string)
                return double.TryParse((string)value, NumberStyles.Any, CultureInfo.CurrentCulture, out d) ? (object)d : value;
            if (value is IConvertible && !(value is bool) && !(value is DateTime) && !(value is DBNull))
            {
                try { return Convert.ToDouble(value, CultureInfo.CurrentCulture); }
                catch (Exception) { }
            }
            return value;
        }
    }
}
