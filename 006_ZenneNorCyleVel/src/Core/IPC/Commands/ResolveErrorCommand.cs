/*
 * Resolves stored sync errors for the '|'-separated paths the shell sends. The work runs on a
 * separate thread, so the command replies "True" at once. For each path it gathers the errors
 * recorded under that directory or, if there are none, the error for the path itself. When any are
 * found, it resolves them together, asks the shell to refresh the paths and starts a full
 * synchronization.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.Error;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
	internal class ResolveErrorCommand : AbstractIPCCommand
	{
		public override string Execute(string[] parameters)
		{
			var resolveThread = new Thread(ExecuteInternal);
			resolveThread.Start(parameters[0]);

			return true.ToString();
		}

		public override string Caption
		{
			get { return string.Empty; }
		}

		public override bool IsEnabled(string[] parameters)
		{
			return false;
		}

		public override bool IsVisible(string[] parameters)
		{
			return false;
		}

		private void ExecuteInternal(object parameter)
		{
			var directories = (string)parameter;

			var directoriesList = SplitParameter(directories, '|');

			var errorsToResolve = new List<CyleVelSynchronizationErrorData>();
			
			foreach (var directory in directoriesList)
			{
				if (string.IsNullOrEmpty(directory))
					continue;

				// Tried first as a directory with a trailing separator; only if nothing matches is
				// the path looked up as a single item.
				var fileErrors = IocContainer.Get<ICyleVelSynchronizationErrorRepository>().FindByDirectory(directory + Path.DirectorySeparatorChar).ToList();
			
				if (!fileErrors.Any())
				{
					var fileError = IocContainer.Get<ICyleVelSynchronizationErrorRepository>().FindByFullName(directory);

					if(fileError != null)
						fileErrors.Add(fileError);
				}

				errorsToResolve.AddRange(fileErrors);
			}

			if (errorsToResolve.Count > 0)
			{
				// Resolving comes before the shell refresh and the new sync run, so both see the
				// cleared records.
				CyleVelSynchronizationErrorResolver.Resolve(errorsToResolve.ToArray());

				var shellNotification = new ShellNotification();

				shellNotification.UpdateShellFiles(directoriesList.ToArray());
				shellNotification.UpdateShellDirectories(directoriesList.ToArray());

				IocContainer.Get<ISynchronizationManager>().SynchronizeAllAsync();				
			}
		}
	}
}
