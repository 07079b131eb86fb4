/*
 * Handler signature for theme changes, receiving the sender and a ThemeChangedArgument.
 */
namespace ZenneNor.CyleVel.UI.View.Helper
{
    public delegate void ThemeChangedEventHandler(object sender, ThemeChangedArgument e);
}
