/*
 * Helpers that walk the Silverlight visual tree. RegisterScrollBottomHandler waits for Loaded,
 * finds the first vertical ScrollBar among the element's descendants with
 * GetVisualChildCollection, and raises the handler whenever the bar's value comes within 5 of its
 * maximum. VisualTreeAdapter exposes one node's children and parent through ILinqTree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using System.Collections;
using System.Linq;

namespace Pelretix.Extensions
{
    public static class UIExtensions
    {
        #region [ Public Extension Methods ]

        /// <summary>
        /// Registers a handler that is raised when the vertical ScrollBar
        /// inside the element (such as a ListBox) reaches its bottom
        /// </summary>
        public static void RegisterScrollBottomHandler(this FrameworkElement element, EventHandler handler)
        {
            // The search waits for Loaded so the template's parts are in the visual tree; if no
            // vertical ScrollBar is found, nothing is hooked, and a bar already hooked by an
            // earlier Loaded is not hooked again.
            ScrollBar hooked = null;
            element.Loaded += (sender, e) =>
            {
                var scrollBars = element.GetVisualChildCollection<ScrollBar>();
                ScrollBar sb = scrollBars.FirstOrDefault(x => x.Orientation == Orientation.Vertical);
                if (sb == null || sb == hooked)
                    return;
                hooked = sb;
                sb.ValueChanged += (ss, ee) =>
                {
                    object value = sb.GetValue(ScrollBar.ValueProperty);
                    object valMax = sb.GetValue(ScrollBar.MaximumProperty);
                    if (value != null && valMax != null)
                    {
                        double d = (double) value;
                        // The handler fires on every change at or past Maximum minus 5, so it can
                        // run several times near the bottom: with Maximum 400, a value of 396
                        // fires and 394 does not.
                        double bottom = (double) valMax - 5d;
                        if (d >= bottom&&handler!=null)
                        {
                            handler(element, EventArgs.Empty);
                        }
                    }
                }; 
            };
        }

        public static List<T> GetVisualChildCollection<T>(this DependencyObject parent) where T : UIElement
        {
            List<T> visualCollection = new List<T>();
            GetVisualChildCollection(parent, visualCollection);
            return visualCollection;
        }

        /// <summary>
        /// Searches depth first and does not descend into a match, so a T nested inside another T
        /// is not collected.
        /// </summary>
        private static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : UIElement
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                
                if (child is T)
                {
                    visualCollection.Add(child as T);
                }
                else if (child != null)
                {
                    GetVisualChildCollection(child, visualCollection);
                }
            }
        }
        #endregion
    }

    public class VisualTreeAdapter : ILinqTree<DependencyObject>
    {
        DependencyObject _item;
        public VisualTreeAdapter(DependencyObject item)
        {
            _item = item;
        }
        /// <summary>
        /// The sequence is lazy, so the child count is read again each time it is enumerated.
        /// </summary>
        public IEnumerable<DependencyObject> Children()
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(_item);            
            for (int i = 0; i < childrenCount; i++)
                yield return VisualTreeHelper.GetChild(_item, i);
        }

        public DependencyObject Parent
        {
            get { return VisualTreeHelper.GetParent(_item); }
        }
    }
}
