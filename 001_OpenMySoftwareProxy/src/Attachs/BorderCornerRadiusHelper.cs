using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace OpenMySoftwareProxy.Attachs
{
    /// <summary>
    /// Border attached properties: AutoCornerRadius rounds to a pill or circle; EnableCornerClip
    /// clips content to the rounded corners.
    /// </summary>
    public static class BorderCornerRadiusHelper
    {
        public static readonly DependencyProperty AutoCornerRadiusProperty =
            DependencyProperty.RegisterAttached(
                "AutoCornerRadius",
                typeof(bool),
                typeof(BorderCornerRadiusHelper),
                new PropertyMetadata(false, OnAutoCornerRadiusChanged));

        public static bool GetAutoCornerRadius(DependencyObject obj)
            => (bool)obj.GetValue(AutoCornerRadiusProperty);

        public static void SetAutoCornerRadius(DependencyObject obj, bool value)
            => obj.SetValue(AutoCornerRadiusProperty, value);

        private static void OnAutoCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true attaches a handler; nothing ever detaches one.
            if (d is Border border && (bool)e.NewValue)
            {
                // When the layout size changes, recalculate CornerRadius.
                border.SizeChanged += (s, ev) =>
                {
                    // Half the shorter side: a 120x40 border gets radius 20, and a 40x40 one
                    // becomes a circle.
                    var radius = System.Math.Min(border.ActualWidth, border.ActualHeight) / 2;
                    border.CornerRadius = new CornerRadius(radius);
                };
            }
        }



        public static readonly DependencyProperty EnableCornerClipProperty =
            DependencyProperty.RegisterAttached(
                "EnableCornerClip",
                typeof(bool),
                typeof(BorderCornerRadiusHelper),
                new PropertyMetadata(false, OnEnableCornerClipChanged));

        public static bool GetEnableCornerClip(DependencyObject obj)
            => (bool)obj.GetValue(EnableCornerClipProperty);
        public static void SetEnableCornerClip(DependencyObject obj, bool value)
            => obj.SetValue(EnableCornerClipProperty, value);

        private static void OnEnableCornerClipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Border border && (bool)e.NewValue)
            {
                // Loaded gives the first clip, and SizeChanged keeps it matching later sizes.
                border.Loaded += (s, ev) => UpdateClip(border);
                border.SizeChanged += (s, ev) => UpdateClip(border);
            }
        }

        private static void UpdateClip(Border border)
        {
            // The top-left radius is used for all four corners, e.g. CornerRadius 8,0,0,0 clips
            // every corner at 8.
            var radius = border.CornerRadius.TopLeft;
            border.Clip = new RectangleGeometry
            {
                Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                RadiusX = radius,
                RadiusY = radius
            };
        }
    }
}
