/*
 * Lets the user pick folders of an account to sync through SelectFolderToSynchronizeViewModel.
 * When the view model asks to close, the window stores the dialog result and the chosen mappings
 * for the caller and closes. It also keeps itself centred on screen as its content grows or
 * shrinks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.UI.View.Controls;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    public partial class SelectFolderToSynchronizeWindow
    {
        /// <summary>
        /// Stays null until the view model raises RequestClosing, then holds whatever mapping list
        /// the event carried.
        /// </summary>
        public List<FolderMapping> FolderMappings;

        public SelectFolderToSynchronizeWindow(Account account)
        {
            InitializeComponent();

            DataContext = new SelectFolderToSynchronizeViewModel(account);
            ((SelectFolderToSynchronizeViewModel)DataContext).RequestClosing += SelectFolderToSynchronizeWindow_RequestClosing;

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focus is set after Loaded, when the button is part of the visual tree.
            OkButton?.Focus();
        }

        private void SelectFolderToSynchronizeWindow_RequestClosing(object sender, EventArgs e)
        {
            this.DialogResult = (e as DialogResultEventArgs)?.DialogResult;
            FolderMappings = (e as DialogResultEventArgs)?.FolderMappings;
            Close();
        }

        // The tree's expand, collapse, check and uncheck events go to the view model's commands,
        // which read the tree item or check box from the event.
        private void Tv_OnExpanded(object sender, RoutedEventArgs e)
        {
            ((SelectFolderToSynchronizeViewModel)DataContext).ExpandCommandWithEventArgs.Execute(e);
        }

        private void Tv_OnCollapsed(object sender, RoutedEventArgs e)
        {
            ((SelectFolderToSynchronizeViewModel)DataContext).CollapseCommandWithEventArgs.Execute(e);
        }

        private void Tv_OnChecked(object sender, RoutedEventArgs e)
        {
            ((SelectFolderToSynchronizeViewModel)DataContext).CheckCommandWithEventArgs.Execute(e);
        }

        private void Tv_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ((SelectFolderToSynchronizeViewModel)DataContext).UncheckCommandWithEventArgs.Execute(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (sizeInfo.HeightChanged)
            {
                // Moves the window by half the size change so its centre stays put: shrinking from
                // 600 to 400 high moves Top down by 100.
                Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
            }
            if (sizeInfo.WidthChanged)
            {
                Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
            }
        }
    }
}
