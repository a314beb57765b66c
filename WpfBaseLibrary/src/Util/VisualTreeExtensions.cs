/*
 * Walks the visual tree depth-first with nested lazy iterators, yielding each descendant of the
 * requested type before searching below it; the starting element itself is never yielded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace WpfBaseLibrary.Util
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Every descendant of that type, parents before their children.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                yield break;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    yield return found;
                // Recurses into every child, matched or not, so matches nested inside other
                // matches are found too.
                foreach (var descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }
    }
}
