/*
 * Maps a view model type to the view type CreateViewService instantiates.
 */
using System;

namespace ZenneNor.PublicUI.WPF.MVVM
{
    public interface IViewViewModelMapping
    {
        Type GetViewTypeFromViewModel(Type viewModelType);
    }
}
