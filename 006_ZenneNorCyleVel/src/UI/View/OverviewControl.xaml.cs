/*
 * The tray icon's overview popup: transfers in progress and the latest activities. The tray shows
 * it as a custom balloon and closes it when its view model asks to close.
 */
using System.Windows.Controls;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for OverviewControl.xaml
    /// </summary>
    public partial class OverviewControl : UserControl
    {
        public OverviewControl()
        {
            InitializeComponent();
        }
    }
}
