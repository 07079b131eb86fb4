/*
 * Marks any file whose path ends in ".drive-meta" as simulated without raising an error;
 * directories are never simulated by this definition.
 */
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileSystem.Security;
using ZenneNor.CyleVel.IoC;
using System;

namespace ZenneNor.CyleVel.Core.SimulateDefinitions
{
    class DriveMetaDataFileSimulateDefinition : ISimulateDefinition
    {
        public SimulateDefinitionResult IsFileSimulated(string file)
        {
            // This is a case-sensitive suffix test on the whole path string, so "x.DRIVE-META" is
            // not matched.
            if (file.EndsWith(".drive-meta"))
            {
                return new SimulateDefinitionResult
                {
                    IsSimulated = true,
                    Message = "Simulating meta data handling in .meta-drive file",
                    RaiseError = false
                };
            }

            return new SimulateDefinitionResult { IsSimulated = false };
        }

        public SimulateDefinitionResult IsDirectorySimulated(string directory)
        {
            return new SimulateDefinitionResult { IsSimulated = false };
        }
    }
}
