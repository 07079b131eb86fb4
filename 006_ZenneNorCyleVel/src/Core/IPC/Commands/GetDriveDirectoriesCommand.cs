/*
 * Answers a pipe query with the names of all directories in the directory repository, joined by
 * NamedPipeServer.DirectorySeparator. The command is always enabled and visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    internal class GetDriveDirectoriesCommand: AbstractIPCCommand
    {
        #region Overrides of AbstractIPCCommand

        public override string Caption
        {
            get { return Name; }
        }

        public override string Execute(string[] parameters)
        {
            // Names are copied into a list inside the unit of work, so the joining below runs
            // after the repository is disposed.
            List<string> listOfDirectories = new List<string>();
            string directories = string.Empty;
            using (IUnitOfWork unitOfWork = IocContainer.Get<IUnitOfWork>())
            {
                unitOfWork.CyleVelDirectoryRepository.GetAll().ToList().ForEach(x =>
                {
                    listOfDirectories.Add(x.DirectoryName);
                });
            }

            listOfDirectories.ForEach(x => directories += x + NamedPipeServer.DirectorySeparator);
            // Removes trailing '|' characters from the joined text. An empty repository gives an
            // empty string.
            directories = directories.TrimEnd('|');
           return directories;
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
