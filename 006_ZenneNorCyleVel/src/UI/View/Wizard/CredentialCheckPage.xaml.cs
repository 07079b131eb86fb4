/*
 * The wizard page shown while the entered credentials are checked against the server.
 */
using System.Windows.Controls;

namespace ZenneNor.CyleVel.UI.View.Wizard
{
    /// <summary>
    ///     Interaction logic for CredentialCheckPage.xaml
    /// </summary>
    public partial class CredentialCheckPage : Page
    {
        public CredentialCheckPage()
        {
            InitializeComponent();
        }
    }
}
