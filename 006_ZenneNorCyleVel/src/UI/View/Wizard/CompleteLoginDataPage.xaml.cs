/*
 * Wizard page for entering a username and password, with focus starting in the username box.
 */
using System.Windows.Controls;

namespace ZenneNor.CyleVel.UI.View.Wizard
{
    public partial class CompleteLoginDataPage
    {
        public CompleteLoginDataPage()
        {
            InitializeComponent();
            TextBoxUsername.Focus();
        }
    }
}
