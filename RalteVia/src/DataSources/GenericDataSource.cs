/*
 * Holds a data source's settings as plain strings and derives display text from them. Parameter1
 * and Parameter2 double as the folder and file name that PathAndFileName joins and splits. Only
 * Parameter1 and PathAndFileName raise PropertyChanged; the other setters notify nothing.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using RalteVia.Helpers;
using System.IO;

namespace RalteVia.DataSources
{
    public class GenericDataSource : INotifyPropertyChanged {
        private string _parameter1;

        public string FileName { get; set; }
        public string Type { get; set; }
        public string Parameter1 {
            get { return _parameter1; }

            set { _parameter1 = value; OnPropertyChanged("Parameter1"); }
        }
        public string Parameter2 { get; set; }
        public string Parameter3 { get; set; }
        public string Parameter4 { get; set; }
        public string Parameter5 { get; set; }
        public string Parameter6 { get; set; }

        public string PathAndFileName {
            // Always joins with a backslash; with both parts null the result is just "\".
            get { return string.Format(@"{0}\{1}", Parameter1, Parameter2); }
			set
			{
				// For @"C:\data\in.csv" this sets Parameter1 to "C:\data", which raises its own
				// change event, and Parameter2 to "in.csv".
				Parameter1 = Path.GetDirectoryName(value);
				Parameter2 = Path.GetFileName(value);
				OnPropertyChanged("PathAndFileName");
			}
        }

        public string Description {
            get { return TemplateHelpers.DataSourceDescription(Type); }
        }

        public object AdditionalParameters { get; set; }

        public bool HasColumnHeaders { get; set; }
        public List<string> CSVColumnHeader { get; set; }
        public List<string> CSVColumnType { get; set; }
        public List<QTPMacroDef> MacroDefs { get; set; }

        public int MacroCount {
            get {
                // A null MacroDefs list counts as zero rather than throwing.
                if (MacroDefs == null)
                    return 0;

                return MacroDefs.Count;
            }
        }

        public string ConfigureFolderDataSourceText {
            get {
                // The three labels here format Parameter2 but raise no change event, so bound text
                // won't refresh when Parameter2 changes.
                return string.Format("Configure the {0} Datasource", Parameter2);
            }
        }
        public string FolderDataSourceText {
            get {
                return string.Format("{0} Folder", Parameter2);
            }
        }
        public string FolderDataSourceDescription {
            get {
                return string.Format("Browse to the folder that contains the {0} for this datasource", Parameter2);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName) {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
