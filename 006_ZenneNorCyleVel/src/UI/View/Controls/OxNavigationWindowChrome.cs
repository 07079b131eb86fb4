/*
 * The base of the setup wizard's window: a navigation window, centred on the screen, whose
 * built-in back and forward bar is hidden (the pages bring their own buttons).
 */
using System.Windows;
using System.Windows.Navigation;

namespace ZenneNor.CyleVel.UI.View.Controls
{
    public class OxNavigationWindowChrome : NavigationWindow
    {
        public OxNavigationWindowChrome()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowsNavigationUI = false;
            SizeToContent = SizeToContent.WidthAndHeight;
        }
    }
}
