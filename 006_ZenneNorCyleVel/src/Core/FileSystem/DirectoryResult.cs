/*
 * Members take implicit values 0 to 3 in declaration order, so reordering them changes their
 * numbers.
 */
namespace ZenneNor.CyleVel.Core.FileSystem
{
    public enum DirectoryResult
    {
        DrNotCreateable,

        DrCreateable,

        DrExists,

        DrNoValidDirectory
    }
}
