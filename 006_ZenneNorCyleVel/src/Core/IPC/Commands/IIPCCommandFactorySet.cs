/*
 * Exposes a read-only array of IIPCCommandFactory instances.
 */
namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    public interface IIPCCommandFactorySet
    {
        IIPCCommandFactory[] IPCCommandFactories { get; }
    }
}
