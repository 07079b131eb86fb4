/*
 * Internal contract that exposes one read-only directory string.
 */
namespace ZenneNor.CyleVel.Core.FileSystem
{
    internal interface IApplicationDirectory
    {
        string ApplicationDirectory { get; }
    }
}
