/*
 * Stand-in for the MetroInMotion tilt effect, outside code that can't be had here; linked into the
 * phone project only. Written from its callers (PhotoWall, DanbaoUserControl, SearchView):
 * SetTilt(element, amount) makes the element tilt toward the touch point while it is pressed, by
 * the given amount, and spring back when it is released.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Pelretix.Utils
{
    /// <summary>
    /// Setting the Tilt attached property from zero to another amount on a FrameworkElement
    /// subscribes to its mouse events. Pressing turns its PlaneProjection toward the touch point
    /// and pushes it back by that amount. Releasing or leaving eases all three projection values
    /// back to zero with an elastic animation.
    /// </summary>
    public static class MetroInMotion
    {
        // 按下处最多倾斜 amount * 5 度, 并向里压下 amount * 10
        private const double DEGREES_PER_AMOUNT = 5;
        private const double DEPTH_PER_AMOUNT = 10;

        public static readonly DependencyProperty TiltProperty = DependencyProperty.RegisterAttached("Tilt",
            typeof(double), typeof(MetroInMotion), new PropertyMetadata(0.0, OnTiltChanged));

        public static double GetTilt(DependencyObject element)
        {
            return (double)element.GetValue(TiltProperty);
        }

        public static void SetTilt(DependencyObject element, double amount)
        {
            element.SetValue(TiltProperty, amount);
        }

        private static void OnTiltChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element == null || (double)e.OldValue != 0)
            {
                return;
            }
            element.MouseLeftButtonDown += (sender, args) => TiltTo(element, args.GetPosition(element));
            element.MouseLeftButtonUp += (sender, args) => SpringBack(element);
            element.MouseLeave += (sender, args) => SpringBack(element);
        }

        private static void TiltTo(FrameworkElement element, Point touch)
        {
            if (element.ActualWidth <= 0 || element.ActualHeight <= 0)
            {
                return;
            }
            PlaneProjection projection = element.Projection as PlaneProjection;
            if (projection == null)
            {
                projection = new PlaneProjection();
                element.Projection = projection;
            }
            double amount = GetTilt(element);
            // -1 (左/上边) .. 1 (右/下边)
            double x = touch.X / element.ActualWidth * 2 - 1;
            double y = touch.Y / element.ActualHeight * 2 - 1;
            projection.RotationY = -x * amount * DEGREES_PER_AMOUNT;
            projection.RotationX = y * amount * DEGREES_PER_AMOUNT;
            projection.GlobalOffsetZ = -amount * DEPTH_PER_AMOUNT;
        }

        private static void SpringBack(FrameworkElement element)
        {
            PlaneProjection projection = element.Projection as PlaneProjection;
            if (projection == null)
            {
                return;
            }
            Storyboard storyboard = new Storyboard();
            foreach (string property in new[] { "RotationX", "RotationY", "GlobalOffsetZ" })
            {
                DoubleAnimation animation = new DoubleAnimation
                {
                    To = 0,
                    Duration = new Duration(TimeSpan.FromMilliseconds(300)),
                    EasingFunction = new ElasticEase { Oscillations = 1, Springiness = 5 }
                };
                Storyboard.SetTarget(animation, projection);
                Storyboard.SetTargetProperty(animation, new PropertyPath(property));
                storyboard.Children.Add(animation);
            }
            storyboard.Begin();
        }
    }
}
