/*
 * Decides from the root folder mapping whether an update should happen.
 */
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Update.Check
{
    public interface IUpdateStrategy
    {
        bool ShouldUpdate(FolderMapping rootFolderMapping);
    }
}
