namespace ZenneNor.CyleVel.Configuration
{
    /// <summary>
    /// Gives the client name sent to the server at login: the internal application name of the configuration.
    /// </summary>
    public class DefaultClientGroupName : IClientGroupName
    {
        private readonly IConfiguration configuration;

        /// <summary>
        /// Creates the group name from the configuration.
        /// </summary>
        public DefaultClientGroupName(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Gets the group name of the client.
        /// </summary>
        public string GetGroupName()
        {
            return configuration.ApplicationNameInternal;
        }
    }
}
