/*
 * Draws a string as a vector shape: the text and font properties are turned into an outline
 * geometry through FormattedText, which Shape then fills and strokes. The outline is cached in
 * _geometry. A change to any of the four properties clears the cache through OnTextChanged, and
 * their AffectsMeasure and AffectsRender flags make layout read DefiningGeometry again, so the
 * outline is rebuilt lazily on that read.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RalteVia
{
    /// <summary>
    /// A shape whose geometry is the outline of its text, so Fill paints the letters and Stroke
    /// draws their edges. It always sits in a Viewbox, so the font size is fixed: one template
    /// cell (100 units) high.
    /// </summary>
    public class TextPath : Shape
    {
        /// <summary>
        /// Em size given to FormattedText; the outline's coordinates scale with this value and the
        /// font alone, not with the size layout gives the shape.
        /// </summary>
        private const double TextSize = 100;

        /// <summary>
        /// Cached outline; null means the next DefiningGeometry read must rebuild it.
        /// </summary>
        private Geometry _geometry;

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(TextPath), new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                OnTextChanged));

        /// <summary>
        /// Each font property also registers OnTextChanged, since a new typeface changes the
        /// outline just as new text does.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty = TextElement.FontFamilyProperty.AddOwner(
            typeof(TextPath), new FrameworkPropertyMetadata(SystemFonts.MessageFontFamily,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                OnTextChanged));

        public static readonly DependencyProperty FontWeightProperty = TextElement.FontWeightProperty.AddOwner(
            typeof(TextPath), new FrameworkPropertyMetadata(FontWeights.Normal,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                OnTextChanged));

        public static readonly DependencyProperty FontStyleProperty = TextElement.FontStyleProperty.AddOwner(
            typeof(TextPath), new FrameworkPropertyMetadata(FontStyles.Normal,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                OnTextChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        /// <summary>
        /// Only drops the cache, so several property changes in a row lead to one rebuild, on the
        /// next DefiningGeometry read.
        /// </summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextPath)d)._geometry = null;
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                if (_geometry == null)
                {
                    // Null or empty text yields Geometry.Empty, which is cached like any other
                    // outline until a property changes.
                    if (string.IsNullOrEmpty(Text))
                        _geometry = Geometry.Empty;
                    else
                    {
                        // PixelsPerDip comes from this element's current DPI for the glyph
                        // metrics; the brush argument does not affect the geometry built from it.
                        FormattedText formatted = new FormattedText(Text, CultureInfo.CurrentUICulture,
                            FlowDirection.LeftToRight,
                            new Typeface(FontFamily, FontStyle, FontWeight, FontStretches.Normal),
                            TextSize, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                        // Origin (0,0) puts the top-left of the text's line box at the shape's
                        // top-left corner.
                        _geometry = formatted.BuildGeometry(new Point(0, 0));
                    }
                }
                return _geometry;
            }
        }
    }
}
