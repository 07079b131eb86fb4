/*
 * Walks up the visual tree and returns the nearest ancestor of the requested type, or null at the
 * root; the starting element itself is never matched.
 */
using System.Windows;
using System.Windows.Media;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public static class UiHelper
    {
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(child);
            if (parent == null) return null;

            if (parent is T) return parent as T;

            return FindVisualParent<T>(parent);
        }
    }
}
