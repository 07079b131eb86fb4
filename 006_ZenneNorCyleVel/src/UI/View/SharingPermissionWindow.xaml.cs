/*
 * Hosts SharingPermissionViewModel for one shared item and closes when the view model raises
 * RequestClosing; no result is passed back to the caller.
 */
using System;
using ZenneNor.CyleVel.UI.View.Controls;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    public partial class SharingPermissionWindow
    {
        public SharingPermissionWindow(string sharedItem)
        {
            InitializeComponent();

            DataContext = new SharingPermissionViewModel(sharedItem);
            ((SharingPermissionViewModel)DataContext).RequestClosing += OnRequestClosing;
        }

        private void OnRequestClosing(object sender, EventArgs eventArgs)
        {
            Close();
        }
    }
}
