/*
 * Focuses the server address box and moves the caret past any prefilled text, so typing appends to
 * it.
 */
using System.Windows.Controls;

namespace ZenneNor.CyleVel.UI.View.Wizard
{
    /// <summary>
    ///     Interaction logic for ServerUrlPage.xaml
    /// </summary>
    public partial class ServerUrlPage : Page
    {
        public ServerUrlPage()
        {
            InitializeComponent();
            TextBoxUrl.Focus();
            TextBoxUrl.CaretIndex = TextBoxUrl.Text.Length;
        }
    }
}
