/*
 * Drives animated scrolling of list boxes and handles the idle, demo-time, touch and click events
 * of the main window. ScrollToPosition reads the list's AniScrollViewer and works out a target
 * offset for one item step or one page. It then plays a Storyboard on the viewer's
 * CurrentVerticalOffset and CurrentHorizontalOffset properties. When the control's AutoScroll is
 * set, sb_Completed finds the same control again through the storyboard's tag and calls
 * ScrollToPosition, so each step starts the next one. Scroll direction lives on the QTPControl
 * (IsScrollVReversed, IsScrollHReversed) and flips at the ends of the extent, and each running
 * storyboard is kept in the window's Resources under the list's tag until sb_Completed removes it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Management;
using System.Windows.Media.Effects;
using System.Data;
using System.Data.SqlClient;
using RalteVia;
using System.Xml.Schema;
using System.Windows.Threading;
using Awesomium.Core;
using Awesomium.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using System.Printing;

using Microsoft.Win32;
using System.Linq;

namespace VelviTecPro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : QTPWindow
    {
        // Scroll ListBox when the Scroll Down/Up/Left/Right Buttons are Pressed
        void ScrollToPosition(double x, double y, ListBox TargetListBox, QTPControl SourceControl)
        {
            // A null or empty list is not animated. The start and end offsets come from the list's
            // scroll viewer and the SourceControl settings.
            if (TargetListBox == null || TargetListBox.Items == null || TargetListBox.Items.Count == 0)
            {
                return;
            }

            // The list's template must contain an AniScrollViewer. Its offsets and sizes feed
            // every calculation below, and its two Current…Offset properties are the animation
            // targets.
            AniScrollViewer TargetListBoxScrollViewer = this.FindVisualChild<AniScrollViewer>(TargetListBox);
            var scrollDuration = 0.0;

            // This is the distance to cover: the whole scrollable range in paged mode, otherwise a
            // single item. It is used only to work out the duration when ScrollSpeedPerItem is
            // set.
            double VerticalDistance = SourceControl.PagedScrolling ? TargetListBoxScrollViewer.ScrollableHeight : SourceControl.ItemHeight;
            double HorizontalDistance = SourceControl.PagedScrolling ? TargetListBoxScrollViewer.ScrollableWidth : SourceControl.ItemWidth;

            double itemHeight = SourceControl.ItemHeight;
            double itemWidth = SourceControl.ItemWidth;

            // With ScrollSpeedPerItem, ScrollDelay is a time per item and the duration grows with
            // the distance. For example, ScrollableHeight 600, ItemHeight 100 and ScrollDelay 200
            // give 6 steps and 1200 ms. In non-paged mode the distance is one item, so the result
            // equals ScrollDelay. Without the flag, ScrollDelay is the whole duration.
            if (SourceControl.ScrollSpeedPerItem)
            {
                TargetListBoxScrollViewer.UpdateLayout();
                // Any Orientation other than exactly "Horizontal" is timed with the vertical
                // distance.
                if (SourceControl.Orientation == "Horizontal")
                {
                    double StepCount = HorizontalDistance / SourceControl.ItemWidth;
                    scrollDuration = StepCount * (double)SourceControl.ScrollDelay;
                }
                else
                {
                    double StepCount = VerticalDistance / SourceControl.ItemHeight;
                    scrollDuration = StepCount * (double)SourceControl.ScrollDelay;
                }
            }
            else
            {
                scrollDuration = (double)SourceControl.ScrollDelay;
            }

            // Create a storyboard to contain the animation.
            Storyboard sb = new Storyboard();

            // Set up the animation to slowly scroll to the selected item.
            DoubleAnimation verticalAnimation = new DoubleAnimation();
            // Both animations are always added to the storyboard. The one for the axis that is not
            // scrolled keeps null From and To unless a later block assigns them.
            DoubleAnimation HorizontalAnimation = new DoubleAnimation();

            // The comparison is case-sensitive, so a value such as "vertical" matches neither
            // branch here.
            if (SourceControl.Orientation == "Vertical")
            {
                // A paged move shifts by ScrollCount items, not by the viewport; for example,
                // ItemHeight 100 and ScrollCount 3 move 300 pixels. AccelerationRatio 0.3 and
                // DecelerationRatio 0.2 spend the first 30% of the duration speeding up and the
                // last 20% slowing down.
                if (SourceControl.PagedScrolling)
                {
                    if (SourceControl.IsScrollVReversed)
                    {
                        verticalAnimation.From = TargetListBoxScrollViewer.VerticalOffset;
                        verticalAnimation.To = (TargetListBoxScrollViewer.VerticalOffset - (itemHeight * (double)SourceControl.ScrollCount));
                        verticalAnimation.AccelerationRatio = 0.3;
                        verticalAnimation.DecelerationRatio = 0.2;
                    }
                    else
                    {
                        verticalAnimation.From = TargetListBoxScrollViewer.VerticalOffset;
                        verticalAnimation.To = (TargetListBoxScrollViewer.VerticalOffset + (itemHeight * (double)SourceControl.ScrollCount));
                        verticalAnimation.AccelerationRatio = 0.3;
                        verticalAnimation.DecelerationRatio = 0.2;
                    }
                }
                else
                {
                    // Item-step mode works in item units: the current offset rounded up, the next
                    // offset one item further in the current direction, the viewport size in whole
                    // items, the index of the first item after the step, and the item count of the
                    // extent.
                    double _vOffSet = Math.Ceiling(TargetListBoxScrollViewer.VerticalOffset);
                    double _nVOffSet = SourceControl.IsScrollVReversed ? (_vOffSet - itemHeight) : (_vOffSet + itemHeight);
                    double _vSize = Math.Round(TargetListBoxScrollViewer.ViewportHeight / itemHeight);
                    var _vFirst = Math.Ceiling(_nVOffSet / itemHeight);
                    var _vLast = Math.Ceiling(TargetListBoxScrollViewer.ExtentHeight / itemHeight);

                    // This branch runs when scrolling is reversed and the rounded current offset
                    // is 0 or less. It switches to forward and steps down one item. Example:
                    // offset 0 and ItemHeight 100 give a next offset of -100, and -100 + 100 = 0
                    // qualifies.
                    if (_nVOffSet + itemHeight <= 0 && SourceControl.IsScrollVReversed)
                    {
                        SourceControl.IsScrollVReversed = false;

                        verticalAnimation.From = TargetListBoxScrollViewer.VerticalOffset;
                        verticalAnimation.To = verticalAnimation.From + itemHeight;
                    }
                    else if (_vFirst + _vSize > _vLast && !SourceControl.IsScrollVReversed)
                    {
                        // The forward step would leave less than a full viewport of items.
                        // Example: offset 700, ItemHeight 100, viewport 300 and extent 1000 give
                        // first item 8, size 3 and count 10, and 8 + 3 > 10. With AutoReverse the
                        // direction flips and the list steps back one item; otherwise the
                        // animation restarts at the top, from 0 to one item.
                        if (SourceControl.AutoReverse)
                        {
                            SourceControl.IsScrollVReversed = true;
                            verticalAnimation.From = TargetListBoxScrollViewer.VerticalOffset;
                            verticalAnimation.To = verticalAnimation.From - itemHeight;
                        }
                        else
                        {
                            verticalAnimation.From = 0;
                            verticalAnimation.To = itemHeight;
                        }
                    }
                    else
                    {
                        // An ordinary step runs from the rounded current offset to one item
                        // further in the current direction.
                        verticalAnimation.From = _vOffSet;
                        verticalAnimation.To = _nVOffSet;
                    }

                }
            }
            else if (SourceControl.Orientation == "Horizontal")
            {
                // This is the same paged move as the vertical branch, along the width: ItemWidth ×
                // ScrollCount in either direction.
                if (SourceControl.PagedScrolling)
                {
                    if (SourceControl.IsScrollHReversed)
                    {
                        HorizontalAnimation.From = TargetListBoxScrollViewer.HorizontalOffset;
                        HorizontalAnimation.To = (TargetListBoxScrollViewer.HorizontalOffset - (itemWidth * (double)SourceControl.ScrollCount));
                        HorizontalAnimation.AccelerationRatio = 0.3;
                        HorizontalAnimation.DecelerationRatio = 0.2;
                    }
                    else
                    {
                        HorizontalAnimation.From = TargetListBoxScrollViewer.HorizontalOffset;
                        HorizontalAnimation.To = (TargetListBoxScrollViewer.HorizontalOffset + (itemWidth * (double)SourceControl.ScrollCount));
                        HorizontalAnimation.AccelerationRatio = 0.3;
                        HorizontalAnimation.DecelerationRatio = 0.2;
                    }
                }
                else
                {
                    // Horizontal item-step mode mirrors the vertical calculation with widths:
                    // rounded offset, next offset, items per viewport, first item after the step,
                    // and item count of the extent.
                    double _hOffSet = Math.Ceiling(TargetListBoxScrollViewer.HorizontalOffset);
                    double _nHOffSet = SourceControl.IsScrollHReversed ? (_hOffSet - itemWidth) : (_hOffSet + itemWidth);
                    double _hSize = Math.Round(TargetListBoxScrollViewer.ViewportWidth / itemWidth);
                    var _hFirst = Math.Ceiling(_nHOffSet / itemWidth);
                    var _hLast = Math.Ceiling(TargetListBoxScrollViewer.ExtentWidth / itemWidth);

                    // Scrolling is reversed and the rounded offset is at or before 0, so it flips
                    // to forward and steps right one item.
                    if (_nHOffSet + itemWidth <= 0 && SourceControl.IsScrollHReversed)
                    {
                        SourceControl.IsScrollHReversed = false;
                        HorizontalAnimation.From = TargetListBoxScrollViewer.HorizontalOffset;
                        HorizontalAnimation.To = HorizontalAnimation.From + itemWidth;
                    }
                    else if (_hFirst + _hSize > _hLast && !SourceControl.IsScrollHReversed)
                    {
                        // The forward step would run past the last full viewport. With AutoReverse
                        // it flips and steps back one item; without it, it restarts from 0 to one
                        // item.
                        if (SourceControl.AutoReverse)
                        {
                            SourceControl.IsScrollHReversed = true;
                            HorizontalAnimation.From = TargetListBoxScrollViewer.HorizontalOffset;
                            HorizontalAnimation.To = HorizontalAnimation.From - itemWidth;
                        }
                        else
                        {
                            HorizontalAnimation.From = 0;
                            HorizontalAnimation.To = itemWidth;
                        }
                    }
                    else
                    {
                        HorizontalAnimation.From = _hOffSet;
                        HorizontalAnimation.To = _nHOffSet;
                    }
                }
            }

            // In paged mode these end checks run whatever the Orientation is, and they replace the
            // values chosen above. When the right edge is shown (offset + viewport ≥ extent, which
            // also holds when the content fits the viewport), AutoReverse flips to reverse and
            // moves back ScrollCount items. Otherwise the animation starts one viewport to the
            // left of 0 and moves ScrollCount items forward.
            if (SourceControl.PagedScrolling && TargetListBoxScrollViewer.HorizontalOffset + TargetListBoxScrollViewer.ViewportWidth >= TargetListBoxScrollViewer.ExtentWidth)
            {
                if (SourceControl.AutoReverse)
                {
                    SourceControl.IsScrollHReversed = true;
                    HorizontalAnimation.From = TargetListBoxScrollViewer.HorizontalOffset;
                    HorizontalAnimation.To = (TargetListBoxScrollViewer.HorizontalOffset - (itemWidth * (double)SourceControl.ScrollCount));
                }
                else
                {
                    HorizontalAnimation.From = (0 - TargetListBoxScrollViewer.ViewportWidth);
                    HorizontalAnimation.To = (0 - TargetListBoxScrollViewer.ViewportWidth + (itemWidth * (double)SourceControl.ScrollCount));
                }
            }
            // Reverse travel that has reached the left edge turns forward again. This runs after
            // the check above, so a list whose content fits its width is set to reverse and then
            // straight back to forward within the same call.
            if (SourceControl.AutoReverse && SourceControl.PagedScrolling && TargetListBoxScrollViewer.HorizontalOffset <= 0 && SourceControl.IsScrollHReversed)
            {
                SourceControl.IsScrollHReversed = false;
                HorizontalAnimation.From = TargetListBoxScrollViewer.HorizontalOffset;
                HorizontalAnimation.To = (TargetListBoxScrollViewer.HorizontalOffset + (itemWidth * (double)SourceControl.ScrollCount));
            }

            // This is the same end check for the bottom edge. With AutoReverse it flips and moves
            // up ScrollCount items; without it, it starts one viewport above 0 and moves down
            // ScrollCount items.
            if (SourceControl.PagedScrolling && TargetListBoxScrollViewer.VerticalOffset + TargetListBoxScrollViewer.ViewportHeight >= TargetListBoxScrollViewer.ExtentHeight)
            {
                if (SourceControl.AutoReverse)
                {
                    SourceControl.IsScrollVReversed = true;
                    verticalAnimation.From = TargetListBoxScrollViewer.VerticalOffset;
                    verticalAnimation.To = (TargetListBoxScrollViewer.VerticalOffset - (itemHeight * (double)SourceControl.ScrollCount));
                }
                else
                {
                    verticalAnimation.From = (0 - TargetListBoxScrollViewer.ViewportHeight);
                    verticalAnimation.To = (0 - TargetListBoxScrollViewer.ViewportHeight + (itemHeight * (double)SourceControl.ScrollCount));
                }
            }
            // Reverse travel at the top moves down ScrollCount items with AutoReverse. Without
            // AutoReverse a message box is shown and the animation values stay as set above. The
            // reverse flag is cleared in both cases.
            if (SourceControl.PagedScrolling && TargetListBoxScrollViewer.VerticalOffset <= 0 && SourceControl.IsScrollVReversed)
            {
                if (SourceControl.AutoReverse)
                {
                    verticalAnimation.From = TargetListBoxScrollViewer.VerticalOffset;
                    verticalAnimation.To = (TargetListBoxScrollViewer.VerticalOffset + (itemHeight * (double)SourceControl.ScrollCount));
                }
                else
                {
                    MessageBox.Show("Move to the Last Page");
                }
                SourceControl.IsScrollVReversed = false;
            }

            // Both axes share the duration from the speed calculation above.
            verticalAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(scrollDuration));
            HorizontalAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(scrollDuration));
            // Configure the storyboard to animate the offsets of the 
            // scrollviewer.
            sb.SetValue(FrameworkElement.TagProperty, TargetListBox.Tag.ToString());
            // The storyboard's Tag holds the list's Tag text. sb_Completed reads it back and
            // splits it at ';' into the window tag and the control id.
            sb.Children.Add(verticalAnimation);
            sb.Children.Add(HorizontalAnimation);
            // The targets are the viewer's CurrentVerticalOffset and CurrentHorizontalOffset
            // dependency properties, because a ScrollViewer's VerticalOffset and HorizontalOffset
            // are read-only and cannot be animated directly.
            Storyboard.SetTarget(verticalAnimation, TargetListBoxScrollViewer);
            Storyboard.SetTargetProperty(verticalAnimation, new PropertyPath(AniScrollViewer.CurrentVerticalOffsetProperty));
            Storyboard.SetTarget(HorizontalAnimation, TargetListBoxScrollViewer);
            Storyboard.SetTargetProperty(HorizontalAnimation, new PropertyPath(AniScrollViewer.CurrentHorizontalOffsetProperty));

            // --------------- NEW CODE ADDED TO FIX AUTO/REVERSE STIUFF ------------------------
            if (SourceControl.PagedScrolling)
            {
                // In paged mode an extra animation is added on the axis opposite to Orientation,
                // lasting ScrollPauseDelay plus the scroll time. A storyboard's length defaults to
                // its longest child, so Completed, and with AutoScroll the next step, comes only
                // after that pause. For example, a 1200 ms scroll and a 3000 ms pause give 4200 ms
                // between steps.
                DoubleAnimation VAni = new DoubleAnimation();
                VAni.From = TargetListBoxScrollViewer.VerticalOffset;
                VAni.To = TargetListBoxScrollViewer.VerticalOffset;

                VAni.Duration = new Duration(TimeSpan.FromMilliseconds((double)SourceControl.ScrollPauseDelay + scrollDuration));

                sb.Children.Add(VAni);
                Storyboard.SetTarget(VAni, TargetListBoxScrollViewer);

                // Here the Orientation test ignores case, unlike the branches above.
                if (SourceControl.Orientation.ToUpper() == "VERTICAL")
                {
                    Storyboard.SetTargetProperty(VAni, new PropertyPath(AniScrollViewer.CurrentHorizontalOffsetProperty));
                }
                else
                {
                    Storyboard.SetTargetProperty(VAni, new PropertyPath(AniScrollViewer.CurrentVerticalOffsetProperty));
                }
            }

            // --------------- END NEW CODE ADDED TO FIX AUTO/REVERSE STIUFF ------------------------


            if (SourceControl.AutoScroll)
            {
                // With AutoScroll, completion re-enters through sb_Completed, which calls this
                // method again, so each finished step starts the next one.
                sb.Completed += new EventHandler(sb_Completed);
            }
            // Begin the animation.
            sb.Begin();

            try
            {
                // The running storyboard is kept in the window resources under the list's tag.
                // ResourceDictionary.Add throws when the key already exists; the empty catch
                // ignores that, so the earlier entry stays in place until sb_Completed removes it.
                this.Resources.Add(TargetListBox.Tag.ToString(), sb);
            }
            catch { }
        }

        void __ScrollToPosition(double x, double y, ListBox TargetListBox, QTPControl SourceControl)
        {
            // This variant builds both axis animations from the same settings but judges the end
            // of the range from flags read before any animation is set up, and it uses the x and y
            // arguments. It does not subscribe sb_Completed, so each call animates one step only.
            if (TargetListBox == null || TargetListBox.Items == null || TargetListBox.Items.Count == 0)
            {
                return;
            }
            AniScrollViewer TargetListBoxScrollViewer = this.FindVisualChild<AniScrollViewer>(TargetListBox);
            var scrollDuration = 0.0;

            double VerticalDistance = SourceControl.PagedScrolling ? TargetListBoxScrollViewer.ScrollableHeight : SourceControl.ItemHeight;
            double HorizontalDistance = SourceControl.PagedScrolling ? TargetListBoxScrollViewer.ScrollableWidth : SourceControl.ItemWidth;

            // The end-of-page flags are read once here from the current offsets, before any
            // direction flip in this call.
            bool AtVerticalEndOfPage = TargetListBoxScrollViewer.VerticalOffset + TargetListBoxScrollViewer.ViewportHeight >= TargetListBoxScrollViewer.ExtentHeight;
            bool AtHorizontalEndOfPage = TargetListBoxScrollViewer.HorizontalOffset + TargetListBoxScrollViewer.ViewportWidth >= TargetListBoxScrollViewer.ExtentWidth;

            if (SourceControl.ScrollSpeedPerItem)
            {
                TargetListBoxScrollViewer.UpdateLayout();
                if (SourceControl.Orientation == "Horizontal")
                {
                    double StepCount = HorizontalDistance / SourceControl.ItemWidth;
                    scrollDuration = StepCount * (double)SourceControl.ScrollDelay;
                }
                else
                {
                    double StepCount = VerticalDistance / SourceControl.ItemHeight;
                    scrollDuration = StepCount * (double)SourceControl.ScrollDelay;
                }
            }
            else
            {
                scrollDuration = (double)SourceControl.ScrollDelay;
            }

            double itemHeight = SourceControl.ItemHeight;

            // Create a storyboard to contain the animation.
            Storyboard sb = new Storyboard();

            // Set up the animation to slowly scroll to the selected item.
            DoubleAnimation verticalAnimation = new DoubleAnimation();
            // In paged mode the list moves back ScrollCount items when reversed, animates from 0
            // to 0 when the bottom is already shown, and otherwise moves forward ScrollCount
            // items.
            if (SourceControl.PagedScrolling)
            {
                if (SourceControl.IsScrollVReversed)
                {
                    verticalAnimation.From = TargetListBoxScrollViewer.VerticalOffset;
                    verticalAnimation.To = (TargetListBoxScrollViewer.VerticalOffset - (itemHeight * (double)SourceControl.ScrollCount));
                    verticalAnimation.AccelerationRatio = 0.3;
                    verticalAnimation.DecelerationRatio = 0.2;
                }
                else if (AtVerticalEndOfPage)
                {
                    verticalAnimation.From = 0;
                    verticalAnimation.To = 0;
                    verticalAnimation.AccelerationRatio = 0.3;
                    verticalAnimation.DecelerationRatio = 0.2;
                }
                else
                {
                    verticalAnimation.From = TargetListBoxScrollViewer.VerticalOffset;
                    verticalAnimation.To = (TargetListBoxScrollViewer.VerticalOffset + (itemHeight * (double)SourceControl.ScrollCount));
                    verticalAnimation.AccelerationRatio = 0.3;
                    verticalAnimation.DecelerationRatio = 0.2;
                }
            }
            else if (SourceControl.IsScrollVReversed)
            {
                TargetListBoxScrollViewer.UpdateLayout();
                // For a reversed item step at the top, the step starts from the caller's y and
                // moves one item up; otherwise it starts from the current offset and moves one
                // item up.
                if (TargetListBoxScrollViewer.VerticalOffset <= 0)
                {
                    verticalAnimation.From = y;
                    verticalAnimation.To = y - SourceControl.ItemHeight;
                }
                else
                {
                    verticalAnimation.From = TargetListBoxScrollViewer.VerticalOffset;
                    verticalAnimation.To = TargetListBoxScrollViewer.VerticalOffset - SourceControl.ItemHeight;
                }
            }
            else if (AtVerticalEndOfPage)
            {
                // Moving forward with the bottom already shown restarts from 0 and moves to one
                // item.
                verticalAnimation.From = 0;
                TargetListBoxScrollViewer.UpdateLayout();
                verticalAnimation.To = SourceControl.ItemHeight;
            }
            else
            {
                verticalAnimation.From = TargetListBoxScrollViewer.VerticalOffset;
                TargetListBoxScrollViewer.UpdateLayout();
                // In non-paged mode VerticalDistance equals ItemHeight, so this advances one item.
                verticalAnimation.To = TargetListBoxScrollViewer.VerticalOffset + VerticalDistance;
            }
            verticalAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(scrollDuration));

            // With AutoReverse in paged mode, reaching the bottom flips to reverse and moves up
            // ScrollCount items, and reaching the top while reversed flips back and moves down.
            // The second test runs after the first, so content that fits the viewport ends this
            // call moving forward.
            if (SourceControl.AutoReverse && SourceControl.PagedScrolling)
            {
                if (TargetListBoxScrollViewer.VerticalOffset + TargetListBoxScrollViewer.ViewportHeight >= TargetListBoxScrollViewer.ExtentHeight)
                {
                    if (SourceControl.AutoReverse)
                    {
                        SourceControl.IsScrollVReversed = true;
                        verticalAnimation.From = TargetListBoxScrollViewer.VerticalOffset;
                        verticalAnimation.To = (TargetListBoxScrollViewer.VerticalOffset - (itemHeight * (double)SourceControl.ScrollCount));
                    }
                    else
                    {
                        verticalAnimation.From = (0 - TargetListBoxScrollViewer.ViewportHeight);
                        verticalAnimation.To = (0 - TargetListBoxScrollViewer.ViewportHeight + (itemHeight * (double)SourceControl.ScrollCount));
                    }
                }
                if (TargetListBoxScrollViewer.VerticalOffset <= 0 && SourceControl.IsScrollVReversed)
                {
                    SourceControl.IsScrollVReversed = false;
                    verticalAnimation.From = TargetListBoxScrollViewer.VerticalOffset;
                    verticalAnimation.To = (TargetListBoxScrollViewer.VerticalOffset + (itemHeight * (double)SourceControl.ScrollCount));
                }
            }

            // The horizontal animation repeats the vertical rules using widths and the x argument.
            double itemWidth = SourceControl.ItemWidth;
            DoubleAnimation horizontalAnimation = new DoubleAnimation();
            if (SourceControl.PagedScrolling)
            {
                if (SourceControl.IsScrollHReversed)
                {
                    horizontalAnimation.From = TargetListBoxScrollViewer.HorizontalOffset;
                    horizontalAnimation.To = (TargetListBoxScrollViewer.HorizontalOffset - (itemWidth * (double)SourceControl.ScrollCount));
                    horizontalAnimation.AccelerationRatio = 0.3;
                    horizontalAnimation.DecelerationRatio = 0.2;
                }
                else if (AtHorizontalEndOfPage)
                {
                    // With the right edge shown in paged mode the animation stays at 0, and no
                    // acceleration ratios are set in this case.
                    horizontalAnimation.From = 0;
                    horizontalAnimation.To = 0;
                }
                else
                {
                    horizontalAnimation.From = TargetListBoxScrollViewer.HorizontalOffset;
                    horizontalAnimation.To = (TargetListBoxScrollViewer.HorizontalOffset + (itemWidth * (double)SourceControl.ScrollCount));
                    horizontalAnimation.AccelerationRatio = 0.3;
                    horizontalAnimation.DecelerationRatio = 0.2;
                }
            }
            else if (SourceControl.IsScrollHReversed)
            {
                TargetListBoxScrollViewer.UpdateLayout();
                // For a reversed item step at the left edge, the step starts from the caller's x
                // and moves one item left.
                if (TargetListBoxScrollViewer.HorizontalOffset <= 0)
                {
                    horizontalAnimation.From = x;
                    horizontalAnimation.To = x - SourceControl.ItemWidth;
                }
                else
                {
                    horizontalAnimation.From = TargetListBoxScrollViewer.HorizontalOffset;
                    horizontalAnimation.To = TargetListBoxScrollViewer.HorizontalOffset - SourceControl.ItemWidth;
                }
            }
            else
            {
                TargetListBoxScrollViewer.UpdateLayout();
                // Moving forward with the right edge shown restarts from 0 and moves to one item
                // width.
                if (AtHorizontalEndOfPage)
                {
                    horizontalAnimation.From = 0;
                    horizontalAnimation.To = (SourceControl.ItemWidth);
                }
                else
                {
                    horizontalAnimation.From = TargetListBoxScrollViewer.HorizontalOffset;
                    horizontalAnimation.To = TargetListBoxScrollViewer.HorizontalOffset + HorizontalDistance;
                }
            }
            horizontalAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(scrollDuration));

            // At the right edge with AutoReverse, the horizontal direction flips to reverse and
            // the list moves back ScrollCount items.
            if (SourceControl.AutoReverse && SourceControl.PagedScrolling && TargetListBoxScrollViewer.HorizontalOffset + TargetListBoxScrollViewer.ViewportWidth >= TargetListBoxScrollViewer.ExtentWidth)
            {
                if (SourceControl.AutoReverse)
                {
                    SourceControl.IsScrollHReversed = true;
                    horizontalAnimation.From = TargetListBoxScrollViewer.HorizontalOffset;
                    horizontalAnimation.To = (TargetListBoxScrollViewer.HorizontalOffset - (itemWidth * (double)SourceControl.ScrollCount));
                }
                else
                {
                    horizontalAnimation.From = (0 - TargetListBoxScrollViewer.ViewportWidth);
                    horizontalAnimation.To = (0 - TargetListBoxScrollViewer.ViewportWidth + (itemWidth * (double)SourceControl.ScrollCount));
                }

            }
            // Reverse travel that reaches the left edge flips to forward and moves right
            // ScrollCount items; this runs after the check above.
            if (SourceControl.AutoReverse && SourceControl.PagedScrolling && TargetListBoxScrollViewer.HorizontalOffset <= 0 && SourceControl.IsScrollHReversed)
            {
                SourceControl.IsScrollHReversed = false;
                horizontalAnimation.From = TargetListBoxScrollViewer.HorizontalOffset;
                horizontalAnimation.To = (TargetListBoxScrollViewer.HorizontalOffset + (itemWidth * (double)SourceControl.ScrollCount));
            }

            sb.SetValue(FrameworkElement.TagProperty, TargetListBox.Tag.ToString());

            // Configure the storyboard to animate the offsets of the 
            // scrollviewer.
            sb.Children.Add(verticalAnimation);
            sb.Children.Add(horizontalAnimation);
            Storyboard.SetTarget(verticalAnimation, TargetListBoxScrollViewer);
            Storyboard.SetTargetProperty(verticalAnimation, new PropertyPath(AniScrollViewer.CurrentVerticalOffsetProperty));
            Storyboard.SetTarget(horizontalAnimation, TargetListBoxScrollViewer);
            Storyboard.SetTargetProperty(horizontalAnimation, new PropertyPath(AniScrollViewer.CurrentHorizontalOffsetProperty));

            // --------------- NEW CODE ADDED TO FIX AUTO/REVERSE STIUFF ------------------------
            if (SourceControl.PagedScrolling)
            {
                DoubleAnimation VAni = new DoubleAnimation();
                VAni.From = TargetListBoxScrollViewer.VerticalOffset;
                VAni.To = TargetListBoxScrollViewer.VerticalOffset;

                VAni.Duration = new Duration(TimeSpan.FromMilliseconds((double)SourceControl.ScrollPauseDelay + scrollDuration));

                sb.Children.Add(VAni);
                Storyboard.SetTarget(VAni, TargetListBoxScrollViewer);

                // The pause animation again goes on the axis opposite to Orientation, and the test
                // ignores case.
                if (SourceControl.Orientation.ToUpper() == "VERTICAL")
                {
                    Storyboard.SetTargetProperty(VAni, new PropertyPath(AniScrollViewer.CurrentHorizontalOffsetProperty));
                }
                else
                {
                    Storyboard.SetTargetProperty(VAni, new PropertyPath(AniScrollViewer.CurrentVerticalOffsetProperty));
                }
            }

            // The storyboard plays one way only; direction changes come from IsScrollVReversed and
            // IsScrollHReversed instead.
            if (SourceControl.PagedScrolling)
            {
                sb.AutoReverse = false;
            }
            // Begin the animation.
            sb.Begin();

            try
            {
                this.Resources.Add(TargetListBox.Tag.ToString(), sb);
            }
            catch { }
        }

        void sb_Completed(object sender, EventArgs e)
        {
            // This handler runs when an auto-scroll storyboard finishes. The sender is the
            // storyboard's root clock, whose Timeline is the Storyboard itself.
            ClockGroup myClockGroup = sender as ClockGroup;
            Storyboard MyStopStoryBoard = myClockGroup.Timeline as Storyboard;
            if (MyStopStoryBoard != null)
            {
                // After stopping, the entry stored under the tag is removed so the next
                // ScrollToPosition call can add its storyboard under the same key.
                MyStopStoryBoard.Stop();
                object TagData = MyStopStoryBoard.GetValue(FrameworkElement.TagProperty);
                Storyboard StoredSB = (Storyboard)this.TryFindResource(TagData.ToString());
                if (StoredSB != null)
                {
                    this.Resources.Remove(TagData.ToString());
                }

                // The tag must contain a ';'. The part before it names the window, and the part
                // after it is the control id searched through that window template's control tree.
                // If either lookup fails, no new storyboard is started and auto-scrolling stops
                // here.
                QTPWindow CallingQTPWindow = FindQTPWindowByTag(TagData.ToString().Split(new char[] { ';' })[0]);
                if (CallingQTPWindow == null)
                {
                    return;
                }
                QTPControl SourceControl = FindQTPControlById(CallingQTPWindow.QTPTemplate.QTPControls, TagData.ToString().Split(new char[] { ';' })[1]);
                if (SourceControl == null)
                {
                    return;
                }

                // Each element named after the control is cast to ListBox, so every such element
                // must be a ListBox. Lists with fewer than two items are not scrolled again.
                List<FrameworkElement> FrameworkElements = FindElementByName(SourceControl.Name);

                foreach (FrameworkElement thisFE in FrameworkElements)
                {
                    ListBox TargetListBox = (ListBox)thisFE;
                    if (TargetListBox.Items.Count >= 2)
                    {
                        AniScrollViewer TargetListBoxScrollViewer = this.FindVisualChild<AniScrollViewer>(TargetListBox);
                        if (TargetListBoxScrollViewer == null)
                        {
                            // A list without an AniScrollViewer ends the handler, so any lists
                            // after it in FrameworkElements are skipped as well.
                            return;
                        }

                        // x and y are the largest reachable offsets on each axis, extent minus
                        // viewport.
                        ScrollToPosition(TargetListBoxScrollViewer.ExtentWidth - TargetListBoxScrollViewer.ViewportWidth, TargetListBoxScrollViewer.ExtentHeight - TargetListBoxScrollViewer.ViewportHeight, TargetListBox, SourceControl);
                    }
                }
            }

        }

        void WWWWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                // Closing a child window also closes its owner when that owner is a QTPWindow. A
                // missing owner, or any failure while closing, is caught and ignored.
                Window w = sender as Window;

                QTPWindow OwnerWindow = w.Owner as QTPWindow;
                OwnerWindow.Close();
            }
            catch (Exception)
            {
            }
        }
        private void PrepareSubChild(QTPControl thisQTChild, QTPControl thisControl, double SubCanvasWidthX, double SubCanvasHeightX, string WindowID)
        {
            // The control and, recursively, all its descendants get fresh ids from CurrentMaxID,
            // parent before children. Position and size are scaled by the canvas factors: Top and
            // Height by the height factor, Left and Width by the width factor. For example, Left
            // 40 and SubCanvasWidthX 1.5 give 60. Each call scales again, so a tree must pass
            // through this only once.
            thisQTChild.Id = CurrentMaxID + 1;
            CurrentMaxID += 1;
            thisQTChild.Top = thisQTChild.Top * SubCanvasHeightX;
            thisQTChild.Left = thisQTChild.Left * SubCanvasWidthX;
            thisQTChild.Width = thisQTChild.Width * SubCanvasWidthX;
            thisQTChild.Height = thisQTChild.Height * SubCanvasHeightX;
            if (thisQTChild.QTChildren != null && thisQTChild.QTChildren.Count > 0)
            {
                foreach (QTPControl thisQTSubChild in thisQTChild.QTChildren)
                {
                    PrepareSubChild(thisQTSubChild, thisControl, SubCanvasWidthX, SubCanvasHeightX, WindowID);
                }
            }
        }
        private void Timer_DateTime_Tick(object sender, EventArgs e)
        {
            /* First, we'll get the last user input with our trusty LASTINPUTINFO struct (which we made)
            * We can initialize now because we know what's required of us
            */
            var lastInPut = new LASTINPUTINFO
            {
                cbSize = Convert.ToUInt32(Marshal.SizeOf(typeof(LASTINPUTINFO)))
            };

            // now we set the size explicitly.
            lastInPut.cbSize = Convert.ToUInt32(Marshal.SizeOf(lastInPut));

            // now get the last input time with the correct syntax
            GetLastInputInfo(ref lastInPut);

            #region TRIAL EXPIRATION
            // The limit is checked on every tick, so the cutoff is noticed at the first tick after
            // 60 minutes.
            if (isDemo == true)
            {
                TimeSpan demoLength = DateTime.Now - velviTecProOpenDate;
                // The demo edition ends once 60 minutes have passed since velviTecProOpenDate.
                if (demoLength.TotalMinutes >= 60)
                {
                    App.Current.Shutdown();
                    MessageBox.Show("This demo of VelviTecPro has been running for 1 hour and will exit.  Please register VelviTecPro to avoid this limitation.");
                }
            }
            #endregion

            // Idle time is the current tick count minus the tick count of the last input, both as
            // unsigned 32-bit values, so the subtraction still gives the right span after
            // Environment.TickCount wraps around. The IdleTime setting is in seconds and is turned
            // into milliseconds for the comparison.
            try
            {
                /* now we get the amount of time since the last recorded input
                    * SystemUpTime - the Last input time
                    * should be self-explanatory
                    */
                uint dwIdleTime = (unchecked((uint)Environment.TickCount) - lastInPut.dwTime);
                // for checking if time expired
                int interval = VelviTecPro.Properties.Settings.Default.IdleTime * 1000;

                // time since the idle macros last ran
                var sinceLastIdle = DateTime.Now.Subtract(LastIdle);

                #region Idle Test - IF count down to 0, then execute "Idle" macros (if applicable)
                // Idle macros run only when three things hold: the user has been idle for at least
                // the interval, macros exist, and the interval has also passed since the last run.
                // Example: IdleTime 30 gives 30000 ms. After 31 s without input and 40 s since
                // LastIdle, the macros run and LastIdle is reset, so a user who stays idle
                // triggers them again only after another 30 s.
                if (dwIdleTime >= interval && QTPIdleMacros != null && QTPIdleMacros.Count > 0 && sinceLastIdle.TotalSeconds * 1000 >= interval)
                {

                    LastIdle = DateTime.Now;
                    RunMacros(QTPIdleMacros, "Idle", "0", "0");
                }
                #endregion
            }
            catch
            {
                // Any exception in the idle check shows the message once; TickError keeps later
                // failures silent while it stays true.
                if (TickError == false)
                {
                    ShowMessage("Idle Time Error.  Please restart this computer.");
                    TickError = true;
                }
            }

            // Without a date/time list there is nothing more to refresh on this tick.
            if (DateTimeControls == null)
            {
                return;
            }
            // A copy is walked, so null entries can be removed from the list on the way.
            foreach (QTPControl thisControl in DateTimeControls.ToList())
            {
                if (thisControl == null)
                {
                    DateTimeControls.Remove(thisControl);
                    continue;
                }
                // Access DateTime Property to Update Any Time/Date Objects that have not been executed
                // by the button methods.
                if (thisControl.DateTimeFormat == null)
                {
                    // A control with a null format ends the whole pass, so later controls in the
                    // list are not refreshed on this tick.
                    return;
                }
                thisControl.DateTimeFormat = thisControl.DateTimeFormat;
            }
        }

        // Get the Last Recorded Input
        public static uint GetIdleTime()
        {
            // Returns the milliseconds since the last user input, measured against the WMI-based
            // uptime rather than Environment.TickCount. When the current count is below the last
            // input count, 0 is returned instead of a wrapped unsigned value.
            LASTINPUTINFO lastInPut = new LASTINPUTINFO();
            lastInPut.cbSize = (uint)Marshal.SizeOf(lastInPut);
            GetLastInputInfo(ref lastInPut);

            uint CurrentTickCount = (uint)GetTicksSinceBoot();
            uint LastInputTickCount = lastInPut.dwTime;
            if (CurrentTickCount < LastInputTickCount)
            {
                return 0;
            }
            // The boot time is queried again here, so the result comes from a slightly later
            // reading than the one used in the check above.
            return (uint)GetTicksSinceBoot() - lastInPut.dwTime;
        }

        // Time since last boot
        public static Int64 GetTicksSinceBoot()
        {
            // Computes the milliseconds since the operating system started, from the
            // LastBootUpTime of the primary Win32_OperatingSystem instance in WMI. If the query
            // returns no rows, the boot time stays at now and the elapsed time is zero.
            DateTime LastBootUpTime = DateTime.Now;
            //this is the WMI query text
            SelectQuery query = new SelectQuery("SELECT LastBootUpTime FROM Win32_OperatingSystem WHERE Primary='true'");
            //attach the WMI query VIA Searcher class
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            //get the dateTime                                            
            foreach (System.Management.ManagementObject mo in searcher.Get())
            {
                // The WMI value is a DMTF date string converted to a local DateTime; if several
                // rows came back, the last one would win.
                LastBootUpTime = ManagementDateTimeConverter.ToDateTime(mo.Properties["LastBootUpTime"].Value.ToString());
            }
            //get the time spend from LastBootUpTime to now
            TimeSpan Dif = DateTime.Now - LastBootUpTime;
            // Ticks are 100-nanosecond units, so dividing by TicksPerMillisecond gives
            // milliseconds before the fixed offset is subtracted. For example, 2 hours gives
            // 7,200,000 ms, and then 5030 is taken off.
            return Dif.Ticks / TimeSpan.TicksPerMillisecond - 5030;
        }

        void thisFE_TouchUp(object sender, TouchEventArgs e)
        {
            // Ends the touch feedback by restoring a 1:1 scale about the element's centre.
            FrameworkElement thisFE = sender as FrameworkElement;
            thisFE.RenderTransform = new ScaleTransform(1, 1);
            thisFE.RenderTransformOrigin = new Point(0.5, 0.5);
        }
        private QTPControl FindQTPControlById(List<QTPControl> TargetControls, string ID)
        {
            // Searches the control tree depth-first by id: each control is compared before its
            // children, and the first match in that order is returned, or null if none matches.
            // Ids are compared as text, so ID must be the exact ToString form of the number, such
            // as "12".
            foreach (QTPControl thisQTPC in TargetControls)
            {
                if (thisQTPC.Id.ToString() == ID)
                {
                    return thisQTPC;
                }
                if (thisQTPC.QTChildren != null && thisQTPC.QTChildren.Count > 0)
                {
                    QTPControl SubQTPC = FindQTPControlById(thisQTPC.QTChildren, ID);

                    if (SubQTPC != null)
                    {
                        return SubQTPC;
                    }
                }
            }
            return null;
        }

        void thisFE_TouchDown(object sender, TouchEventArgs e)
        {
            // The touch is always marked handled, even when touch events are turned off in
            // settings. A click is raised only when TouchEvents or AllEvents is on and
            // MyisMouseDown is false.
            e.Handled = true;
            if (!VelviTecPro.Properties.Settings.Default.TouchEvents && !VelviTecPro.Properties.Settings.Default.AllEvents)
            {
                return;
            }
            if (MyisMouseDown == false)
            {
                PerformClick(sender as FrameworkElement);
            }
        }
        void thisFE_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With both ClickEvents and AllEvents off, the press is swallowed without a click.
            // Every path marks the preview event handled, so ordinary handlers of the bubbling
            // MouseLeftButtonDown never receive this press.
            if (!VelviTecPro.Properties.Settings.Default.ClickEvents && !VelviTecPro.Properties.Settings.Default.AllEvents)
            {
                e.Handled = true;
                return;
            }
            if (MyisMouseDown == false)
            {
                e.Handled = true;
                PerformClick(sender as FrameworkElement);
            }
            e.Handled = true;
        }
    }
}
