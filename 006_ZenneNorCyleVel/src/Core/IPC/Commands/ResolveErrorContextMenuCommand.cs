/*
 * Resolves the synchronization errors of the items selected in the shell context menu. Execute
 * hands the selection to a new thread and returns "True" at once. On that thread, ExecuteInternal
 * gathers the error records for the selection, resolves them, refreshes the shell overlays and
 * starts a full synchronization. IsVisible offers the item only when some selected existing file
 * has its own error record, or some selected existing directory has errors stored under its path.
 */
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    using CyleVel.Core.Requests;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Represents the context menu command "Resolve error" in the Windows shell context menu,
    /// i.e. attempts to fix the selected synchronization errors.
    /// </summary>
    [PublicIPCCommand]
    internal class ResolveErrorContextMenuCommand : AbstractIPCCommand
    {
        /// <summary>
        /// Resolved once in the constructor and used only to build the Caption text.
        /// </summary>
        private readonly ITranslationManager translationManager;

        public ResolveErrorContextMenuCommand()
        {
            this.translationManager = IocContainer.Get<ITranslationManager>();
        }

        /// <summary>
        /// Does actual execution of logic that must be performed when context menu item is clicked.
        /// </summary>
        /// <param name="parameter">Paths of the files or directories that have been clicked on.</param>
        private void ExecuteInternal(object parameter)
        {
            // The argument is the string array that Execute passes to Thread.Start.
            string[] selectedItems = (string[])parameter;
            List<CyleVelSynchronizationErrorData> syncErrors = new List<CyleVelSynchronizationErrorData>();

            foreach (string selectedItem in selectedItems)
            {
                // Null or empty entries in the selection are skipped.
                if (!string.IsNullOrEmpty(selectedItem))
                {
                    List<CyleVelSynchronizationErrorData> data = IocContainer.Get<DAL.ICyleVelSynchronizationErrorRepository>().FindByDirectory($"{selectedItem}{System.IO.Path.DirectorySeparatorChar}").ToList();
                    // The exact-name lookup runs only when the directory-prefix lookup finds
                    // nothing, so a plain file falls through to it.
                    if (!data.Any())
                    {
                        var fileData = IocContainer.Get<DAL.ICyleVelSynchronizationErrorRepository>().FindByFullName(selectedItem);
                        if (fileData != null)
                            data.Add(fileData);
                    }
                    syncErrors.AddRange(data);
                }
            }

            // When no error records are found, nothing is resolved, refreshed or synchronized.
            if (syncErrors.Count > 0)
            {
                CyleVelSynchronizationErrorResolver.Resolve(syncErrors.ToArray());
                ShellNotification notification = new ShellNotification();
                // The whole selection is sent as both files and directories, because the type of
                // each item is not tracked here.
                notification.UpdateShellFiles(selectedItems.ToArray());
                notification.UpdateShellDirectories(selectedItems.ToArray());
                // The returned synchronization task is not awaited, so this thread ends without
                // waiting for it.
                IocContainer.Get<ISynchronizationManager>().SynchronizeAllAsync();
            }
        }

        public override string Caption
        {
            get
            {
                return this.translationManager.Translate("ShellExtension_Context_ResolveSyncError").ToString();
            }
        }

        public override bool IsEnabled(string[] parameters)
        {
            return true;
        }

        public override bool IsVisible(string[] parameters)
        {
            // A single unit of work serves all lookups, and the loop returns at the first item
            // that has errors.
            using (var context = IocContainer.Get<DAL.IUnitOfWork>())
            {
                foreach (var parameter in parameters)
                {
                    if (Alphaleonis.Win32.Filesystem.File.Exists(parameter) && context.CyleVelSynchronizationErrorRepository.FindByFullName(parameter) != null)
                        return true;
                    if (Alphaleonis.Win32.Filesystem.Directory.Exists(parameter) && context.CyleVelSynchronizationErrorRepository.FindByDirectory($"{parameter}{System.IO.Path.DirectorySeparatorChar}").Any())
                        return true;
                }
                return false;
            }
        }

        public override string Execute(string[] parameters)
        {
            // A new thread is a foreground thread by default, so it keeps the process alive until
            // the resolution finishes.
            var thread = new Thread(ExecuteInternal);
            thread.Start(parameters);
            return bool.TrueString;
        }
    }
}
