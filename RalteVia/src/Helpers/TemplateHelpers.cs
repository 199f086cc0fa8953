namespace RalteVia.Helpers
{
    public static class TemplateHelpers
    {
        /// <summary>
        /// A short text for a data source's type code; an unknown code gives the code itself.
        /// </summary>
        public static string DataSourceDescription(string type)
        {
            if (type == null)
                return "";
            switch (type.ToUpper())
            {
                case "ADO": return "Database";
                case "CSV": return "CSV File";
                case "FLDR": return "Folder";
                case "KSDP": return "Keystroke Data Port";
                case "KSCD": return "Keystroke Customer Display";
                case "SCS": return "Serial Scale";
                case "KSOF": return "Keystroke Scale Out";
                case "CALC": return "Calculation";
                case "PC": return "Poker Clock";
                default: return type;
            }
        }
    }
}
