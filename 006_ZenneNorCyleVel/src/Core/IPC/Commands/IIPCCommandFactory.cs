/*
 * Contract that turns a string array of parameters into AbstractIPCCommand instances.
 */
namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    public interface IIPCCommandFactory
    {
        AbstractIPCCommand[] GetCommandsForParameters(string[] parameters);
    }
}
