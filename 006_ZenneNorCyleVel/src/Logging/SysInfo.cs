using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;

using Microsoft.Win32;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.Core;
using ZenneNor.CyleVel.Core.Cache;
using ZenneNor.CyleVel.Core.IgnoreDefinitions;

namespace ZenneNor.CyleVel.Logging
{
    public class SysInfo
    {
        /// <summary>
        /// List of all found accounts
        /// </summary>
        private List<Account> _accounts;

        /// <summary>
        /// Set to true to cancel the creation of the gather data
        /// </summary>
        private bool _cancel;

        /// <summary>
        /// Configuration of the drive
        /// </summary>
        private IConfiguration _configuration;

        /// <summary>
        /// List of all found mappings to different servers
        /// </summary>
        private List<FolderMapping> _mappings;

        /// <summary>
        /// Cancels creating the gather data
        /// </summary>
        public void Cancel()
        {
            _cancel = true;
        }

        /// <summary>
        /// Gets all information
        /// </summary>
        /// <returns>
        /// A string with all information
        /// </returns>
        public string GetInfos()
        {
            var sb = new StringBuilder();

            _configuration = IocContainer.Get<IConfiguration>();
            _mappings = DirectoryManager.Instance.Folders;
            _accounts = DirectoryManager.Instance.Accounts;

            if (!_cancel)
            {
                // get environment info
                sb.AppendLine(GetEnvironmentInfo());
            }

            if (!_cancel)
            {
                // get user info
                sb.AppendLine(GetUserInfo());
            }

            if (!_cancel)
            {
                // get drive info
                sb.AppendLine(GetDriveInfo());
            }

            if (!_cancel)
            {
                // get registry info
                sb.AppendLine(GetRegistryInfo());
            }

            if (_cancel)
            {
                throw new CancelSysInfoException();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Asynchronous calling of GetInfos task
        /// </summary>
        /// <returns>
        /// A string with all information
        /// </returns>
        public async Task<string> GetInfosAsync()
        {
            return await Task.Factory.StartNew(() => GetInfos());
        }

        /// <summary>
        /// Gets all environment information of the system
        /// </summary>
        /// <returns>
        /// All environment information of the system
        /// </returns>
        public string GetEnvironmentInfo()
        {
            try
            {
                var sb = new StringBuilder();

                sb.AppendLine("---- Environment ----");
                sb.AppendLine();

                OperatingSystem os = Environment.OSVersion;

                // Get the os name
                string key = Environment.Is64BitOperatingSystem
                                                   ? @"SOFTWARE\Wow6432Node\Microsoft\Windows NT\CurrentVersion"
                                                       : @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

                RegistryKey subkey = Registry.LocalMachine.OpenSubKey(key);

                using (subkey)
                {
                    if (subkey != null)
                    {
                        sb.AppendLine(string.Format("OS Name: {0}", subkey.GetValue("ProductName")));
                    }
                    else
                    {
                        sb.AppendLine("OS Name: not available");
                    }
                }

                // Get some os infos
                sb.AppendLine(string.Format("OS Version: {0}", os.VersionString));
                sb.AppendLine(string.Format("OS Service Pack: {0}", os.ServicePack));
                sb.AppendLine(string.Format("OS Bits: {0}", Environment.Is64BitOperatingSystem ? "64bit" : "32bit"));
                sb.AppendLine(string.Format("OS Platform: {0}", os.Platform));

                sb.AppendLine();
                sb.AppendLine();

                return sb.ToString();
            }
            catch (Exception e)
            {
                Logger.Error("Error getting environment info: {0}", e.Message);
                Logger.Verbose(e.StackTrace);

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets all user information
        /// </summary>
        /// <returns>
        /// A string with all user information
        /// </returns>
        public string GetUserInfo()
        {
            try
            {
                var sb = new StringBuilder();

                sb.AppendLine("---- User ----");
                sb.AppendLine();

                // Get the current user
                sb.AppendLine(string.Format("User: {0}", Environment.UserName));
                sb.AppendLine(string.Format("Is user administrator: {0}", new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator) ? "Yes" : "No"));

                sb.AppendLine();
                sb.AppendLine();

                return sb.ToString();
            }
            catch (Exception e)
            {
                Logger.Error("Error getting user info: {0}", e.Message);
                Logger.Verbose(e.StackTrace);

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets all drive information
        /// </summary>
        /// <returns>
        /// A string with all drive information
        /// </returns>
        public string GetDriveInfo()
        {
            try
            {
                var sb = new StringBuilder();

                sb.AppendLine("---- Client ----");
                sb.AppendLine();

                var applicationName = _configuration.ApplicationNameInApp;

                // Get some app infos
                sb.AppendLine(string.Format("{0} Client version: {1}.", applicationName, ZenneNor.Public.AssemblyInfo.AssemblyVersion));
                sb.AppendLine(string.Format("{0} API version: {1}.", applicationName, 7));

                sb.AppendLine();
                sb.AppendLine();

                return sb.ToString();
            }
            catch (Exception e)
            {
                Logger.Error("Error getting drive info: {0}", e.Message);
                Logger.Verbose(e.StackTrace);

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets all important registry keys and datas
        /// </summary>
        /// <returns>
        /// A string with all important registry keys and datas
        /// </returns>
        public string GetRegistryInfo()
        {
            try
            {
                var sb = new StringBuilder();

                sb.AppendLine("---- Registry ----");
                sb.AppendLine();

                // iterate all registry keys
                IterateRegistry("SOFTWARE\\ZenneNor\\CyleVel", sb);

                sb.AppendLine();
                sb.AppendLine();

                return sb.ToString();
            }
            catch (Exception e)
            {
                Logger.Error("Error getting registry info: {0}", e.Message);
                Logger.Verbose(e.StackTrace);

                return string.Empty;
            }
        }

        /// <summary>
        /// Iterates through all registry keys recursive
        /// </summary>
        /// <param name="keyStr">
        /// Startpoint registry key
        /// </param>
        /// <param name="stringBuilder">
        /// StringBuilder to which all data should be appended
        /// </param>
        private void IterateRegistry(string keyStr, StringBuilder stringBuilder)
        {
            try
            {
                if (_cancel)
                {
                    throw new CancelSysInfoException();
                }

                RegistryKey key = Registry.CurrentUser.OpenSubKey(keyStr);

                using (key)
                {
                    stringBuilder.AppendLine(key.ToString());

                    foreach (var keyName in key.GetValueNames())
                    {
                        stringBuilder.AppendLine(string.Format("\t{0} ({1}) = {2}", keyName, key.GetValueKind(keyName), key.GetValue(keyName)));
                    }

                    stringBuilder.AppendLine();

                    foreach (var subKeyName in key.GetSubKeyNames())
                    {
                        IterateRegistry(keyStr + string.Format("\\{0}", subKeyName), stringBuilder);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error iterating registry: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Gets all network information
        /// </summary>
        /// <returns>
        /// A string with all network information
        /// </returns>
        [Obsolete]
        public string GetNetworkInfo()
        {
            try
            {
                var servers = new List<string>();

                // perform a trace route to all mapped accounts
                var sb = new StringBuilder();

                sb.AppendLine("---- Network ----");
                sb.AppendLine();

                foreach (FolderMapping f in _mappings)
                {
                    if (_cancel)
                    {
                        throw new CancelSysInfoException();
                    }

                    if (!servers.Contains(f.Account.RemoteServer))
                    {
                        sb.AppendLine(string.Format("Trace route for {0}:", f.Account.RemoteServer));

                        var uri = new Uri(f.Account.RemoteServer);
                        var hostname = uri.Host;
                        IPAddress ip;

                        if (!IPAddress.TryParse(hostname, out ip))
                        {
                            ip = Dns.GetHostEntry(hostname).AddressList[0];
                        }

                        var replies = Tracert.TraceRoute(ip, 30, 5000);

                        foreach (Tracert.TracertEntry reply in replies)
                        {
                            sb.AppendLine(string.Format("\t{0}", reply));
                        }

                        sb.AppendLine();

                        servers.Add(f.Account.RemoteServer);
                    }
                }

                sb.AppendLine();

                return sb.ToString();
            }
            catch (Exception e)
            {
                Logger.Error("Error getting network info: {0}", e.Message);
                Logger.Verbose(e.StackTrace);

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets all file system information
        /// </summary>
        /// <returns>
        /// A string with all file system information
        /// </returns>
        [Obsolete]
        public string GetFileSystemInfo()
        {
            try
            {
                var sb = new StringBuilder();

                sb.AppendLine("---- File system ----");
                sb.AppendLine();

                // get all file system information
                IUnitOfWork unitofwork = IocContainer.Get<IUnitOfWork>();

                var fileDictionary = new Dictionary<DirectoryInfo, List<CyleVelFile>>();

                long totalSize = 0;
                long totalFiles = 0;
                long totalDirectories = 0;

                // The file records load their directory lazily, so the unit of work stays open
                // while the directories are iterated.
                using (unitofwork)
                {
                    foreach (Account a in _accounts)
                    {
                        var oxFiles = unitofwork.CyleVelFileRepository.GetAll(a.MainFolderPath).ToList();

                        fileDictionary.Add(new DirectoryInfo(a.MainFolderPath), oxFiles);
                    }

                    foreach (var keyValuePair in fileDictionary)
                    {
                        // append headers
                        sb.AppendLine("--------------------------------------------------");
                        this.IterateDirectories(keyValuePair.Key, sb, keyValuePair.Value, ref totalFiles, ref totalDirectories, ref totalSize);
                    }
                }

                sb.AppendLine("--------------------------------------------------");
                sb.AppendLine(string.Format("{0} files in {1} directories with the size of {2} bytes", totalFiles, totalDirectories, totalSize));

                return sb.ToString();
            }
            catch (Exception e)
            {
                Logger.Error("Error getting file system info: {0}", e.Message);
                Logger.Verbose(e.StackTrace);

                return string.Empty;
            }
        }

        /// <summary>
        /// Iterates through all directories and subdirectories
        /// </summary>
        /// <param name="directory">
        /// Startpoint directory
        /// </param>
        /// <param name="stringBuilder">
        /// StringBuilder to which all data should be appended
        /// </param>
        /// <param name="fileInfos">
        /// List of files for this directory
        /// </param>
        /// <param name="totalFiles">
        /// All total files
        /// </param>
        /// <param name="totalDirectories">
        /// All total directories
        /// </param>
        /// <param name="totalSize">
        /// Total size of all files
        /// </param>
        [Obsolete]
        private void IterateDirectories(DirectoryInfo directory, StringBuilder stringBuilder, List<CyleVelFile> fileInfos, ref long totalFiles, ref long totalDirectories, ref long totalSize)
        {
            try
            {
                if (_cancel)
                {
                    throw new CancelSysInfoException();
                }

                totalDirectories++;

                var filesSb = new StringBuilder();
                var filesInDir = directory.EnumerateFiles().ToList();
                long directorySize = 0;

                foreach (FileInfo fileInfo in filesInDir)
                {
                    totalFiles++;

                    CyleVelFile currentOxFile = fileInfos.Find(x => x.FullName == fileInfo.FullName);

                    filesSb.AppendLine(string.Format("\t{0} (Size: {1} Bytes) (Checksum: {2}) (Sync state: {3})", fileInfo.Name, fileInfo.Length, currentOxFile != null ? currentOxFile.Checksum : "not available", GetSyncStateForObject(fileInfo.FullName)));

                    directorySize += fileInfo.Length;
                }

                // append files to directory
                stringBuilder.AppendLine(string.Format("{0} (Size: {1} Bytes) (Sync state: {2}) (Number of files: {3})", directory.FullName, directorySize, GetSyncStateForObject(directory.FullName), filesInDir.Count));
                totalSize += directorySize;
                stringBuilder.AppendLine(filesSb.ToString());
                stringBuilder.AppendLine();

                foreach (DirectoryInfo subdir in directory.EnumerateDirectories())
                {
                    this.IterateDirectories(subdir, stringBuilder, fileInfos, ref totalFiles, ref totalDirectories, ref totalSize);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error iterating directories: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
            }
        }

        /// <summary>
        /// Gets the sync state for a given object (file or directory).
        /// </summary>
        /// <param name="fullName">
        /// File or directory
        /// </param>
        /// <returns>
        /// Sync state as string
        /// </returns>
        [Obsolete]
        private string GetSyncStateForObject(string fullName)
        {
            try
            {
                if (!DirectoryManager.Instance.IsInSynchronizedFolder(fullName))
                {
                    return "Unknown item";
                }

                using (IUnitOfWork unitofwork = IocContainer.Get<IUnitOfWork>())
                {
                    var isFile = File.Exists(fullName);

                    // Is there a record for a file with a sync error
                    if (isFile && unitofwork.CyleVelSynchronizationErrorRepository.FindByFullName(fullName) != null)
                    {
                        return "Synchronizing error";
                    }

                    var isDir = Directory.Exists(fullName + Path.DirectorySeparatorChar);

                    // Is there a record for a directory with a sync error
                    if (isDir && unitofwork.CyleVelSynchronizationErrorRepository.FindByDirectory(fullName + Path.DirectorySeparatorChar).Any())
                    {
                        return "Synchronizing error";
                    }

                    var ignoreDefinitions = IocContainer.Get<IIgnoreDefinitionSet>();

                    // Is the file or directory ignored
                    if (ignoreDefinitions.IsFileIgnored(fullName) == IgnoreState.Ignored || ignoreDefinitions.IsDirectoryIgnored(fullName + Path.DirectorySeparatorChar) == IgnoreState.Ignored)
                    {
                        return "Unknown item";
                    }

                    if (IocContainer.Get<IItemCache>().IsItemSynchronizing(fullName))
                    {
                        return "Synchronizing";
                    }

                    // Is there a record for a file
                    if (isFile && unitofwork.CyleVelFileRepository.FindByFullName(fullName) != null)
                    {
                        return "Synchronized";
                    }

                    // Is there a record for a directory
                    if (isDir && unitofwork.CyleVelDirectoryRepository.FindByName(fullName + Path.DirectorySeparatorChar) != null)
                    {
                        return "Synchronized";
                    }
                }

                // still not found, should not occur
                return "Unknown item";
            }
            catch (Exception e)
            {
                Logger.Error("Error getting sync state: {0}", e.Message);
                Logger.Verbose(e.StackTrace);

                return "Error getting state";
            }
        }
    }

    public class CancelSysInfoException : Exception
    {
    }
}
