using System;

namespace ZenneNor.PublicUI.WPF.MVVM.Wizard
{
    // ReSharper disable once TooManyArguments
    public delegate void PageViewModelJumpEventHandler(object sender, PageViewModelEventArgs e, Type targetType,
        NavigationDirection direction);
}
