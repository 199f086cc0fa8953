using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace RalteVia.DataSources
{
    /// <summary>
    /// One line of the point-of-sale order, as written in the data-port file
    /// (ITEM=LineNumber,Description,Quantity,Price,Amount). Templates read its public properties by name.
    /// </summary>
    public class KSDataPortLineItem
    {
        public int LineNumber { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// The point-of-sale program's data-port file (folder\file, a .KFO file): the current order's line
    /// items, its totals and the last checkpoint reached. The file is watched; on a change it is re-read
    /// on the owner's UI thread, and LineItemChanged / CheckPointChanged are raised when something
    /// really changed. The file format is described in the README.
    /// </summary>
    public class KSDataPort : INotifyPropertyChanged
    {
        private readonly Dispatcher _dispatcher;
        private readonly string _pathAndFileName;
        private FileSystemWatcher _watcher;

        public string Name { get; set; }
        public string DataSourceFileName { get; set; }

        public string LastCheckPoint { get; private set; }
        public ObservableCollection<KSDataPortLineItem> LineItems { get; private set; }
        public decimal SubTotal { get; private set; }
        public decimal Tax { get; private set; }
        public decimal Total { get; private set; }

        public event RoutedEventHandler CheckPointChanged;
        public event RoutedEventHandler LineItemChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public KSDataPort(Window owner, string folder, string fileName)
        {
            _dispatcher = owner.Dispatcher;
            _pathAndFileName = Path.Combine(folder ?? "", fileName ?? "");
            LastCheckPoint = "";
            LineItems = new ObservableCollection<KSDataPortLineItem>();
            FillDataPortFromFile(true);

            // The point-of-sale program writes the file; nothing else polls it, so the port watches it.
            if (Directory.Exists(Path.GetDirectoryName(_pathAndFileName)))
            {
                _watcher = new FileSystemWatcher(Path.GetDirectoryName(_pathAndFileName), Path.GetFileName(_pathAndFileName));
                _watcher.Changed += File_Changed;
                _watcher.Created += File_Changed;
                _watcher.Deleted += File_Changed;
                _watcher.Renamed += File_Changed;
                _watcher.EnableRaisingEvents = true;
            }
        }

        private void File_Changed(object sender, FileSystemEventArgs e)
        {
            _dispatcher.BeginInvoke(new Action(() => FillDataPortFromFile(false)));
        }

        /// <summary>
        /// Re-reads the file (always, whatever Refresh says) and raises the events for what changed.
        /// A missing file is an empty order; a locked file is skipped until its next change.
        /// </summary>
        public void FillDataPortFromFile(bool Refresh)
        {
            string[] lines;
            try
            {
                lines = File.Exists(_pathAndFileName) ? File.ReadAllLines(_pathAndFileName) : new string[0];
            }
            catch (IOException)
            {
                return;
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }

            string checkPoint = "";
            decimal subTotal = 0, tax = 0, total = 0;
            var items = new System.Collections.Generic.List<KSDataPortLineItem>();
            foreach (string line in lines)
            {
                int eq = line.IndexOf('=');
                if (eq < 0)
                    continue;
                string key = line.Substring(0, eq).Trim().ToUpperInvariant();
                string value = line.Substring(eq + 1).Trim();
                switch (key)
                {
                    case "CHECKPOINT": checkPoint = value; break;
                    case "SUBTOTAL": subTotal = ToDecimal(value); break;
                    case "TAX": tax = ToDecimal(value); break;
                    case "TOTAL": total = ToDecimal(value); break;
                    case "ITEM":
                        // LineNumber,Description,Quantity,Price,Amount; the description may hold commas.
                        string[] f = value.Split(',');
                        if (f.Length < 5)
                            break;
                        int n;
                        int.TryParse(f[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n);
                        items.Add(new KSDataPortLineItem
                        {
                            LineNumber = n,
                            Description = string.Join(",", f, 1, f.Length - 4).Trim(),
                            Quantity = ToDecimal(f[f.Length - 3]),
                            Price = ToDecimal(f[f.Length - 2]),
                            Amount = ToDecimal(f[f.Length - 1])
                        });
                        break;
                }
            }

            // The collection is changed in place so that bound grids and lists see the new rows.
            bool itemsChanged = false;
            for (int i = 0; i < items.Count; i++)
            {
                if (i >= LineItems.Count)
                {
                    LineItems.Add(items[i]);
                    itemsChanged = true;
                }
                else if (!SameItem(LineItems[i], items[i]))
                {
                    LineItems[i] = items[i];
                    itemsChanged = true;
                }
            }
            while (LineItems.Count > items.Count)
            {
                LineItems.RemoveAt(LineItems.Count - 1);
                itemsChanged = true;
            }

            bool totalsChanged = subTotal != SubTotal || tax != Tax || total != Total;
            SubTotal = subTotal;
            Tax = tax;
            Total = total;
            bool checkPointChanged = checkPoint != LastCheckPoint;
            LastCheckPoint = checkPoint;

            if (totalsChanged || checkPointChanged)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            if (itemsChanged)
                LineItemChanged?.Invoke(this, new RoutedEventArgs());
            if (checkPointChanged)
                CheckPointChanged?.Invoke(this, new RoutedEventArgs());
        }

        private static bool SameItem(KSDataPortLineItem a, KSDataPortLineItem b)
        {
            return a.LineNumber == b.LineNumber && a.Description == b.Description && a.Quantity == b.Quantity
                && a.Price == b.Price && a.Amount == b.Amount;
        }

        private static decimal ToDecimal(string s)
        {
            decimal d;
            decimal.TryParse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out d);
            return d;
        }
    }
}
