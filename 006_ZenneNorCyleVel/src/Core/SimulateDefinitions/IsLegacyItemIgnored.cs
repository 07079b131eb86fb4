/*
 * Treats a file as simulated only when the remote settings report no supported API version and the
 * file path matches one of the global file filter regexes; directories are never simulated here.
 */
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Security;
using ZenneNor.CyleVel.Core.RemoteSettings;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using System.Text.RegularExpressions;

namespace ZenneNor.CyleVel.Core.SimulateDefinitions
{
    public class IsLegacyItemIgnored : ISimulateDefinition
    {
        public SimulateDefinitionResult IsFileSimulated(string file)
        {
            var isIgnored = false;

            // With a known API version no filter is applied and the file is reported as not
            // simulated.
            if (IocContainer.Get<IRemoteSettings>().SupportedApiVersion == null)
            {
                using (IocContainer.Get<IUnitOfWork>())
                {
                    foreach (var fileFilter in Globals.FileFilters)
                    {
                        // The first matching filter decides, and the remaining patterns are
                        // skipped.
                        if (Regex.IsMatch(file, fileFilter.Pattern))
                        {
                            isIgnored = true;
                            break;
                        }
                    }
                }
            }

            // The message is set even when nothing matched, but IsSimulated is false in that case.
            var returnObject = new SimulateDefinitionResult
            {
                IsSimulated = isIgnored,
                Message = "Simulating filtered/ignored file while connected to an older backend",
                RaiseError = false
            };
            return returnObject;
        }

        public SimulateDefinitionResult IsDirectorySimulated(string directory)
        {
            return new SimulateDefinitionResult { IsSimulated = false };
        }
    }
}
