/*
 * Hosts SharingViewModel for the item being shared and closes when the view model asks. It also
 * lets the keyboard open the combo boxes in the invited list and runs the role chosen in one.
 */
using System.Windows.Input;
using ZenneNor.CyleVel.UI.View.Controls;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    public partial class SharingWindow
    {
        public SharingWindow(string itemToShare)
        {
            InitializeComponent();
            
            DataContext = new SharingViewModel(itemToShare);
            ((SharingViewModel)DataContext).RequestClosing += OnRequestClosing;
            UserSelectionControl.Focus();
        }

        private void OnRequestClosing(object sender, System.EventArgs eventArgs)
        {
            Close();
        }

        private void UIElement_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return or Space opens the drop-down of the combo box that raised the event, so its
            // choices can be reached without a mouse.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                var cb = (System.Windows.Controls.ComboBox)sender;
                cb.IsDropDownOpen = true;
            }
        }

        private void RoleComboBox_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only a choice from the open list is the user's (the editable combo box also selects the
            // item matching the role text it shows). The role commands change the view model's
            // selected row, so the combo box's row is selected first; then the item's command (its Tag) runs.
            var cb = (System.Windows.Controls.ComboBox)sender;
            if (cb.IsDropDownOpen)
            {
                ListViewInvited.SelectedItem = cb.DataContext;
                ((cb.SelectedItem as System.Windows.FrameworkElement)?.Tag as ICommand)?.Execute(null);
            }
        }
    }
}
