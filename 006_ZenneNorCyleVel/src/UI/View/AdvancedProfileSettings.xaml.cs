/*
 * A window that takes a folder mapping, wraps it in its view model as the data context, and closes
 * itself when that view model raises RequestClosing.
 */
using System;
using System.Windows;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    public partial class AdvancedProfileSettings : Window
    {
        public AdvancedProfileSettings(FolderMapping mapping)
        {
            this.InitializeComponent();
            // DataContext is set before the next line, which casts DataContext back to subscribe,
            // so the two lines must stay in this order.
            this.DataContext = new AdvancedProfileSettingsWindowViewModel(mapping);
            ((AdvancedProfileSettingsWindowViewModel)this.DataContext).RequestClosing += this.AdvancedProfileSettings_RequestClosing;
        }

        private void AdvancedProfileSettings_RequestClosing(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
