/*
 * Returns the configured in-app application name to a pipe client. The same text is used as the
 * title of the message boxes in these commands. Parameters are ignored, and the command is always
 * enabled and visible.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    internal class GetProductNameCommand: AbstractIPCCommand
    {
        #region Overrides of AbstractIPCCommand

        /// <summary>
        /// Resolved once at construction, so Execute returns the value from the configuration
        /// instance held since then.
        /// </summary>
        private readonly IConfiguration configuration;

        public GetProductNameCommand()
        {
            configuration = IocContainer.Get<IConfiguration>();
        }

        public override string Caption
        {
            get { return Name; }
        }

        public override string Execute(string[] parameters)
        {
            return configuration.ApplicationNameInApp;
        }

        public override bool IsEnabled(string[] parameters)
        {
            return true;
        }

        public override bool IsVisible(string[] parameters)
        {
            return true;
        }

        #endregion
    }
}
