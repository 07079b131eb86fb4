/*
 * Carries a dialog's outcome to the handler of its closing request: an optional result, folder
 * mappings and a password.
 */
using System;
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class DialogResultEventArgs : EventArgs
    {
        public bool? DialogResult { get; set; }
        public List<FolderMapping> FolderMappings { get; set; }
        public string Password { get; set; }
    }
}
