/*
 * Formats the current time with the bound value as a DateTime format string, for use as a WPF
 * binding converter. An optional converter parameter of the form "amount;unit" shifts the current
 * time first. ConvertBack hands the value back unchanged.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;


namespace RalteVia
{
    [ValueConversion(typeof(string), typeof(string))]

    public class DateTimeFormatConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null format skips the parameter entirely, so any offset is ignored in this case.
            if (value == null)  //value = DateTimeFormat
            {
                return DateTime.Now.ToShortDateString();   //null then today short
            }

            if (parameter != null)
            {
                string[] work = parameter.ToString().Split(';');  // ["-200","Days"]string 
                // Split never returns null, so only the length check matters; a parameter with no
                // ';' gives the unshifted current time.
                if (work == null || work.Length < 2)
                {
                    return DateTime.Now.ToString(value.ToString()); 
                }
                // Parsing uses the current culture, and a non-numeric amount throws
                // FormatException instead of falling back.
                double amount = System.Convert.ToDouble(work[0]);     // 200
                switch (work[1].ToUpper())  //uppercases Days or 'days'
                {   
                    case "SECONDS":
                        return DateTime.Now.AddSeconds(amount).ToString(value.ToString());   //add 200 

                    case "MINUTES":
                        return DateTime.Now.AddMinutes(amount).ToString(value.ToString());   //add 200

                    case "HOURS":
                        return DateTime.Now.AddHours(amount).ToString(value.ToString());   //add 200

                    case "DAYS":
                        return DateTime.Now.AddDays(amount).ToString(value.ToString());   //add 200

                    case "MONTHS":
                        // Months and years take an int, so the cast truncates: "1.9;Months" adds
                        // one month.
                        return DateTime.Now.AddMonths((int)amount).ToString(value.ToString());    //add 200

                    case "YEARS":
                        return DateTime.Now.AddYears((int)amount).ToString(value.ToString());    //add 200

                    // An unknown unit such as "Weeks" gives the unshifted current time.
                    default:
                        return DateTime.Now.ToString(value.ToString());
                }
            }
            return DateTime.Now.ToString(value.ToString());
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;            
        }
    }
}
