/*
 * Tells the Windows shell that folders or files have changed by calling SHChangeNotify once per
 * path, so Explorer refreshes how they are shown. Each path is copied to unmanaged memory for the
 * call and freed right after. Notifications are flushed without waiting for the shell to handle
 * them.
 */
using ZenneNor.CyleVel.Configuration.Architecture;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZenneNor.CyleVel.Core.IPC
{
  public class ShellNotification
  {
    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(ShellNotification.HChangeNotifyEventID wEventId, ShellNotification.HChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);

    public void UpdateShellDirectories(IEnumerable<string> paths)
    {
      // Materialises the sequence once and forwards it to the array overload.
      this.UpdateShellDirectories(paths.ToArray<string>());
    }

    public void UpdateShellDirectories(params string[] paths)
    {
      foreach (string path in paths)
      {
        // On Windows, StringToCoTaskMemAuto produces UTF-16, which matches the SHCNF_PATHW flag
        // saying dwItem1 is a wide-character path.
        IntPtr pathPtr = Marshal.StringToCoTaskMemAuto(path);
        try
        {
          // SHCNE_UPDATEDIR asks the shell to refresh a folder's contents. SHCNF_FLUSHNOWAIT
          // delivers the event without blocking this thread.
          ShellNotification.SHChangeNotify(ShellNotification.HChangeNotifyEventID.SHCNE_UPDATEDIR, ShellNotification.HChangeNotifyFlags.SHCNF_PATHW | ShellNotification.HChangeNotifyFlags.SHCNF_FLUSHNOWAIT, pathPtr, IntPtr.Zero);
        }
        finally
        {
          // Freed in finally so a failing call does not leak the buffer.
          Marshal.FreeCoTaskMem(pathPtr);
        }
      }
    }

    public void UpdateShellFiles(params string[] fullFileNames)
    {
      foreach (string fullFileName in fullFileNames)
      {
        IntPtr fileNamePtr = Marshal.StringToCoTaskMemAuto(fullFileName);
        try
        {
          // SHCNE_UPDATEITEM targets a single item rather than a whole folder.
          ShellNotification.SHChangeNotify(ShellNotification.HChangeNotifyEventID.SHCNE_UPDATEITEM, ShellNotification.HChangeNotifyFlags.SHCNF_PATHW | ShellNotification.HChangeNotifyFlags.SHCNF_FLUSHNOWAIT, fileNamePtr, IntPtr.Zero);
        }
        finally
        {
          Marshal.FreeCoTaskMem(fileNamePtr);
        }
      }
    }

    /// <summary>
    /// Values mirror the shell's SHCNE constants; only SHCNE_UPDATEDIR and SHCNE_UPDATEITEM are
    /// used in this class.
    /// </summary>
    [Flags]
    private enum HChangeNotifyEventID
    {
      SHCNE_ALLEVENTS = 2147483647, // 0x7FFFFFFF
      SHCNE_ASSOCCHANGED = 134217728, // 0x08000000
      SHCNE_ATTRIBUTES = 2048, // 0x00000800
      SHCNE_CREATE = 2,
      SHCNE_DELETE = 4,
      SHCNE_DRIVEADD = 256, // 0x00000100
      SHCNE_DRIVEADDGUI = 65536, // 0x00010000
      SHCNE_DRIVEREMOVED = 128, // 0x00000080
      SHCNE_EXTENDED_EVENT = 67108864, // 0x04000000
      SHCNE_FREESPACE = 262144, // 0x00040000
      SHCNE_MEDIAINSERTED = 32, // 0x00000020
      SHCNE_MEDIAREMOVED = 64, // 0x00000040
      SHCNE_MKDIR = 8,
      SHCNE_NETSHARE = 512, // 0x00000200
      SHCNE_NETUNSHARE = 1024, // 0x00000400
      SHCNE_RENAMEFOLDER = 131072, // 0x00020000
      SHCNE_RENAMEITEM = 1,
      SHCNE_RMDIR = 16, // 0x00000010
      SHCNE_SERVERDISCONNECT = 16384, // 0x00004000
      SHCNE_UPDATEDIR = 4096, // 0x00001000
      SHCNE_UPDATEITEM = 8192, // 0x00002000
      SHCNE_UPDATEIMAGE = 32768, // 0x00008000
    }

    [Flags]
    private enum HChangeNotifyFlags
    {
      /// <summary>
      /// The low values are a type code, not independent bits. PATHW (5) is OR-ed with FLUSHNOWAIT
      /// (0x2000) without overlapping it.
      /// </summary>
      SHCNF_DWORD = 3,
      SHCNF_IDLIST = 0,
      SHCNF_PATHA = 1,
      SHCNF_PATHW = 5,
      SHCNF_PRINTERA = 2,
      SHCNF_PRINTERW = 6,
      SHCNF_FLUSH = 4096, // 0x00001000
      SHCNF_FLUSHNOWAIT = 8192, // 0x00002000
    }
  }
}
