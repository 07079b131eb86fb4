/*
 * Re-saves each account's password with the configuration's DPMode switched on, then leaves DPMode
 * on. If DPMode is already on, nothing is changed and true is returned. Each account in
 * DirectoryManager without a 2.8.0 run marker goes through four steps. Its password is read while
 * DPMode is false, then assigned back after DPMode is set to true, then persisted through
 * UpdateAccounts and marked. DPMode is reset to false before the next account. A null
 * configuration or any exception yields false.
 */
namespace ZenneNor.CyleVel.Configuration
{
    using ZenneNor.CyleVel.Core.Authentication;
    using ZenneNor.CyleVel.Core.FileSystem;

    #region Namespace

    using System;

    #endregion

    public class RegistryUpdate280 : IConfigurationUpdateTask
    {
        #region IConfigurationUpdateTask Members

        public string Description
        {
            get { return "Cryption change"; }
        }

        public string Name
        {
            get { return "PW change"; }
        }

        public bool UpdateConfiguration(IConfiguration configuration, string newVersion)
        {
            try
            {
                Logger.Verbose("About to update registry for CyleVel 2.8.0");

                if (configuration != null)
                {
                    if (!configuration.DPMode)
                    {
                        if (DirectoryManager.Instance.Accounts.Count > 0)
                        {
                            foreach (Account account in DirectoryManager.Instance.Accounts)
                            {
                                if (!configuration.HasUpdateRun("2.8.0", account.Id))
                                {
                                    // The handler must be a CredentialAuthenticationHandler; for
                                    // any other type the cast gives null, the property access
                                    // throws, and the catch returns false.
                                    string actualPassword = ((account.AuthenticationHandler) as CredentialAuthenticationHandler).Password;
                                    
                                    // The value read under DPMode false is assigned back under
                                    // DPMode true and then saved by UpdateAccounts.
                                    configuration.DPMode = true;
                                    ((account.AuthenticationHandler) as CredentialAuthenticationHandler).Password = actualPassword;
                                    configuration.UpdateAccounts(account);
                                    configuration.SetRunUpdate("2.8.0", account.Id);
                                    // Resetting to false lets the next account's password also be
                                    // read under the old mode.
                                    configuration.DPMode = false;
                                }
                            }
                        }
                        // This runs even when there are no accounts, so DPMode always ends
                        // switched on here, and a second run of this task changes nothing.
                        configuration.DPMode = true;
                        DirectoryManager.Instance.ConsolidateFolders();
                    }

                    return true;
                }

                Logger.Error("Unable to get configuration.");
                return false;
            }
            catch (Exception exp)
            {
                Logger.Error("Error running registry update 2.8.0: {0}", exp.Message);
                Logger.Verbose(exp.Message);
                return false;
            }
        }

        #endregion
    }
}
