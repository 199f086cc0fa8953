using System;
using System.Collections.Generic;

namespace RalteVia
{
    /// <summary>
    /// One action of a macro: its name, its "key;value" parameters and the station it runs on.
    /// Saved in templates, programs and data sources, and sent to remote stations as a list.
    /// </summary>
    [Serializable]
    public class QTPMacroAction
    {
        public string Action { get; set; }
        public List<string> Parameters { get; set; }
        public string RemoteIP { get; set; }
        public string RemotePort { get; set; }
        public List<Filter> RowFilters { get; set; }
        public string RowFilterType { get; set; }

        public QTPMacroAction()
        {
            Parameters = new List<string>();
            RowFilters = new List<Filter>();
        }
    }

    /// <summary>
    /// One row filter of the set-row-filter action: "Field Opperand Value".
    /// </summary>
    [Serializable]
    public class Filter
    {
        public string Field { get; set; }
        public string Opperand { get; set; }
        public string Value { get; set; }
    }
}
