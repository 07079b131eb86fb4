/*
 * Carries the shared navigation dictionary and the page's actions for WizardLoader to add, remove
 * or run.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.PublicUI.WPF.MVVM.Wizard
{
    public class PageViewModelEventArgs : EventArgs
    {
        public Dictionary<string, NavigationParameter> NavigationParameter { get; set; }
        public Func<bool>[] Actions { get; set; }
    }
}
