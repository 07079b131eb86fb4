/*
 * Merges the commands produced by every factory in a set into one array for a given parameter
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    public static class IPCCommandFactorySetExtension 
    {
        public static AbstractIPCCommand[] GetCommandsForParameter(this IIPCCommandFactorySet factories, string[] parameters)
        {
            var ipcCommands = new List<AbstractIPCCommand>();
            // Results keep factory order and duplicates are not removed. An exception from any
            // factory propagates to the caller, and an empty set gives an empty array.
            foreach (var ipcCommandFactory in factories.IPCCommandFactories)
            {
                ipcCommands.AddRange(ipcCommandFactory.GetCommandsForParameters(parameters));
            }                 
            return ipcCommands.ToArray();
        }
    }
}
