/*
 * Code-behind for the last wizard page: it puts keyboard focus on the Finish button and lets
 * Return toggle a check box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenneNor.CyleVel.UI.View.Wizard
{
    /// <summary>
    ///     Interaction logic for FinishedPage.xaml
    /// </summary>
    public partial class FinishedPage : Page
    {
        public FinishedPage()
        {
            InitializeComponent();
            ButtonFinish.Focus();
        }

        private void UIElement_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (!(sender is CheckBox checkbox)) return;

            if (e.Key == Key.Return)
            {
                // IsChecked is a nullable bool, so a three-state box left at null stays null;
                // marking the event handled stops it bubbling further.
                checkbox.IsChecked = !checkbox.IsChecked;
                e.Handled = true;
            }
        }
    }
}
