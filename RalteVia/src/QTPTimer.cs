using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace RalteVia
{
    /// <summary>
    /// A template timer: runs its MacroDefs with event "Tick" every Interval, RepeatCount times
    /// (0 = without end). ActualRepeatCount counts the ticks at run time.
    /// </summary>
    [Serializable]
    public class QTPTimer
    {
        public string Name { get; set; }

        /// <summary>
        /// XmlSerializer cannot store a TimeSpan, so the file holds IntervalText instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Interval { get; set; }

        /// <summary>
        /// Interval in the XML duration form (for example "PT5S"), under the element name "Interval".
        /// </summary>
        [XmlElement("Interval")]
        public string IntervalText
        {
            get { return XmlConvert.ToString(Interval); }
            set { Interval = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value); }
        }

        public bool AutoStart { get; set; }
        public int RepeatCount { get; set; }
        public int ActualRepeatCount { get; set; }
        public List<QTPMacroDef> MacroDefs { get; set; }

        public QTPTimer()
        {
            MacroDefs = new List<QTPMacroDef>();
        }
    }
}
