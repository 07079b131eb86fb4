/*
 * The list of synchronisation errors (quarantine): errors can be grouped, checked and marked as
 * resolved. CreateViewService builds it for the sync-error view model.
 */
using ZenneNor.CyleVel.UI.View.Controls;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for ErrorWindow.xaml
    /// </summary>
    public partial class ErrorWindow : OxWindowChrome
    {
        public ErrorWindow()
        {
            InitializeComponent();
        }
    }
}
