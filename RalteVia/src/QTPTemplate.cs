using System;
using System.Collections.Generic;
using RalteVia.DataSources;

namespace RalteVia
{
    /// <summary>
    /// A template (.qtt file): a grid of Rows x Columns cells of 100 units each, its controls,
    /// macros, data sources and timers, and how its window opens. Read and written with
    /// XmlSerializer, one element per property. The lists start empty.
    /// </summary>
    [Serializable]
    public class QTPTemplate
    {
        public string FileName { get; set; }
        public string Description { get; set; }
        public int Rows { get; set; }
        public int Columns { get; set; }
        public QTPGradient Background { get; set; }
        public List<QTPControl> QTPControls { get; set; }
        public List<QTPMacroDef> QTPMacroDefs { get; set; }
        public List<GenericDataSource> GenericDataSources { get; set; }
        public List<QTPTimer> QTPTimers { get; set; }

        /// <summary>
        /// 1-based monitor number; 0 means no default view (full screen on the first monitor).
        /// </summary>
        public int Default_Monitor { get; set; }
        /// <summary>
        /// "Full Screen", "Actual Size", or anything else for a size in percent.
        /// </summary>
        public string Default_WindowMode { get; set; }
        public double Default_Width { get; set; }
        public double Default_Height { get; set; }
        public string Default_HAlign { get; set; }
        public string Default_VAlign { get; set; }
        public bool Default_IsPrimary { get; set; }
        public bool Default_IsModal { get; set; }
        public bool Default_IsTopMost { get; set; }
        public bool Default_LockWidth { get; set; }
        public bool Default_LockHeight { get; set; }

        /// <summary>
        /// Set when a demo copy saved the template.
        /// </summary>
        public bool isDemo { get; set; }
        public bool HasCapsLockKeys { get; set; }

        public QTPTemplate()
        {
            QTPControls = new List<QTPControl>();
            QTPMacroDefs = new List<QTPMacroDef>();
            GenericDataSources = new List<GenericDataSource>();
            QTPTimers = new List<QTPTimer>();
            Default_WindowMode = "Full Screen";
            Default_HAlign = "Center";
            Default_VAlign = "Middle";
        }
    }
}
