/*
 * The wizard page that explains why the account cannot be set up (no drive, no groupware, server
 * not allowed).
 */
using System.Windows.Controls;

namespace ZenneNor.CyleVel.UI.View.Wizard
{
    /// <summary>
    ///     Interaction logic for ErrorPage.xaml
    /// </summary>
    public partial class ErrorPage : Page
    {
        public ErrorPage()
        {
            InitializeComponent();
        }
    }
}
