/*
 * Encrypts a single tracked file through GuardHelper after showing a toast. Execute runs
 * synchronously, logs any failure and reports it in a message box, and returns "True" whether or
 * not encryption succeeded. The command is visible for any path not ending in ".pgp" and enabled
 * only for one non-directory path that has a file record.
 */
using System;
using System.IO;
using System.Windows;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Util.Guard;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.DAL;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    [PublicIPCCommandAttribute]
    public class EncryptCommand: AbstractIPCCommand
    {
        private readonly ITranslationManager translationManager;

        public EncryptCommand()
        {
            translationManager = IocContainer.Get<ITranslationManager>();
        }
        
        public override string Caption
        { 
            get { return (string)translationManager.Translate("Guard_Encrypt");}
        }

        public override string Execute(string[] parameters)
        {
            try
            {
                Logger.Verbose("Trying to encrypt \"{0}\"", parameters[0]);
                var filePath = parameters[0];
                ToastNotification.Notify.ShowToastNotification(translationManager.Translate("Guard_Encrypting").ToString(),
                            IocContainer.Get<IConfiguration>().ApplicationNameInApp,
                            IocContainer.Get<UI.Theming.IIconTheme>().AppImageString);
                // Unlike DecryptCommand, no secret is looked up here; null is passed for
                // encryption.
                GuardHelper.EncryptDecryptAction(GuardAction.Encrypt, filePath, null);
            }
            catch (Exception e)
            {
                Logger.Verbose(e.Message + " - " + e.StackTrace);
                Logger.Verbose(e.StackTrace);
                // The user sees only the translated generic message; the exception text goes to
                // the verbose log.
                MessageBox.Show(translationManager.Translate("Error_Guard_Encrypt_File").ToString(),
                    IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
            }

            return true.ToString();
        }

        public override bool IsEnabled(string[] parameters)
        {
            var isEnabled = false;
            var attrs = Alphaleonis.Win32.Filesystem.File.GetAttributes(parameters[0]);
            if (!attrs.HasFlag(FileAttributes.Directory))
            {
                isEnabled = IocContainer.Get<ICyleVelFileRepository>().FindByFullName(parameters[0]) != null;
            }
            // More than one selected path disables the command even when the first path is a
            // tracked file.
            return parameters.Length == 1 && isEnabled;
        }

        public override bool IsVisible(string[] parameters)
        {
            return parameters.Length != 0 && !parameters[0].EndsWith(".pgp");
        }
    }
}
