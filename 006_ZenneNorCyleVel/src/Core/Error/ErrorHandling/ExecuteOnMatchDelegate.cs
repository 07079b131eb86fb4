/*
 * Declares a void delegate that receives an Account and a root FolderMapping.
 */
using ZenneNor.CyleVel.Core.FileSystem;

namespace ZenneNor.CyleVel.Core.Error.ErrorHandling
{
    public delegate void ExecuteOnMatchDelegate(Account account, FolderMapping rootFolderMapping);
}
