/*
 * Wraps one value in the dictionary that wizard pages share.
 */
namespace ZenneNor.PublicUI.WPF.MVVM.Wizard
{
    public class NavigationParameter
    {
        public object Value { get; set; }
    }
}
