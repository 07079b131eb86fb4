/*
 * An internal class with no members, holding no state and doing nothing.
 */
using ZenneNor.Public.Ajax.Folders;

namespace ZenneNor.CyleVel.Core.RemoteFolders
{
    internal class FolderManager
    {
    }
}
