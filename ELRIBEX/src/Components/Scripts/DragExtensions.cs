/*
 * Extension methods that search the WPF visual tree below an element for children of a given type.
 * The walk uses VisualTreeHelper, and a null starting element gives null or an empty sequence.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ELRIBEX.Components.Scripts
{
    public static class DragExtensions
    {
        /// <summary>
        /// Searches depth-first and returns the first match. Each child is tested before its own
        /// subtree, so a match inside the first child's subtree wins over a later direct child.
        /// </summary>
        public static T GetChildOfType<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Looks only at direct children, not deeper descendants. Matches are yielded lazily in
        /// child index order.
        /// </summary>
        public static IEnumerable<T> GetChildrenOfType<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    if (VisualTreeHelper.GetChild(depObj, i) is T typedChild)
                        yield return typedChild;
                }
            }
        }

        /// <summary>
        /// Yields matches in pre-order: each child comes before its descendants. A matching
        /// element's own matching descendants are included too.
        /// </summary>
        public static IEnumerable<T> GetChildrenOfTypeRecursive<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child is T typedChild)
                        yield return typedChild;

                    foreach (var descendant in child.GetChildrenOfTypeRecursive<T>())
                        yield return descendant;
                }
            }
        }
    }
}
