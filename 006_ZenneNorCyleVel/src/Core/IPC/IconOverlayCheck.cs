/*
 * Counts the icon overlay handlers registered under the machine-wide registry key and tells
 * whether adding more would pass the limit of 15 held in MaxOverlayAmount. Both lookups open the
 * key again on every call, so results reflect the registry at that moment. CheckIconOverlay builds
 * on GetIconOverlayAmount.
 */
using Microsoft.Win32;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.Architecture;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.IPC
{
  internal class IconOverlayCheck
  {
    // based on https://docs.microsoft.com/en-us/windows/win32/shell/integrate-shell-iconoverlayhandlers
    public static readonly int MaxOverlayAmount = 15;
    /// <summary>
    /// Relative to HKEY_LOCAL_MACHINE; each subkey is one registered overlay identifier.
    /// </summary>
    private const string OverlayPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\ShellIconOverlayIdentifiers\\";
    
    public int GetIconOverlayAmount()
    {
      // Stays 0 when the key is missing, so a machine without the key counts as having no
      // overlays.
      int overlayAmount = 0;
#pragma warning disable CA1416 // Validate platform compatibility: 'Microsoft.Win32.RegistryKey.OpenSubKey(string, bool)' is unsupported on: 'macOS'
      using RegistryKey overlays = Registry.LocalMachine.OpenSubKey(IconOverlayCheck.OverlayPath);
#pragma warning restore CA1416 // Validate platform compatibility
      if (overlays != null)
      {
        overlayAmount = overlays.SubKeyCount;
      }

      return overlayAmount;
    }
    
    
    /// <summary>
    /// Example: with 14 overlays present and the default of 1 new overlay, 15 is not above the
    /// limit and the method returns true; with 15 present it returns false.
    /// </summary>
    public bool CheckIconOverlay(uint newOverlays = 1)
    {
      var amountCurrentOverlays = GetIconOverlayAmount();
      var amountAfterInstall = amountCurrentOverlays + newOverlays;
      
      if (amountAfterInstall > IconOverlayCheck.MaxOverlayAmount)
      {
        return false;
      }

      return true;
    }
    
    /// <summary>
    /// Returns null rather than an empty array when the key cannot be opened, so callers must check
    /// for null.
    /// </summary>
    public string[] GetOverlays()
    {
#pragma warning disable CA1416 // Validate platform compatibility: 'Microsoft.Win32.RegistryKey.OpenSubKey(string, bool)' is unsupported on: 'macOS'
      using RegistryKey overlays = Registry.LocalMachine.OpenSubKey(IconOverlayCheck.OverlayPath);
      if (overlays != null)
      {
        return overlays.GetSubKeyNames();
      }
#pragma warning restore CA1416 // Validate platform compatibility
      
      return null;
    }
  }
}
