/*
 * Reports connectivity to a pipe client as "True" or "False". It uses the same IConnectionCheck
 * that DynamicJumpActionIPCCommand consults before its request. Parameters are ignored.
 */
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Core.Requests;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    public class GetNetworkStateCommand: AbstractIPCCommand
    {
        #region Overrides of AbstractIPCCommand

        public override string Caption
        {
            get { return Name; }
        }

        public override string Execute(string[] parameters)
        {
            return IocContainer.Get<IConnectionCheck>().IsConnected().ToString();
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
