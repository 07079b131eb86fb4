/*
 * Holds a named action attached to one directory's metadata, links back to that metadata, and
 * renders as its Name.
 */
namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class CyleVelDirectoryMetaDataJumpAction
    {
        public string DirectoryName { get; set; }
        public string Name { get; set; }
        public virtual CyleVelDirectoryMetaData MetaData { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }
}
