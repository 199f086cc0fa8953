using System.ComponentModel;
using System.Xml.Serialization;

namespace RalteVia
{
    /// <summary>
    /// A program (.qtp file) that macros start, activate, move, minimize, maximize and close.
    /// ProgramFilePath is the path as the macro names it; ProgramFileName is the resolved file.
    /// ProgramHandle is the main window handle in decimal, "0" while there is none.
    /// </summary>
    public class QTPProgram : INotifyPropertyChanged
    {
        private string _path = "";
        private string _exe = "";
        private string _ksTempFilePath;

        public string ProgramFileName { get; set; }
        public string ProgramFilePath { get; set; }

        /// <summary>
        /// The working folder; the program started is Path + "\" + EXE.
        /// </summary>
        public string Path
        {
            get { return _path; }
            set { _path = value; OnPropertyChanged("Path"); }
        }

        public string EXE
        {
            get { return _exe; }
            set { _exe = value; OnPropertyChanged("EXE"); }
        }

        [XmlIgnore]
        public string PathAndFileName
        {
            get { return string.Format(@"{0}\{1}", Path, EXE); }
            set
            {
                // Splits the full path into folder and file, as GenericDataSource does.
                Path = System.IO.Path.GetDirectoryName(value);
                EXE = System.IO.Path.GetFileName(value);
                OnPropertyChanged("PathAndFileName");
            }
        }

        /// <summary>
        /// A file whose first line holds the keystroke program's window handle.
        /// </summary>
        public string KSTempFilePath
        {
            get { return _ksTempFilePath; }
            set { _ksTempFilePath = value; OnPropertyChanged("KSTempFilePath"); }
        }

        public string ProgramHandle { get; set; } = "0";
        public bool UseExistingProcess { get; set; }
        public string ProcessName { get; set; } = "";
        public bool ShowWindow { get; set; } = true;
        public bool WaitForExit { get; set; }
        public string Switches { get; set; }
        public bool StartOnActivation { get; set; }
        public bool StartMaximized { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
