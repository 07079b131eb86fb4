using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Update.Check
{
    public interface IUpdateStrategy
    {
        bool ShouldUpdate(FolderMapping rootFolderMapping);
    }
}
