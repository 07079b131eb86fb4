/*
 * Clears resolved synchronization errors from the local database in one unit of work. Each error's
 * stored record is deleted, and then the item its full path points to is tidied. A tracked file
 * has its directory's checksum time reset and is dropped if it is gone from disk; otherwise, a
 * tracked directory with that name is dropped if it is gone. Any quarantine entry for the path is
 * removed, and its directory's checksum time is reset. All changes are saved together at the end.
 */
using System;
using System.IO;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.FileSystem
{
    public static class CyleVelSynchronizationErrorResolver
    {

        public static void Resolve(params CyleVelSynchronizationError[] errors)
        {
            using (IUnitOfWork db = IocContainer.Get<IUnitOfWork>())
            {
                // Set on the first error, so a call with no errors saves nothing.
                var transactionStarted = false;


                foreach (CyleVelSynchronizationError error in errors)
                {
                    db.CyleVelSynchronizationErrorRepostiory.Delete(error);
                    transactionStarted = true;

                    CyleVelFile file = db.CyleVelFileRepository.FindByFullName(error.FullPath);
                    if (file != null)
                    {
                        // The directory is taken before the file entry may be deleted, so it can
                        // still be updated afterwards.
                        CyleVelDirectory fileDirectory = file.Directory;

						fileDirectory.ChecksumCreatedOn = DateTime.MinValue;
						
						if (!File.Exists(file.FullName))
                        {
                            db.CyleVelFileRepository.Delete(file);
                        }

                        db.CyleVelDirectoryRepository.Update(fileDirectory);                            
                    }
                    else
                    {
                        // Reached only when no file has this path, so the same full path is tried
                        // as a folder.
                        CyleVelDirectory error_directory = db.CyleVelDirectoryRepository.FindByName(error.FullPath);
                        if (error_directory != null)
                        {
                            if (!Directory.Exists(error_directory.DirectoryName))
                            {
                                db.CyleVelDirectoryRepository.Delete(error_directory);
                            }
                        }
                    }

                    CyleVelQuarantineItem quarantineItem = db.CyleVelQuarantineItemRepository.FindByFullName(error.FullPath);
                    if (quarantineItem != null)
                    {
                        db.CyleVelQuarantineItemRepository.Delete(quarantineItem);

                        CyleVelDirectory quarantineItemDirectory = db.CyleVelDirectoryRepository.FindByName(quarantineItem.Directory);
                        if (quarantineItemDirectory != null)
                        {
                            quarantineItemDirectory.ChecksumCreatedOn = DateTime.MinValue;
                            db.CyleVelDirectoryRepository.Update(quarantineItemDirectory); 
                        }
                    }
                }

                // Nothing is written until here, so every delete and update for every error goes
                // out in one save.
                if (transactionStarted)
                    db.SaveChanges();
            }
        }
    }
}
