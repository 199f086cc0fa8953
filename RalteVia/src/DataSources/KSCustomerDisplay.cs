using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace RalteVia.DataSources
{
    /// <summary>
    /// The point-of-sale program's customer-display text file (folder\file, a .TXT file). The file
    /// exists while the point-of-sale program is open; its trimmed text is the display, and the clerk
    /// is clerked in while it is not empty (see the README). UpdateCustomerDisplay is called every
    /// 300 ms on the UI thread and raises each event only when its value changed.
    /// </summary>
    public class KSCustomerDisplay : INotifyPropertyChanged
    {
        private readonly string _pathAndFileName;

        public string Name { get; set; }
        public string DataSourceFileName { get; set; }
        public string LastDisplay { get; private set; }
        public bool IsKeystrokeOpen { get; private set; }
        public bool IsKeystrokeClerkedIn { get; private set; }

        public event RoutedEventHandler DisplayChanged;
        public event RoutedEventHandler ClerkedIn;
        public event RoutedEventHandler ClerkedOut;
        public event RoutedEventHandler KeystrokeOpened;
        public event RoutedEventHandler KeystrokeClosed;
        public event PropertyChangedEventHandler PropertyChanged;

        public KSCustomerDisplay(string folder, string fileName)
        {
            _pathAndFileName = Path.Combine(folder ?? "", fileName ?? "");
            LastDisplay = "";
            UpdateCustomerDisplay();
        }

        /// <summary>
        /// Re-reads the file. A file being written (locked) is skipped until the next call.
        /// </summary>
        public void UpdateCustomerDisplay()
        {
            bool open;
            string display;
            try
            {
                open = File.Exists(_pathAndFileName);
                display = open ? File.ReadAllText(_pathAndFileName).Trim() : "";
            }
            catch (IOException)
            {
                return;
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            bool clerkedIn = open && display.Length > 0;

            bool openChanged = open != IsKeystrokeOpen;
            bool clerkChanged = clerkedIn != IsKeystrokeClerkedIn;
            bool displayChanged = display != LastDisplay;
            IsKeystrokeOpen = open;
            IsKeystrokeClerkedIn = clerkedIn;
            LastDisplay = display;

            if (openChanged || clerkChanged || displayChanged)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            if (openChanged)
                (open ? KeystrokeOpened : KeystrokeClosed)?.Invoke(this, new RoutedEventArgs());
            if (clerkChanged)
                (clerkedIn ? ClerkedIn : ClerkedOut)?.Invoke(this, new RoutedEventArgs());
            if (displayChanged)
                DisplayChanged?.Invoke(this, new RoutedEventArgs());
        }
    }
}
