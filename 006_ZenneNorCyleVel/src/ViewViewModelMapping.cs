/*
 * Maps each screen model type to the window, control or wizard page type that shows it, so the
 * MVVM layer can pick a view for a given model. The table is fixed when an instance is built, and
 * lookups only read it.
 */
namespace ZenneNor.CyleVel
{
    using ZenneNor.CyleVel.UI.View;
    using ZenneNor.CyleVel.UI.View.Controls;
    using ZenneNor.CyleVel.UI.View.Wizard;
    using ZenneNor.CyleVel.UI.ViewModel;
    using ZenneNor.CyleVel.UI.ViewModel.Wizard;
    using ZenneNor.PublicUI.WPF.MVVM;
    using System;
    using System.Collections.Generic;

    internal class ViewViewModelMapping : IViewViewModelMapping
    {
        /// <summary>
        /// Keys are exact view model types, so a subclass of a listed model does not match its
        /// parent's entry. Each new screen needs its own pair here, and a duplicate key makes the
        /// initializer throw when the class is constructed. Only windows with a parameterless
        /// constructor are listed (CreateViewService builds them); the others are built with new.
        /// </summary>
        private readonly Dictionary<Type, Type> mapping = new Dictionary<Type, Type>()
        {
            {typeof(TrayWindowViewModel)              , typeof(TrayWindow)},
            {typeof(PreferencesWindowViewModel)       , typeof(PreferencesWindow)},
            {typeof(OverviewViewModel)                , typeof(OverviewControl)},
            {typeof(UpdatePasswordDialogViewModel)    , typeof(UpdatePasswordDialogWindow)},
            {typeof(RequestHistoryViewModel)          , typeof(RequestHistoryWindow)},
            {typeof(UI.ViewModel.ErrorViewModel)      , typeof(ErrorWindow)},
            {typeof(FileFiltersViewModel)             , typeof(FileFiltersView)},
            {typeof(CreateFileFilterViewModel)        , typeof(CreateFileFilterWindow)},

            {typeof(WizardViewModel)                  , typeof(Wizard)},
            {typeof(FinishedViewModel)                , typeof(FinishedPage)},
            {typeof(WelcomeViewModel)                 , typeof(WelcomePage)},
            {typeof(ServerUrlViewModel)               , typeof(ServerUrlPage)},
            {typeof(CompleteLoginDataViewModel)       , typeof(CompleteLoginDataPage)},
            {typeof(CredentialCheckViewModel)         , typeof(CredentialCheckPage)},
            {typeof(ProxyViewModel)                   , typeof(ProxyWindow)},
            {typeof(UI.ViewModel.Wizard.ErrorViewModel), typeof(ErrorPage)},
        };

        public Type GetViewTypeFromViewModel(Type viewModelType)
        {
            // The indexer throws KeyNotFoundException for a type that is not listed and
            // ArgumentNullException for null, instead of returning null.
            return this.mapping[viewModelType];
        }
    }
}
