/*
 * Supplies a fixed list of command factories: commands marked with the attribute come first, then
 * jump actions built from stored metadata.
 */
namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    public class DefaultIPCCommandFactorySet: IIPCCommandFactorySet 
    {
        private readonly IIPCCommandFactory[] defaultFactorySet;

        public DefaultIPCCommandFactorySet()
        {
            // GetCommandsForParameter concatenates results in this array order. The same array
            // instance is returned on every call.
            defaultFactorySet = new IIPCCommandFactory[]
            {
                new ReflectionAttributeIPCCommandFactory(),
                new DynamicJumpActionIPCCommandFactory()
            };
        }
        public IIPCCommandFactory[] IPCCommandFactories { get { return defaultFactorySet; } }
    }
}
