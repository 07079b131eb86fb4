/*
 * Warning window about several accounts, with its view model declared in XAML. It closes with the
 * result the view model reports and brings the process main window forward after the first render.
 * Return or Space opens its combo box.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using ZenneNor.CyleVel.UI.View.Helper;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    /// <summary>
    /// Interaction logic for MultiAccountWarningWindow.xaml
    /// </summary>
    public partial class MultiAccountWarningWindow 
    {
        public MultiAccountWarningWindow()
        {
            // InitializeComponent creates the XAML-declared view model as DataContext, so the
            // RequestClosing subscription must follow it; before, DataContext is null.
            InitializeComponent();

            ((MultiAccountWarningViewModel) DataContext).RequestClosing += OnRequestClosing;
        }

        private void OnRequestClosing(object sender, EventArgs e)
        {
            DialogResult = (e as DialogResultEventArgs)?.DialogResult;
            Close();
        }

        private void MultiAccountWarningWindow_OnContentRendered(object sender, System.EventArgs e)
        {
            WindowHelper.ActivateWindow(Process.GetCurrentProcess().MainWindowHandle);
        }
        private void UIElement_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return or Space drops the list open for keyboard users; e.Handled stays false, so
            // the key still reaches the rest of the event route.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                ((ComboBox) sender).IsDropDownOpen = true;
            }
        }

    }
}
