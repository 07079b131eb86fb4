/*
 * Theme kinds the UI distinguishes: default, light, dark and high contrast.
 */
namespace ZenneNor.CyleVel.UI.View.Helper
{
    public enum WindowsTheme
    {
        Default,
        Light,
        Dark,
        HighContrast,
    }
}
