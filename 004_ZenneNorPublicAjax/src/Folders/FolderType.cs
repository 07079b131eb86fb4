/*
 * Numeric folder kinds; casting 4 or 6 yields an unnamed value.
 */
namespace ZenneNor.Public.Ajax.Folders
{
    public enum FolderType
    {
        Unknown        = 0,
        Private        = 1,
        Public         = 2,
        Shared         = 3,
        SystemFolder   = 5,
        Mail           = 7
    }
}
