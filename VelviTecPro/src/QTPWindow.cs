using System;
using System.Collections.Generic;
using System.Windows;
using RalteVia;

namespace VelviTecPro
{
    /// <summary>
    /// The base of every template window. Defined in code only, because MainWindow.xaml and
    /// WebBrowserWindow.xaml use it as their root.
    /// </summary>
    public class QTPWindow : Window
    {
        public QTPWindow()
        {
            CanvasWidthX = 1;
            CanvasHeightX = 1;
            DefaultMonitor = 1;
        }

        /// <summary>The template shown in this window; null until one is shown.</summary>
        public QTPTemplate QTPTemplate { get; set; }

        public List<WebBrowserWindow> WebBrowserChildren { get; set; }

        public bool CanDrag { get; set; }

        public double CanvasWidthX { get; set; }

        public double CanvasHeightX { get; set; }

        /// <summary>1-based monitor number.</summary>
        public int DefaultMonitor { get; set; }

        /// <summary>
        /// The elements of this window, and of the windows it owns, whose Tag is
        /// "window;id;name" with the given name (case ignored). Never null.
        /// </summary>
        public List<FrameworkElement> FindElementByName(string name)
        {
            List<FrameworkElement> found = new List<FrameworkElement>();
            if (string.IsNullOrEmpty(name))
                return found;
            CollectByName(this, name, found);
            foreach (Window owned in OwnedWindows)
            {
                QTPWindow window = owned as QTPWindow;
                if (window != null)
                    found.AddRange(window.FindElementByName(name));
            }
            return found;
        }

        private static void CollectByName(DependencyObject parent, string name, List<FrameworkElement> found)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                FrameworkElement element = child as FrameworkElement;
                if (element == null)
                    continue;
                string[] tagParts = element.Tag == null ? new string[0] : element.Tag.ToString().Split(';');
                if (tagParts.Length >= 3 && string.Equals(tagParts[2], name, StringComparison.OrdinalIgnoreCase) && !found.Contains(element))
                    found.Add(element);
                CollectByName(element, name, found);
            }
        }
    }
}
