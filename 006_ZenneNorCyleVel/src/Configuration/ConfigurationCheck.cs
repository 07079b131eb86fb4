namespace ZenneNor.CyleVel.Configuration
{
    using ZenneNor.CyleVel.IoC;

    /// <summary>
    /// Checks if the client has been set up.
    /// </summary>
    public static class ConfigurationCheck
    {
        /// <summary>
        /// Returns true when the wizard has been completed and at least one account is configured.
        /// </summary>
        public static bool BasicsConfigured()
        {
            var configuration = IocContainer.Get<IConfiguration>();
            return configuration.WizardCompleted && configuration.GetAllAccounts().Count > 0;
        }
    }
}
