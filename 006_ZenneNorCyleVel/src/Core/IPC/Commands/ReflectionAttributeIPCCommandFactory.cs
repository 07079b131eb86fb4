/*
 * Discovers commands by reflection. Each subclass of AbstractIPCCommand in the executing assembly
 * that carries PublicIPCCommandAttribute is created through its parameterless constructor. It is
 * kept when its IsVisible accepts the parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    public class ReflectionAttributeIPCCommandFactory : IIPCCommandFactory
	{
		public AbstractIPCCommand[] GetCommandsForParameters(string[] parameters)
		{
			var ipcCommands = new List<AbstractIPCCommand>();
			var types = Assembly.GetExecutingAssembly().GetTypes();
            var filteredTypes = types.Where(type =>
			{
				// Type.GetType with a namespace-qualified name searches only the calling assembly
				// and mscorlib. If the lookup returns null, no type is selected and the result is
				// empty.
				var abstractCommandType = Type.GetType("ZenneNor.CyleVel.Core.IPC.Commands.AbstractIPCCommand");
				return abstractCommandType != null && type.IsSubclassOf(abstractCommandType);
			}).ToList();

			foreach (var type in filteredTypes)
			{
				try
				{
					var publicIpcCommandAttributeType = Type.GetType("ZenneNor.CyleVel.Core.IPC.Commands.PublicIPCCommandAttribute");
				    if (type.CustomAttributes.ToList().Find((p) => p.AttributeType == publicIpcCommandAttributeType) != null)
				    {
				        // A new instance is created on every call. A type that cannot be created,
				        // or whose IsVisible throws, is logged and skipped without affecting the
				        // others.
				        AbstractIPCCommand command = (AbstractIPCCommand)Activator.CreateInstance(type);
				        if (command.IsVisible(parameters))
				        {
				            ipcCommands.Add(command);
				        }
				    }
				}
				catch (Exception exception)
				{
					Logger.Error(string.Format("Could not create an instance of context menu type {0}", type));
				    Logger.Error(exception.Message);
					Logger.Verbose(exception.StackTrace);
				}
			}
			return ipcCommands.ToArray();
		}
	}
}
