/*
 * Chooses whether a toggle switch labels its states On/Off or Yes/No.
 */
namespace ZenneNor.CyleVel.UI.View.Controls
{
    public enum ToggleSwitchNaming
    {
        OnOff,
        YesNo
    }
}
