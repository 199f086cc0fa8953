/*
 * Turns a left-button drag on a registered ListBox into scrolling of the first ScrollViewer found
 * inside it. StartIntercepting attaches three preview mouse handlers once per list box, and
 * StopIntercepting detaches them. A press records the point, each move while the button is held
 * scrolls by the distance since the last point, and the release ends the drag. The drag flag and
 * the last point are static, so all registered list boxes share them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace VelviTecPro
{
    /// <summary>
    /// While the pointer is over a data view, a left-button drag scrolls it along its panning
    /// axis, as a touch swipe does.
    /// </summary>
    public static class InterceptMouse
    {
        /// <summary>
        /// Because Add and Remove return false on a repeat, handlers are never attached twice to
        /// one list box, nor detached from one that was never registered.
        /// </summary>
        private static readonly HashSet<ListBox> Intercepted = new HashSet<ListBox>();
        private static Point _lastPoint;
        private static bool _dragging;

        public static void StartIntercepting(ListBox listBox)
        {
            if (listBox == null || !Intercepted.Add(listBox))
                return;
            listBox.PreviewMouseLeftButtonDown += ListBox_PreviewMouseLeftButtonDown;
            listBox.PreviewMouseMove += ListBox_PreviewMouseMove;
            listBox.PreviewMouseLeftButtonUp += ListBox_PreviewMouseLeftButtonUp;
        }

        public static void StopIntercepting(ListBox listBox)
        {
            if (listBox == null || !Intercepted.Remove(listBox))
                return;
            listBox.PreviewMouseLeftButtonDown -= ListBox_PreviewMouseLeftButtonDown;
            listBox.PreviewMouseMove -= ListBox_PreviewMouseMove;
            listBox.PreviewMouseLeftButtonUp -= ListBox_PreviewMouseLeftButtonUp;
            // Clears the shared flag, so a drag left open here is not continued by mouse moves
            // over another registered list box.
            _dragging = false;
        }

        private static void ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _lastPoint = e.GetPosition((IInputElement)sender);
            _dragging = true;
        }

        private static void ListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dragging = false;
        }

        private static void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragging || e.LeftButton != MouseButtonState.Pressed)
                return;
            ScrollViewer viewer = FindScrollViewer((DependencyObject)sender);
            if (viewer == null)
                return;
            Point point = e.GetPosition((IInputElement)sender);
            // The content follows the pointer. Dragging left from X 100 to X 70 raises
            // HorizontalOffset by 30. The same sign rule applies vertically.
            if (viewer.PanningMode != PanningMode.VerticalOnly)
                viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset + _lastPoint.X - point.X);
            if (viewer.PanningMode != PanningMode.HorizontalOnly)
                viewer.ScrollToVerticalOffset(viewer.VerticalOffset + _lastPoint.Y - point.Y);
            _lastPoint = point;
        }

        private static ScrollViewer FindScrollViewer(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // Depth-first search: the first ScrollViewer in child order wins, and null comes
                // back when the subtree has none.
                ScrollViewer viewer = child as ScrollViewer ?? FindScrollViewer(child);
                if (viewer != null)
                    return viewer;
            }
            return null;
        }
    }
}
