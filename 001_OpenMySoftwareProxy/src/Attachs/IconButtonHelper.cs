using System.Windows;
using System.Windows.Media;

namespace OpenMySoftwareProxy.Attachs
{
    /// <summary>
    /// Holds a Geometry for a button icon. There is no change callback, so any drawing comes from
    /// templates that bind to it.
    /// </summary>
    public static class IconButtonHelper
    {
        public static readonly DependencyProperty PathDataProperty =
            DependencyProperty.RegisterAttached(
                "PathData",
                typeof(Geometry),
                typeof(IconButtonHelper),
                new PropertyMetadata(null));

        public static Geometry GetPathData(DependencyObject obj) => (Geometry)obj.GetValue(PathDataProperty);
        public static void SetPathData(DependencyObject obj, Geometry value) => obj.SetValue(PathDataProperty, value);
    }
}
