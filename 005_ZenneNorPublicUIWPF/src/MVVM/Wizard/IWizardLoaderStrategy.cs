/*
 * Configures a WizardLoader: window view model type, ordered page types, whether to show, and a
 * close callback.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.PublicUI.WPF.MVVM.Wizard
{
    public interface IWizardLoaderStrategy
    {
        Type NavigatinoWindowViewModelType { get; }
        IReadOnlyCollection<Type> PagesViewModelTypes { get; }
        bool IsShowingNecessary();
        void Closed();
    }
}
