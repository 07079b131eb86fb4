/*
 * Implemented by ChecksumCreator, where the IsUpdateNecessary overloads test staleness, the
 * UpdateIfNecessary overloads recompute when stale, and UpdateVirtual recomputes every time. The
 * list parameters collect ignore patterns met along the way, and FilesNotAccessible reports files
 * that could not be read.
 */
using ZenneNor.Public.Ajax.Drive;
using System.Collections.Generic;
using ZenneNor.CyleVel.DAL;

namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
	public interface IChecksumCreator
	{
		event ChecksumCreatorEventHandler FilesNotAccessible;

		string ChecksumForEmptyDirectory();

		bool UpdateIfNecessary(CyleVelFile file);

		bool UpdateIfNecessary(FolderMapping rootFolderMapping, CyleVelDirectory directory, IUnitOfWork unitOfWork);

		bool UpdateIfNecessary(FolderMapping rootFolderMapping, CyleVelDirectory directory, IList<FilePattern> filteredfiles, out DirectoryPattern directoryFilter, IUnitOfWork unitOfWork);

		bool IsUpdateNecessary(CyleVelFile file);

		bool IsUpdateNecessary(FolderMapping rootFolderMapping, CyleVelDirectory directory, List<FilePattern> filteredfiles, out DirectoryPattern directoryFilter, IUnitOfWork unitOfWork);

		bool UpdateVirtual(FolderMapping rootFolderMapping, CyleVelDirectory directory, IUnitOfWork unitOfWork);

		bool UpdateVirtual(FolderMapping rootFolderMapping, CyleVelDirectory directory, IList<FilePattern> filteredFiles, IUnitOfWork unitOfWork);
	}
}
