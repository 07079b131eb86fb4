/*
 * Lists the requests the synchronisation has executed. CreateViewService builds it for
 * RequestHistoryViewModel.
 */
using ZenneNor.CyleVel.UI.View.Controls;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for RequestHistoryWindow.xaml
    /// </summary>
    public partial class RequestHistoryWindow : OxWindowChrome
    {
        public RequestHistoryWindow()
        {
            InitializeComponent();
        }
    }
}
