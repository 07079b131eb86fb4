/*
 * Error kinds the setup wizard can show: no Appsuite, no Drive, or a deny-listed server.
 */
namespace ZenneNor.CyleVel.UI.ViewModel.Wizard {
    public enum ErrorType
    {
        NoAppsuite,
        NoDrive,
        DenyListed
    }
}
