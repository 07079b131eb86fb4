/*
 * Shows a list of folder mappings through SelectAccountWindowViewModel and, when the view model asks to
 * close, copies its dialog result and the chosen mapping onto the window, then closes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    public partial class SelectAccountWindow
    {
        public SelectAccountWindow(List<FolderMapping> accounts)
        {
            InitializeComponent();

            DataContext = new SelectAccountWindowViewModel(accounts);
            ((SelectAccountWindowViewModel)DataContext).RequestClosing += SelectAccountWindow_RequestClosing;
        }

        public FolderMapping SelectedAccount { get; set; }

        private void SelectAccountWindow_RequestClosing(object sender, EventArgs e)
        {
            var args = e as DialogResultEventArgs;
            this.DialogResult = args?.DialogResult;
            // Only the first mapping carried by the event args is kept as the selected account;
            // a close without a choice keeps none.
            SelectedAccount = args?.FolderMappings?.Count > 0 ? args.FolderMappings[0] : null;
            Close();
        }
    }
}
