/*
 * Walks the visual tree upward from an element, itself included, returning the nearest one of type
 * T, or null if none.
 */
using System.Windows;
using System.Windows.Media;

namespace Lornetec.CompareTool.CompareSelector;

internal static class VisualTreeExtensions
{
    public static T? FindAncestor<T>(this DependencyObject? current) where T : DependencyObject
    {
        while (current is not null)
        {
            if (current is T match)
                return match;

            current = VisualTreeHelper.GetParent(current);
        }

        return null;
    }
}
