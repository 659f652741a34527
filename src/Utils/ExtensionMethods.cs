/*
 * Locates one element on screen relative to another.
 */
namespace Pelretix.Utils
{
    using System.Windows;
    using Microsoft.Phone.Controls;
    using GalaSoft.MvvmLight.Ioc;
    using System.Windows.Controls;

    public static class ExtensionMethods
    {
        public static Point GetRelativePosition(this UIElement element, UIElement other)
        {
            // Transforming the element's origin gives its top-left corner in the other element's
            // coordinates.
            return element.TransformToVisual(other).Transform(new Point(0, 0));
        }
    }

}
