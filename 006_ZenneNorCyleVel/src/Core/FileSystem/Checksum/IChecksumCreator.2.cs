using System.Collections.Generic;
using ZenneNor.CyleVel.DAL;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
    public interface IChecksumCreator
    {
        event ChecksumCreatorEventHandler FilesNotAccessible;

        string ChecksumForEmptyDirectory();

        bool UpdateIfNecessary(CyleVelFile file);

        bool UpdateIfNecessary(FolderMapping rootFolderMapping, CyleVelDirectory directory, IUnitOfWork unitOfWork);

        bool UpdateIfNecessary(FolderMapping rootFolderMapping, CyleVelDirectory directory,
            IList<FilePattern> ignoredFilesOut, out DirectoryPattern ignoreDirectoryPattern, IUnitOfWork unitOfWork);

        bool IsUpdateNecessary(CyleVelFile file);

        bool IsUpdateNecessary(FolderMapping rootFolderMapping, CyleVelDirectory directory,
            List<FilePattern> ignoredFilesOut, out DirectoryPattern directoryIgnorePattern, IUnitOfWork unitOfWork);

        bool UpdateVirtual(FolderMapping rootFolderMapping, CyleVelDirectory directory, IUnitOfWork unitOfWork);

        bool UpdateVirtual(FolderMapping rootFolderMapping, CyleVelDirectory directory,
            IList<FilePattern> ignoredFilesOut, IUnitOfWork unitOfWork);
    }
}
