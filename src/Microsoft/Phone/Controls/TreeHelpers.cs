/*
 * Extension methods that walk up the visual tree from an element toward the root through
 * VisualTreeHelper.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Phone.Controls
{
    internal static class TreeHelpers
    {
        /// <summary>
        /// Lazily yields parents, excluding the node, and stops at the root or at a parent that is
        /// not a FrameworkElement.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetVisualAncestors(this FrameworkElement node)
        {
            var parent = node.GetVisualParent();
            while (parent != null)
            {
                yield return parent;
                parent = parent.GetVisualParent();
            }
        }

        public static FrameworkElement GetVisualParent(this FrameworkElement node)
        {
            return VisualTreeHelper.GetParent(node) as FrameworkElement;
        }
    }
}
