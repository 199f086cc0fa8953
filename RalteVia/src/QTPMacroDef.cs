/*
 * Serializable description of a macro: a source and an event name, both defaulting to "", and the
 * list of actions to run, which starts empty rather than null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalteVia.DataSources;

namespace RalteVia
{

    [Serializable]
    public class QTPMacroDef
    {
        private string _Source = "";
        [DefaultValue("")]
        public string Source
        {
            get { return _Source; }
            set
            {
                _Source = value;
            }
        }

        private string _Event = "";
        [DefaultValue("")]
        public string Event
        {
            get { return _Event; }
            set
            {
                _Event = value;
            }
        }
        public List<QTPMacroAction> Actions { get; set; } = new List<QTPMacroAction>();

    }

}
