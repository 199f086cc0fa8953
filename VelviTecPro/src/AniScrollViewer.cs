using System.Windows;
using System.Windows.Controls;

namespace VelviTecPro
{
    /// <summary>
    /// A ScrollViewer whose offsets can be animated by a storyboard.
    /// </summary>
    public class AniScrollViewer : ScrollViewer
    {
        public static readonly DependencyProperty CurrentVerticalOffsetProperty =
            DependencyProperty.Register("CurrentVerticalOffset", typeof(double), typeof(AniScrollViewer),
                new PropertyMetadata(0.0, OnVerticalOffsetChanged));

        public static readonly DependencyProperty CurrentHorizontalOffsetProperty =
            DependencyProperty.Register("CurrentHorizontalOffset", typeof(double), typeof(AniScrollViewer),
                new PropertyMetadata(0.0, OnHorizontalOffsetChanged));

        public double CurrentVerticalOffset
        {
            get { return (double)GetValue(CurrentVerticalOffsetProperty); }
            set { SetValue(CurrentVerticalOffsetProperty, value); }
        }

        public double CurrentHorizontalOffset
        {
            get { return (double)GetValue(CurrentHorizontalOffsetProperty); }
            set { SetValue(CurrentHorizontalOffsetProperty, value); }
        }

        // Only an animated value scrolls: stopping a storyboard reverts the value to its base,
        // and acting on that would jump the list back to the start between steps.
        private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AniScrollViewer viewer = (AniScrollViewer)d;
            if (DependencyPropertyHelper.GetValueSource(viewer, CurrentVerticalOffsetProperty).IsAnimated)
                viewer.ScrollToVerticalOffset(System.Math.Max(0, (double)e.NewValue));
        }

        private static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AniScrollViewer viewer = (AniScrollViewer)d;
            if (DependencyPropertyHelper.GetValueSource(viewer, CurrentHorizontalOffsetProperty).IsAnimated)
                viewer.ScrollToHorizontalOffset(System.Math.Max(0, (double)e.NewValue));
        }
    }
}
