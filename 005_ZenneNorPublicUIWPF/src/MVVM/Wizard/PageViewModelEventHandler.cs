/*
 * Signature of the navigation events a wizard page raises.
 */
namespace ZenneNor.PublicUI.WPF.MVVM.Wizard
{
    public delegate void PageViewModelEventHandler(object sender, PageViewModelEventArgs e);
}
