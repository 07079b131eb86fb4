/*
 * Returns the translated network error text to a pipe client. It is the same
 * "Error_Sharing_Network" message that DynamicJumpActionIPCCommand shows when offline. The command
 * is always enabled and visible.
 */
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.i18n;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    public class GetNetworkErrorMessageCommand: AbstractIPCCommand
    {
        #region Overrides of AbstractIPCCommand

        public override string Caption
        {
            get { return Name; }
        }

        public override string Execute(string[] parameters)
        {
            // The translation manager is resolved on each call rather than stored in a field.
            ITranslationManager translationManager = IocContainer.Get<ITranslationManager>();
            return translationManager.Translate("Error_Sharing_Network").ToString();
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
