/*
 * Serializable colour settings: a QTPGradient carries its own list of QTPGradientStop values,
 * which QTPColorConverter turns into a brush, and QTPDropShadow holds a shadow's settings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace RalteVia
{
    /// <summary>
    /// A colour setting of a control or template: an image, a radial or a linear gradient.
    /// </summary>
    [Serializable]
    public class QTPGradient
    {
        /// <summary>
        /// QTPColorConverter compares this ignoring case: "IMAGE" uses ImageSource, "RADIAL" uses
        /// OriginX/OriginY, and any other value, null included, gives a linear gradient from the
        /// start points to the end points.
        /// </summary>
        public string Type { get; set; }
        public string ImageSource { get; set; }
        public double OriginX { get; set; }
        public double OriginY { get; set; }
        public double StartPoint1 { get; set; }
        public double StartPoint2 { get; set; }
        public double EndPoint1 { get; set; }
        public double EndPoint2 { get; set; }
        public List<QTPGradientStop> GradientStops { get; set; }

        public QTPGradient()
        {
            // The setter can still replace the list with null; QTPColorConverter then adds no
            // stops.
            GradientStops = new List<QTPGradientStop>();
        }
    }

    [Serializable]
    public class QTPGradientStop
    {
        public Color GradientColor { get; set; }
        public double Offset { get; set; }
    }

    [Serializable]
    public class QTPDropShadow
    {
        /// <summary>
        /// The drop-shadow converters show ShadowDepth and BlurRadius as text, and "0" when there
        /// is no shadow.
        /// </summary>
        public double ShadowDepth { get; set; }
        public double BlurRadius { get; set; }
        public Color ShadowColor { get; set; }
    }
}
