/*
 * Puts keyboard focus on the user name or email box as soon as the sign-in page is created.
 */
using System.Windows.Controls;

namespace ZenneNor.CyleVel.UI.View.Wizard
{
    /// <summary>
    ///     Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : Page
    {
        public WelcomePage()
        {
            InitializeComponent();
            TxtUsernameOrEmail.Focus();
        }
    }
}
