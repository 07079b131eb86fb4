/*
 * The base of the client's windows. In its plainest form it is a standard window with the
 * client's defaults: centred on the screen and sized to its content.
 */
using System.Windows;

namespace ZenneNor.CyleVel.UI.View.Controls
{
    public class OxWindowChrome : Window
    {
        public OxWindowChrome()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
        }
    }
}
