/*
 * Internal contract for a named, described task that takes an IConfiguration and a version string
 * and returns bool.
 */
using ZenneNor.CyleVel.Configuration;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    internal interface IFileSystemUpdateTask
    {
        string Description { get; }

        string Name { get; }

        bool UpdateConfiguration(IConfiguration configuration, string newVersion);
    }
}
