/*
 * Attached bool property for ScrollViewer. Setting it to true scrolls the viewer to its top; on
 * any other element it does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZenneNor.CyleVel.UI.View.Helper
{
    public class ScrollViewerBehavior
    {
        public static readonly DependencyProperty AutoScrollToTopProperty =
            DependencyProperty.RegisterAttached("AutoScrollToTop",
                typeof(bool),
                typeof(ScrollViewerBehavior),
                new PropertyMetadata(false, (o, e) =>
                {
                    if (!(o is ScrollViewer ctrl)) return;
                    // The callback fires only when the value changes, so to scroll again the value
                    // must go back to false before being set to true.
                    if ((bool) e.NewValue)
                    {
                        ctrl.ScrollToTop();
                    }
                }));

        public static bool GetAutoScrollToTop(DependencyObject obj)
        {
            return (bool) obj.GetValue(AutoScrollToTopProperty);
        }

        public static void SetAutoScrollToTop(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollToTopProperty, value);
        }
    }
}
