/*
 * Event-handler delegate that pairs a sender with ShellExtensionEventArgs.
 */
namespace ZenneNor.CyleVel.Core.IPC
{
    public delegate void ShellExtensionInstallerEventHandler(object sender, ShellExtensionEventArgs e);
}
