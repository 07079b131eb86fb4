/*
 * Tells an activated page which way it was reached.
 */
namespace ZenneNor.PublicUI.WPF.MVVM.Wizard
{
    public enum NavigationDirection
    {
        Forward,
        Backward
    }
}
