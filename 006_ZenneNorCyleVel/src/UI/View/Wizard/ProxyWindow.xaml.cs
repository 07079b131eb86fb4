/*
 * Code-behind for the proxy dialog, whose view model is created in XAML as the DataContext; the
 * window closes itself whenever that view model raises RequestClosing, and the port box selects
 * its text on focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZenneNor.CyleVel.UI.View.Controls;
using ZenneNor.CyleVel.UI.ViewModel.Wizard;

namespace ZenneNor.CyleVel.UI.View.Wizard
{
    /// <summary>
    ///     Interaction logic for ProxyWindow.xaml
    /// </summary>
    public partial class ProxyWindow : OxWindowChrome
    {
        public ProxyWindow()
        {
            InitializeComponent();

            // This cast must come after InitializeComponent, because that is where the XAML
            // assigns the DataContext.
            var vm = (ProxyViewModel) DataContext;
            vm.RequestClosing += OnRequestClosing;
        }

        private void OnRequestClosing(object sender, EventArgs e)
        {
            Close();
        }

        private void TextBoxPort_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TextBoxPort.SelectAll();
        }
    }
}
