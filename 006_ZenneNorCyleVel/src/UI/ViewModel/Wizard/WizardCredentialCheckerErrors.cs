/*
 * Possible outcomes of the wizard's credential check, with Ok as the last member.
 */
namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
    public enum WizardCredentialCheckerErrors
    {
        DriveMissing,
        SameAccount,
        AppsuiteMissing,
        MFA0001,
        NeedsMultifactor,
        Other,
        Ok
    }
}
