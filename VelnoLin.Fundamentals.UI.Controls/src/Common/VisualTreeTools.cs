/*
 * Walks up from an element to its first ancestor of a given type. The visual parent is followed
 * where there is one, otherwise the logical parent, so content elements and popup roots are
 * passed too.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace VelnoLin.Fundamentals.UI.Controls.Common
{
    public static class VisualTreeTools
    {
        /// <summary>
        /// The nearest ancestor of type T, or null; the element itself is not considered.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            return TryFindParent<T>(child, null);
        }

        /// <summary>
        /// The nearest ancestor of type T for which the condition holds (any, when it is null), or
        /// null when there is none.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child, Func<T, bool> condition) where T : DependencyObject
        {
            var parent = GetParent(child);
            while (parent != null)
            {
                if (parent is T found && (condition == null || condition(found)))
                {
                    return found;
                }

                parent = GetParent(parent);
            }

            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }

            var parent = element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
