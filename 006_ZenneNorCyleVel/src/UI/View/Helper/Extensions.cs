/*
 * Depth-first search of the visual tree for the first descendant of type T; the reference visual
 * itself is never tested.
 */
using System.Windows;
using System.Windows.Media;

namespace ZenneNor.CyleVel.UI.View.Helper
{
    public static class Extensions
    {
        public static T GetVisualChild<T>(this Visual referenceVisual) where T : Visual
        {
            Visual child = null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(referenceVisual); i++)
            {
                child = VisualTreeHelper.GetChild(referenceVisual, i) as Visual;

                if (child != null && child is T)
                {
                    break;
                }

                if (child != null)
                {
                    // Each child's subtree is searched before its next sibling; a null result
                    // falls through to the next sibling, and a tree with no match yields null.
                    child = GetVisualChild<T>(child);

                    if (child != null && child is T)
                    {
                        break;
                    }
                }
            }

            return child as T;
        }
    }
}
