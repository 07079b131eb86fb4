/*
 * Offers "show error" in the shell context menu only when a selected existing file has its own
 * error record, or a selected existing directory has errors stored under its path. This is the
 * same check the resolve command uses. Execute opens the preferences view, focuses its messages
 * tab and returns an empty string.
 */
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.CyleVel.UI.ViewModel;
using ZenneNor.PublicUI.WPF.MVVM;
using System.Linq;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    /// <summary>
    /// Opens the "Messages" tab in the sync client, where one can see synchronization errors.
    /// </summary>
    [PublicIPCCommand]
    internal class ShowErrorContextMenuCommand : AbstractIPCCommand
    {
        /// <summary>
        /// Resolved once in the constructor and used only for the Caption.
        /// </summary>
        private readonly ITranslationManager translationManager;

        public ShowErrorContextMenuCommand()
        {
            this.translationManager = IocContainer.Get<ITranslationManager>();
        }

        public override string Caption
        {
            get
            {
                return this.translationManager.Translate("ShellExtension_Context_ShowSyncError").ToString();
            }
        }

        public override bool IsEnabled(string[] parameters)
        {
            return true;
        }
        public override bool IsVisible(string[] parameters)
        {
            // The loop returns at the first item with errors. Directory errors are matched by the
            // path with a separator appended.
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
            // The view returned for the preferences view model is cast to PreferencesWindow, so
            // the tab can then be selected by its name.
            PreferencesWindow win = (PreferencesWindow)CreateViewService.ShowDialog<PreferencesWindowViewModel>(true, null);
            win.FocusMessageTabByName("TabItemMessages");
            return string.Empty;
        }
    }
}
