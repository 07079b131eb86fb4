/*
 * Asks for the pattern and the description of a new file filter. CreateViewService builds it for
 * CreateFileFilterViewModel.
 */
using ZenneNor.CyleVel.UI.View.Controls;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for CreateFileFilterWindow.xaml
    /// </summary>
    public partial class CreateFileFilterWindow : OxWindowChrome
    {
        public CreateFileFilterWindow()
        {
            InitializeComponent();
        }
    }
}
