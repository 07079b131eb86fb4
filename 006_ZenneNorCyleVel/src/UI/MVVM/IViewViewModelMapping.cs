/*
 * Resolves which view type displays a given view model type; CreateViewService uses it to build
 * every view.
 */
using System;

namespace ZenneNor.CyleVel.UI.MVVM
{
    internal interface IViewViewModelMapping
    {
        Type GetViewTypeFromViewModel(Type viewModelType);
    }
}
