/*
 * Holds a single settable WindowsTheme value that describes a theme change.
 */
namespace ZenneNor.CyleVel.UI.View.Helper
{
    public class ThemeChangedArgument
    {
        public WindowsTheme WindowsTheme { get; set; }
    }
}
