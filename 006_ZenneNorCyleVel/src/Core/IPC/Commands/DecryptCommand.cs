/*
 * Decrypts a tracked file, or asks for its password first. Execute uses the password saving window
 * kept in Globals to decide whether the stored Guard secret may be reused. If it may, the file is
 * decrypted at once through GuardHelper. Otherwise the stored secret is cleared and
 * DecryptPasswordDialogWindow opens on the UI thread. IsVisible offers the command only for paths
 * ending in ".pgp", which is the opposite of EncryptCommand, and IsEnabled requires one
 * non-directory path that has a file record. Failures are logged and reported in a message box,
 * and every path shown returns "True".
 */
using System;
using System.IO;
using System.Windows;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Core.Util.Guard;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.CyleVel.UI.ViewModel;
using ZenneNor.CyleVel.DAL;
using ToastNotification;

namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    [PublicIPCCommandAttribute]
    public class DecryptCommand: AbstractIPCCommand
    {
        /// <summary>
        /// Resolved once in the constructor and used for the caption, the toast and the error text.
        /// </summary>
        private readonly ITranslationManager translationManager;

        public DecryptCommand()
        {
            translationManager = IocContainer.Get<ITranslationManager>();
        }
        
        public override string Caption
        { 
            get { return (string)translationManager.Translate("Guard_Decrypt");}
        }

        public override string Execute(string[] parameters)
        {
            // Need to switch to the UI thread. Get the dispatcher from
            // Application.Current or Dispatcher.CurrentDispatcher as the fallback.
            var dispatcher = Application.Current != null 
                ? Application.Current.Dispatcher 
                : System.Windows.Threading.Dispatcher.CurrentDispatcher;

            // Is required to check if the saving time is still valid, because the password can be used for a length of time saved in the settings
            bool showMsg = true;
            try
            {
                // Work only happens when Execute is called off the dispatcher's thread. The dialog
                // is then marshalled to that thread with Invoke below, while decryption itself
                // runs on the calling thread.
                if(!dispatcher.CheckAccess())
                {
                    var filePath = parameters[0];
                    var configuration = IocContainer.Get<IConfiguration>();
                    string secretBase64 = string.Empty;

                    // When the saving time is the enum's default value this block is skipped,
                    // showMsg stays true and the dialog is shown. Example: with TwentyMinutes and
                    // the password entered 15 minutes ago, showMsg becomes false and the stored
                    // secret is reused; after 25 minutes showMsg stays true.
                    if (Globals.DecryptPasswordSavingTime != default(PasswordSavingTime))
                    {
                        var dateTimeSpan = DateTime.Now.Subtract(Globals.DecryptPasswordTimeToCheck);

                        // Values not listed here leave showMsg true. SignOut reuses the secret
                        // however much time has passed.
                        switch (Globals.DecryptPasswordSavingTime)
                        {
                            case PasswordSavingTime.TenMinutes:
                                if (dateTimeSpan.TotalMinutes <= 10)
                                    showMsg = false;
                                break;
                            case PasswordSavingTime.TwentyMinutes:
                                if (dateTimeSpan.TotalMinutes <= 20)
                                    showMsg = false;
                                break;
                            case PasswordSavingTime.ThirtyMinutes:
                                if (dateTimeSpan.TotalMinutes <= 30)
                                    showMsg = false;
                                break;
                            case PasswordSavingTime.OneHour:
                                if (dateTimeSpan.TotalHours <= 1)
                                    showMsg = false;
                                break;
                            case PasswordSavingTime.TwoHours:
                                if (dateTimeSpan.TotalHours <= 2)
                                    showMsg = false;
                                break;
                            case PasswordSavingTime.SignOut:
                                showMsg = false;
                                break;
                        }


                        // When the window has expired, the stored secret is wiped so later calls
                        // cannot reuse it. When the window is still valid, the secret is turned
                        // into the auth value that is passed to EncryptDecryptAction.
                        if (showMsg == true)
                        {
                            configuration.GuardSecret = string.Empty;
                        }
                        else
                            secretBase64 = GuardHelper.GetGuardAuth(configuration.GuardSecret).Auth;
                    }

                    if (showMsg == true)
                    {
                        dispatcher.Invoke(new Action(() =>
                        {
                            // Topmost is set for Show and Focus and then cleared. This brings the
                            // window to the front without keeping it above other windows.
                            var passwordDialog = new DecryptPasswordDialogWindow(filePath) { Topmost = true };
                            passwordDialog.Show();
                            passwordDialog.Focus();
                            passwordDialog.Topmost = false;
                        }));
                        // Returns as soon as the dialog is shown, without waiting for it to close.
                        return true.ToString();
                    }
                    else
                    {
                        Notify.ShowToastNotification(translationManager.Translate("Guard_Decrypting").ToString(),
                            IocContainer.Get<IConfiguration>().ApplicationNameInApp,
                            IocContainer.Get<UI.Theming.IIconTheme>().AppImageString);
                        // Runs synchronously on the calling thread with the secret obtained above.
                        GuardHelper.EncryptDecryptAction(GuardAction.Decrypt, filePath, secretBase64);
                    }

                }
            }
            catch (Exception e)
            {
                Logger.Verbose(e.Message + " - " + e.StackTrace);
                Logger.Verbose(e.StackTrace);
                // The user sees only the translated generic message; the exception text and stack
                // trace go to the verbose log.
                MessageBox.Show(translationManager.Translate("Error_Guard_Decrypt_File").ToString(),
                    IocContainer.Get<IConfiguration>().ApplicationNameInApp, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
            }
            return true.ToString();
        }

        public override bool IsEnabled(string[] parameters)
        {
            var isEnabled = false;
            var attrs = Alphaleonis.Win32.Filesystem.File.GetAttributes(parameters[0]);
            // Directories are never enabled, and more than one selected path disables the command
            // even when the first path is a tracked file.
            if (!attrs.HasFlag(FileAttributes.Directory))
            {
                isEnabled = IocContainer.Get<ICyleVelFileRepository>().FindByFullName(parameters[0]) != null;
            }
            return parameters.Length == 1 && isEnabled;
        }

        public override bool IsVisible(string[] parameters)
        {
            // A case-sensitive suffix check and the complement of EncryptCommand.IsVisible, so for
            // any non-empty selection exactly one of the two is visible.
            return parameters.Length != 0 && parameters[0].EndsWith(".pgp");
        }
    }
}
