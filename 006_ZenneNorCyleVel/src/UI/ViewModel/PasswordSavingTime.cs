/*
 * Choices for how long a password is kept, each pinned to an explicit number from 0 to 6.
 */
namespace ZenneNor.CyleVel.UI.ViewModel
{
    public enum PasswordSavingTime
    {
        Never = 0,
        TenMinutes = 1,
        TwentyMinutes = 2,
        ThirtyMinutes = 3,
        OneHour = 4,
        TwoHours = 5,
        SignOut = 6
    }
}
