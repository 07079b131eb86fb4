/*
 * Contract for unlinking everything, selected folder mappings or whole accounts; subscribers get
 * UnlinkerEventArgs through MappingUnlinked.
 */
namespace ZenneNor.CyleVel.Configuration
{
    using ZenneNor.CyleVel.Core.FileSystem;

    public delegate void UnlinkerEventHandler(IUnlinker sender, UnlinkerEventArgs args);

    public interface IUnlinker
    {
        event UnlinkerEventHandler MappingUnlinked;

        void UnlinkAll();
        bool Unlink(params FolderMapping[] folderMappings);
        bool Unlink(params Account[] accounts);
    }
}
