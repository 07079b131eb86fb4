/*
 * Decides whether a virtual file is protected. Only the file named exactly ".drive-meta" is left
 * unprotected; every other virtual file counts as protected.
 */
using System;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    internal class VirtualMetaDataFileProtection : IVirtualFileProtection
    {      
        public bool IsVirtualFileProtected(CyleVelFile virtualFile)
        {
            // Throws rather than returning false for a non-virtual file, so callers must check the
            // file's Virtual flag first.
            if (!virtualFile.Virtual)
            {
                throw new ArgumentException("file is not virtual as supposed to be", "virtualFile");
            }

            // An ordinal, case-sensitive match, so a name that differs only in letter case is
            // still protected.
            if (virtualFile.FileName == ".drive-meta")
            {
                return false;
            }
                          

            return true;
        }       
    }
}
