/*
 * Lays out items as a grid of same-size tiles. The two panels differ only in axis and in the names
 * of their size properties; both hand their children, tile size and available or final size to
 * TileLayout, with byColumn false or true. Measure sizes every child to exactly one tile and
 * reports the grid's extent. Arrange recomputes how many tiles fit per line from the final size
 * and places child i on line i / perLine at position i % perLine. A change to either tile size
 * re-runs both passes through the AffectsMeasure and AffectsArrange flags.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RalteVia
{
    /// <summary>
    /// Items panel of a data view: equal tiles of ChildWidth x ChildHeight, filled row by row and
    /// wrapped at the available width. Every child is realised, so scroll offsets are in pixels.
    /// </summary>
    public class VirtualizingTilePanel : Panel
    {
        /// <summary>
        /// Default tile is 100 x 100; the slot size is fixed, so a child's own desired size never
        /// widens or narrows its tile.
        /// </summary>
        public static readonly DependencyProperty ChildWidthProperty = DependencyProperty.Register("ChildWidth",
            typeof(double), typeof(VirtualizingTilePanel), new FrameworkPropertyMetadata(100.0,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty ChildHeightProperty = DependencyProperty.Register("ChildHeight",
            typeof(double), typeof(VirtualizingTilePanel), new FrameworkPropertyMetadata(100.0,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public double ChildWidth
        {
            get { return (double)GetValue(ChildWidthProperty); }
            set { SetValue(ChildWidthProperty, value); }
        }

        public double ChildHeight
        {
            get { return (double)GetValue(ChildHeightProperty); }
            set { SetValue(ChildHeightProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return TileLayout.Measure(InternalChildren, ChildWidth, ChildHeight, availableSize, false);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            TileLayout.Arrange(InternalChildren, ChildWidth, ChildHeight, finalSize, false);
            // Returns finalSize unchanged, so the panel takes all the space it is given even when
            // the tiles cover less.
            return finalSize;
        }
    }

    /// <summary>
    /// The horizontal data view's items panel: tiles of HorizontalChildWidth x
    /// HorizontalChildHeight, filled column by column and wrapped at the available height.
    /// </summary>
    public class HorizontalVirtualizingTilePanel : Panel
    {
        public static readonly DependencyProperty HorizontalChildWidthProperty = DependencyProperty.Register(
            "HorizontalChildWidth", typeof(double), typeof(HorizontalVirtualizingTilePanel),
            new FrameworkPropertyMetadata(100.0,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty HorizontalChildHeightProperty = DependencyProperty.Register(
            "HorizontalChildHeight", typeof(double), typeof(HorizontalVirtualizingTilePanel),
            new FrameworkPropertyMetadata(100.0,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public double HorizontalChildWidth
        {
            get { return (double)GetValue(HorizontalChildWidthProperty); }
            set { SetValue(HorizontalChildWidthProperty, value); }
        }

        public double HorizontalChildHeight
        {
            get { return (double)GetValue(HorizontalChildHeightProperty); }
            set { SetValue(HorizontalChildHeightProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Same layout with the axes swapped: lines become columns placed left to right, each
            // filled top to bottom up to the available height.
            return TileLayout.Measure(InternalChildren, HorizontalChildWidth, HorizontalChildHeight, availableSize, true);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            TileLayout.Arrange(InternalChildren, HorizontalChildWidth, HorizontalChildHeight, finalSize, true);
            return finalSize;
        }
    }

    /// <summary>
    /// Shared layout of the two tile panels. A line runs along the rows (or, for byColumn, down
    /// the columns) and holds as many tiles as fit; an unbounded extent keeps all on one line.
    /// </summary>
    internal static class TileLayout
    {
        /// <summary>
        /// An infinite extent or a non-positive tile size puts every tile on one line. Math.Max
        /// keeps the result at least 1, so the divisions in Measure and Arrange never divide by
        /// zero, even with no children. Example: extent 250 and tile 100 give floor(2.5) = 2;
        /// extent 80 gives 0, which is raised to 1.
        /// </summary>
        private static int PerLine(int count, double extent, double tile)
        {
            if (double.IsInfinity(extent) || tile <= 0)
                return Math.Max(1, count);
            return Math.Max(1, (int)Math.Floor(extent / tile));
        }

        public static Size Measure(UIElementCollection children, double width, double height, Size available, bool byColumn)
        {
            Size tile = new Size(width, height);
            // Every child is measured with exactly the tile size, whatever it would like, before
            // any counting.
            foreach (UIElement child in children)
                child.Measure(tile);

            int count = children.Count;
            int perLine = PerLine(count, byColumn ? available.Height : available.Width, byColumn ? height : width);
            // Capped by count, so a single short line is reported only as long as its tiles.
            int across = Math.Min(count, perLine);
            int lines = (count + perLine - 1) / perLine;

            return byColumn ? new Size(lines * width, across * height) : new Size(across * width, lines * height);
        }

        public static void Arrange(UIElementCollection children, double width, double height, Size final, bool byColumn)
        {
            // Recomputed from final, which can differ from the size given to Measure, so the wrap
            // point follows the arranged size.
            int perLine = PerLine(children.Count, byColumn ? final.Height : final.Width, byColumn ? height : width);
            for (int i = 0; i < children.Count; i++)
            {
                int line = i / perLine;
                int place = i % perLine;
                Point at = byColumn ? new Point(line * width, place * height) : new Point(place * width, line * height);
                children[i].Arrange(new Rect(at, new Size(width, height)));
            }
        }
    }
}
