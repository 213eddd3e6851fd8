/*
 * Recursively searches the WPF visual tree depth-first and collects every descendant of the
 * requested type. Each match comes before its own descendants, siblings follow in child-index
 * order, and the starting object itself is never included.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SampleApp
{
    public static class DependencyObjectExtension
    {
        public static List<TChild> FindChildren<TChild>(this DependencyObject d) where TChild : DependencyObject
        {
            var result = new List<TChild>();

            // Only the visual tree is walked, so elements not yet loaded or templated are not
            // found.
            var count = VisualTreeHelper.GetChildrenCount(d);

            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(d, i);

                if (child is TChild) result.Add(child as TChild);

                foreach (var item in FindChildren<TChild>(child))
                {
                    result.Add(item);
                }
            }

            return result;
        }
    }
}
