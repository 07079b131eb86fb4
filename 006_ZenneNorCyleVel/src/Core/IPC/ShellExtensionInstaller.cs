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
      IConfiguration instance = IocContainer.Get<IConfiguration>();
      this.dllName = string.Format("{0}ShellExtension_{1}.dll", (object) instance.ApplicationNameInternal, (object) Configuration.Architecture.Architecture.SystemArchitectureString);
      string str = instance.InstallDir;
      if (!string.IsNullOrEmpty(str) && !str.EndsWith(Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar.ToString()))
        str = str + Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar.ToString();
      this.fullName = str + this.dllName;
      this.fullInstaller = str + "RegOxShellExW.exe";
    }

    protected virtual void OnFinished(ShellExtensionEventArgs e)
    {
      ShellExtensionInstallerEventHandler finished = this.Finished;
      if (finished == null)
        return;
      finished((object) this, e);
    }

    private void RegisterUnregister(bool register)
    {
      if (register)
      {
        Logger.Info("Registering ShellExtension {0} using installer {1}", (object) this.fullName, (object) this.fullInstaller);
      }
      else
      {
        Logger.Info("De-Registering ShellExtension {0} using installer {1}", (object) this.fullName, (object) this.fullInstaller);
      }
      if (!this.InstallerExists())
        throw new FileNotFoundException(string.Format("Installer not found: {0}", (object) this.fullInstaller));
#pragma warning disable CA1416
      if (!Alphaleonis.Win32.Filesystem.File.Exists(this.fullName))
        throw new FileNotFoundException("File not found: " + this.fullName);
      string str1 = "deregister";
      if (register)
        str1 = "register";
#pragma warning restore CA1416
      string fileName = "\"" + this.fullInstaller + "\"";
      string str2 = "\"" + this.fullName + "\"";
      string str3 = string.Format("--mode {0} --verbose --restartExplorer --path {1}", (object) str1, (object) str2);
      Logger.Info(fileName + " " + str3);
      ProcessStartInfo startInfo = new ProcessStartInfo(fileName, str3);
      startInfo.Verb = "runas";
      using Process process = Process.Start(startInfo);
      process.WaitForExit();
      int exitCode = process.ExitCode;
      if (exitCode != 0)
      {
        string str4 = register ? "register" : "deregister";
        throw new Exception(string.Format("Failed to {0} DLL {1}. RegOxShellEx error code: {2}. Command: {3}", (object) str4, (object) this.fullName, (object) exitCode, (object) (fileName + " " + str3)));
      }
      if (!register)
        return;
      IconOverlayCheck instance = new IconOverlayCheck();
      int iconOverlayAmount = instance.GetIconOverlayAmount();
      if (iconOverlayAmount <= IconOverlayCheck.MaxOverlayAmount)
        return;
      Logger.Warning("Warning after registering ShellExtension {0} using installer {1}:", (object) this.fullName, (object) this.fullInstaller);
      Logger.Warning("The maximum amount of supported icon overlays exceeded.");
      Logger.Warning(string.Format("Windows only supports {0} overlays but currently {1} are installed", (object) IconOverlayCheck.MaxOverlayAmount, (object) iconOverlayAmount));
      Logger.Warning(string.Format("This means only the first {0} overlays are used by the shell", (object) IconOverlayCheck.MaxOverlayAmount));
      string[] overlays = instance.GetOverlays();

      if (overlays != null)
      {
        Logger.Warning("Installed overlays:");
        foreach (string str4 in overlays)
          Logger.Warning(str4);
      }
      else
      {
        Logger.Error("Error. Cannot get the list of overlays.");
      }
    }

    public void Install()
    {
      try
      {
        Logger.Info("Installing ShellExtension...");
        this.RegisterUnregister(true);
        Logger.Info("done");
        this.OnFinished(new ShellExtensionEventArgs()
        {
          Exception = (Exception) null,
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
          Exception = (Exception) null,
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
