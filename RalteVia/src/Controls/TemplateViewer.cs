using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RalteVia
{
    /// <summary>
    /// Hosts the canvas of a template. UpdateContent puts the new canvas in place at once; with a
    /// transition the old canvas stays beside it until the animation ends and is then removed.
    /// </summary>
    public class TemplateViewer : ContentControl
    {
        private static readonly TimeSpan TransitionTime = TimeSpan.FromMilliseconds(600);

        private Canvas _contentCanvas;

        /// <summary>
        /// The last canvas passed to UpdateContent; null once Content has been reset.
        /// </summary>
        public Canvas ContentCanvas
        {
            get { return Content == null ? null : _contentCanvas; }
        }

        /// <summary>
        /// Shows c. Without animate, or without any transition flag, the old canvas is replaced
        /// directly. Otherwise the first flag set picks the transition: color fades out through
        /// black and in again, mask wipes the new canvas in from the left, perspective turns it in
        /// about its centre, fade cross-fades.
        /// </summary>
        public void UpdateContent(Canvas c, bool animate = false, bool color = false, bool mask = false,
            bool perspective = false, bool fade = false)
        {
            Canvas oldCanvas = ContentCanvas;
            if (oldCanvas == c)
                return;
            _contentCanvas = c;

            if (!animate || oldCanvas == null || c == null || !(color || mask || perspective || fade))
            {
                Content = c;
                return;
            }

            // The old canvas may still sit in the host of an unfinished transition.
            Panel oldHost = oldCanvas.Parent as Panel;
            if (oldHost != null)
                oldHost.Children.Remove(oldCanvas);
            else
                Content = null;

            Grid host = new Grid();
            host.Children.Add(oldCanvas);
            host.Children.Add(c);
            Content = host;

            Duration whole = new Duration(TransitionTime);
            Transform oldTransform = c.RenderTransform;
            AnimationTimeline driver;

            if (color)
            {
                TimeSpan half = TimeSpan.FromTicks(TransitionTime.Ticks / 2);
                host.Background = Brushes.Black;
                oldCanvas.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, 0, new Duration(half)));
                DoubleAnimationUsingKeyFrames fadeIn = new DoubleAnimationUsingKeyFrames();
                fadeIn.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                fadeIn.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(half)));
                fadeIn.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TransitionTime)));
                driver = fadeIn;
                driver.Completed += (s, e) => Finish(host, oldCanvas, c, oldTransform);
                c.BeginAnimation(UIElement.OpacityProperty, driver);
            }
            else if (mask)
            {
                GradientStop shown = new GradientStop(Colors.Black, 0);
                GradientStop hidden = new GradientStop(Colors.Transparent, 0);
                LinearGradientBrush wipe = new LinearGradientBrush();
                wipe.StartPoint = new Point(0, 0.5);
                wipe.EndPoint = new Point(1, 0.5);
                wipe.GradientStops.Add(shown);
                wipe.GradientStops.Add(hidden);
                c.OpacityMask = wipe;
                driver = new DoubleAnimation(0, 1, whole);
                driver.Completed += (s, e) => Finish(host, oldCanvas, c, oldTransform);
                shown.BeginAnimation(GradientStop.OffsetProperty, driver);
                hidden.BeginAnimation(GradientStop.OffsetProperty, new DoubleAnimation(0, 1, whole));
            }
            else if (perspective)
            {
                ScaleTransform turn = new ScaleTransform();
                c.RenderTransformOrigin = new Point(0.5, 0.5);
                c.RenderTransform = turn;
                oldCanvas.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, 0, whole));
                driver = new DoubleAnimation(0, 1, whole);
                driver.Completed += (s, e) => Finish(host, oldCanvas, c, oldTransform);
                turn.BeginAnimation(ScaleTransform.ScaleXProperty, driver);
            }
            else
            {
                oldCanvas.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, 0, whole));
                driver = new DoubleAnimation(0, 1, whole);
                driver.Completed += (s, e) => Finish(host, oldCanvas, c, oldTransform);
                c.BeginAnimation(UIElement.OpacityProperty, driver);
            }
        }

        /// <summary>
        /// Removes the old canvas and, unless another transition has begun since, lets the new
        /// one drop the animated values.
        /// </summary>
        private void Finish(Grid host, Canvas oldCanvas, Canvas c, Transform oldTransform)
        {
            if (oldCanvas.Parent == host)
                host.Children.Remove(oldCanvas);
            oldCanvas.BeginAnimation(UIElement.OpacityProperty, null);

            if (_contentCanvas == c)
            {
                c.BeginAnimation(UIElement.OpacityProperty, null);
                c.OpacityMask = null;
                c.RenderTransform = oldTransform;
                host.Background = null;
            }
        }
    }
}
