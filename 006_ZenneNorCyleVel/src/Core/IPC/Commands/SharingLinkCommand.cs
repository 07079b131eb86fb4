/*
 * IPC command behind a context-menu entry that opens a sharing-link window for one path. It is
 * visible whenever exactly one parameter is passed, but enabled only when the repositories already
 * know that path as a directory or a file. Execute marshals window creation onto the dispatcher.
 */
using System.IO;
using System.Windows;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.View;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    [PublicIPCCommand]
    public class SharingLinkCommand : AbstractIPCCommand
    {
        private readonly ITranslationManager translationManager;

        public SharingLinkCommand()
        {
            this.translationManager = IocContainer.Get<ITranslationManager>();
        }

        public override string Caption
        {
            get { return (string)this.translationManager.Translate("ShellExtension_Context_Share_Link"); }
        }

        public override string Execute(string[] parameters)
        {
            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher;
            // The window is created only when the calling thread lacks dispatcher access; on the
            // dispatcher thread nothing is shown. "True" is returned in both cases.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() =>
                {
                    var view = new SharingLinkWindow(parameters[0]);
                    view.Show();
                });
            }
            return true.ToString();
        }

        public override bool IsEnabled(string[] parameters)
        {
            bool size = false;
            // Needs at least one parameter naming an existing path; File.GetAttributes throws
            // otherwise.
            FileAttributes attr = File.GetAttributes(parameters[0]);
            if (attr.HasFlag(FileAttributes.Directory))
            {
                ICyleVelDirectoryRepository dirRepo = IocContainer.Get<ICyleVelDirectoryRepository>();
                size = dirRepo.FindByName(parameters[0]) == null ? false : true;
            }
            else
            {
                ICyleVelFileRepository fileRepo = IocContainer.Get<ICyleVelFileRepository>();
                size = fileRepo.FindByFullName(parameters[0]) == null ? false : true;
            }

            // The count check comes last, so a call with several parameters still queries a
            // repository and then returns false.
            return parameters.Length == 1 && size;
        }

        public override bool IsVisible(string[] parameters)
        {
            return parameters.Length == 1;
        }
    }
}
