/*
 * Internal contract that answers a yes-or-no question for one CyleVelFile.
 */
namespace ZenneNor.CyleVel.Core.FileSystem
{
    internal interface IVirtualFileProtection
    {
        bool IsVirtualFileProtected(CyleVelFile virtualFile);
    }
}
