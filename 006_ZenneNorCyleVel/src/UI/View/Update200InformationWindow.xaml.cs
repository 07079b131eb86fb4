/*
 * Shows Update200InformationViewModel for the given new local folder and simply closes when the
 * view model raises RequestClosing.
 */
using System;
using System.Windows;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    public partial class Update200InformationWindow
    {
        public Update200InformationWindow(string newLocalFolder)
        {
            InitializeComponent();

            DataContext = new Update200InformationViewModel(newLocalFolder);
            ((Update200InformationViewModel)DataContext).RequestClosing += Update200InformationWindow_RequestClosing;
        }


        private void Update200InformationWindow_RequestClosing(object sender, EventArgs e)
        {
            Close();
        }
    }
}
