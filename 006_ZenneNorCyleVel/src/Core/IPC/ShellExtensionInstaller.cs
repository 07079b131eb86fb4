/*
 * Registers or removes a shell extension DLL by running a separate registration tool from the
 * install directory with elevation, and reports the outcome through the Finished event. The
 * constructor builds both full paths from configuration. RegisterUnregister checks that both files
 * exist, starts the tool, waits for it and treats a non-zero exit code as failure. After a
 * successful registration it logs the overlay identifiers if their count exceeds the limit.
 * Install and UnInstall raise Finished on success and on failure and rethrow errors, while the
 * async variants run them on a new thread and only log errors.
 */
using Microsoft.Win32;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.Architecture;
using ZenneNor.CyleVel.IoC;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ZenneNor.CyleVel.Core.IPC
{
  /// <summary>
  /// Exception is null on success, and Installed is true only after a successful install.
  /// </summary>
  public class ShellExtensionEventArgs : EventArgs
  {
    public bool Installed { get; set; }

    public Exception Exception { get; set; }
  }

  public class ShellExtensionInstaller
  {
    private const string InstallerName = "RegOxShellExW.exe";
    private readonly string fullInstaller;
    private readonly string fullName;
    private readonly string dllName;

    public event ShellExtensionInstallerEventHandler Finished;

    public ShellExtensionInstaller()
    {
      IConfiguration configuration = IocContainer.Get<IConfiguration>();
      // Combines the internal application name with the architecture string. For example, "App"
      // and "x64" give "AppShellExtension_x64.dll".
      this.dllName = string.Format("{0}ShellExtension_{1}.dll", configuration.ApplicationNameInternal, Configuration.Architecture.Architecture.SystemArchitectureString);
      string installDir = configuration.InstallDir;
      // Appends a directory separator when it is missing so the file names can be concatenated
      // directly. An empty install dir leaves bare relative file names.
      if (!string.IsNullOrEmpty(installDir) && !installDir.EndsWith(Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar.ToString()))
        installDir = installDir + Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar.ToString();
      this.fullName = installDir + this.dllName;
      this.fullInstaller = installDir + ShellExtensionInstaller.InstallerName;
    }

    protected virtual void OnFinished(ShellExtensionEventArgs e)
    {
      // The delegate is copied to a local first so a handler removed by another thread between the
      // check and the call cannot cause a null invocation.
      ShellExtensionInstallerEventHandler finished = this.Finished;
      if (finished == null)
        return;
      finished((object) this, e);
    }

    private void RegisterUnregister(bool register)
    {
      if (register)
      {
        Logger.Info("Registering ShellExtension {0} using installer {1}", this.fullName, this.fullInstaller);
      }
      else
      {
        Logger.Info("De-Registering ShellExtension {0} using installer {1}", this.fullName, this.fullInstaller);
      }
      if (!this.InstallerExists())
        throw new FileNotFoundException(string.Format("Installer not found: {0}", this.fullInstaller));
#pragma warning disable CA1416
      if (!Alphaleonis.Win32.Filesystem.File.Exists(this.fullName))
        throw new FileNotFoundException("File not found: " + this.fullName);
      string mode = "deregister";
      if (register)
        mode = "register";
#pragma warning restore CA1416
      // Both paths are quoted so spaces in the install directory survive argument parsing.
      string fileName = "\"" + this.fullInstaller + "\"";
      string quotedDllPath = "\"" + this.fullName + "\"";
      string arguments = string.Format("--mode {0} --verbose --restartExplorer --path {1}", mode, quotedDllPath);
      Logger.Info(fileName + " " + arguments);
      ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
      // The runas verb asks Windows to start the tool elevated. WaitForExit then blocks this
      // thread until the tool ends.
      startInfo.Verb = "runas";
      using Process process = Process.Start(startInfo);
      process.WaitForExit();
      int exitCode = process.ExitCode;
      // Any non-zero code counts as failure, and the full command is placed in the exception
      // message for diagnosis.
      if (exitCode != 0)
      {
        throw new Exception(string.Format("Failed to {0} DLL {1}. RegOxShellEx error code: {2}. Command: {3}", mode, this.fullName, exitCode, fileName + " " + arguments));
      }
      if (!register)
        return;
      IconOverlayCheck overlayCheck = new IconOverlayCheck();
      int iconOverlayAmount = overlayCheck.GetIconOverlayAmount();
      // Example: 16 registered identifiers exceed the limit of 15 and produce the warnings, while
      // 15 or fewer return silently.
      if (iconOverlayAmount <= IconOverlayCheck.MaxOverlayAmount)
        return;
      Logger.Warning("Warning after registering ShellExtension {0} using installer {1}:", this.fullName, this.fullInstaller);
      Logger.Warning("The maximum amount of supported icon overlays exceeded.");
      Logger.Warning(string.Format("Windows only supports {0} overlays but currently {1} are installed", IconOverlayCheck.MaxOverlayAmount, iconOverlayAmount));
      Logger.Warning(string.Format("This means only the first {0} overlays are used by the shell", IconOverlayCheck.MaxOverlayAmount));
      // GetOverlays opens the key again, so it can return null even though the count was read a
      // moment earlier.
      string[] overlays = overlayCheck.GetOverlays();

      if (overlays != null)
      {
        Logger.Warning("Installed overlays:");
        foreach (string overlay in overlays)
          Logger.Warning(overlay);
      }
      else
      {
        Logger.Error("Error. Cannot get the list of overlays.");
      }
    }

    /// <summary>
    /// Finished is raised for both outcomes before the exception is rethrown, so subscribers learn
    /// of failures even when the caller also catches them.
    /// </summary>
    public void Install()
    {
      try
      {
        Logger.Info("Installing ShellExtension...");
        this.RegisterUnregister(true);
        Logger.Info("done");
        this.OnFinished(new ShellExtensionEventArgs()
        {
          Exception = null,
          Installed = true
        });
      }
      catch (Exception ex)
      {
        this.OnFinished(new ShellExtensionEventArgs()
        {
          Exception = ex,
          Installed = false
        });
        throw;
      }
    }

    /// <summary>
    /// Returns at once. The thread is a background thread, so it does not keep the process alive,
    /// and errors from Install are logged on it.
    /// </summary>
    public void InstallAsync()
    {
      try
      {
        Thread thread = new Thread(new ThreadStart(this.InstallAsyncInternal));
        thread.IsBackground = true;
        thread.Start();
      }
      catch (Exception ex)
      {
        Logger.Error(ex.Message);
        Logger.Verbose(ex.StackTrace);
      }
    }

    private void InstallAsyncInternal()
    {
      try
      {
        this.Install();
      }
      catch (Exception ex)
      {
        Logger.Error(ex.Message);
        Logger.Verbose(ex.StackTrace);
      }
    }

    public void UnInstall()
    {
      try
      {
        Logger.Info("Uninstalling ShellExtension...");
        this.RegisterUnregister(false);
        Logger.Info("done");
        this.OnFinished(new ShellExtensionEventArgs()
        {
          Exception = null,
          Installed = false
        });
      }
      catch (Exception ex)
      {
        this.OnFinished(new ShellExtensionEventArgs()
        {
          Exception = ex,
          Installed = false
        });
        throw;
      }
    }

    public void UnInstallAsync()
    {
      // This is a foreground thread, unlike the one in InstallAsync, so process exit waits for the
      // uninstall to finish.
      new Thread(new ThreadStart(this.UnInstallAsyncInternal)).Start();
    }

    private void UnInstallAsyncInternal()
    {
      try
      {
        this.UnInstall();
      }
      catch (Exception ex)
      {
        Logger.Error(ex.Message);
        Logger.Verbose(ex.StackTrace);
      }
    }

    /// <summary>
    /// Reports installed only when the DLL file exists and the context menu handler key under
    /// HKEY_CLASSES_ROOT can be opened exactly as written.
    /// </summary>
    public bool IsInstalled()
    {
#pragma warning disable CA1416
      if (Alphaleonis.Win32.Filesystem.File.Exists(this.fullName))
      {
        using (RegistryKey subKey = Registry.ClassesRoot.OpenSubKey("\\*\\shellex\\ContextMenuHandlers\\     1OXShellExtensionMenu", RegistryKeyPermissionCheck.Default))
        {
          if (subKey != null)
            return true;
        }
      }
#pragma warning restore CA1416
      return false;
    }
    
    public bool InstallerExists()
    {
      return Alphaleonis.Win32.Filesystem.File.Exists(this.fullInstaller);
    }
  }
}
