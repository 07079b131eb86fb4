/*
 * Holds a named action attached to one file's metadata, keyed by directory and file name, and
 * renders as its Name.
 */
namespace ZenneNor.CyleVel.Core.FileSystem
{
    public class CyleVelFileMetaDataJumpAction
    {
        public string Name { get; set; }
        public string DirectoryName { get; set; }
        public string FileName { get; set; }
        public virtual CyleVelFileMetaData MetaData { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
