/*
 * Turns a downloaded ".drive-meta" JSON document into stored directory and file metadata, and into
 * activity-log entries describing what changed since the last stored copy. FileTransferCompleted
 * claims the download, reads the temporary file, parses it with DriveMetaFactory and passes the
 * result to ProcessMetaData, which loads or creates the directory record through a unit of work.
 * ProcessMetaData compares the stored permission JSON and file versions with the incoming ones and
 * appends Added, Edited, Shared, ShareRevoked and ShareLink entries to the shared
 * Globals.CollectedActivities list. It then overwrites every stored field, replaces jump actions,
 * saves once and, if any named participant changed, notifies open sharing windows on the UI
 * thread.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using ZenneNor.CyleVel.Core.ActivityLog;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.Util.Folders;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.View;
using ZenneNor.CyleVel.UI.ViewModel;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.Public.Ajax.Folders;
using ZenneNor.Public.Ajax.InfoStore;
using Exception = System.Exception;

namespace ZenneNor.CyleVel.Core.FileTransfer.Metadata
{
    /// <summary>
    /// Completion handler that acts only on virtual metadata downloads and keeps no state of its
    /// own; every call works through the IoC container, the shared activity list and a fresh unit
    /// of work.
    /// </summary>
    class MetaDataFileHandler : IFileTransferCompletedHandler
    {
        /// <summary>
        /// Returns true when the download is a virtual ".drive-meta" item, even if its data could
        /// not be fetched, and false for every other download, leaving it unclaimed;
        /// fullDestination is not read.
        /// </summary>
        public bool FileTransferCompleted(CyleVelDownloadItem download, string fullDestination)
        {
            // Both tests must hold: a real file with the same name, or a virtual item with another
            // name, falls through to return false.
            if (download.Virtual && download.RemoteFileName == ".drive-meta")
            {
                // The metadata is parsed and stored only when the download manager reports that
                // the data reached TemporaryDownloadDestination; on false nothing is read or
                // deleted.
                if (IocContainer.Get<IDownloadManager>().TransferData(download))
                {
                    // The whole JSON text is read into memory before parsing, so the temporary
                    // file is no longer needed once DriveMetaFactory has built the DriveMeta.
                    var data = File.ReadAllText(download.TemporaryDownloadDestination);
                    var metaData = DriveMetaFactory.CreateFromJson(data);
                    // RemoteDirectoryPath is the folder the metadata describes, and RootFolder is
                    // needed to map it to its local path.
                    ProcessMetaData(download.RootFolder, download.RemoteDirectoryPath, metaData);
                    // The temporary file is removed only after ProcessMetaData returns, so an
                    // exception during processing leaves it in place.
                    File.Delete(download.TemporaryDownloadDestination);
                }

                // The item counts as handled whether or not TransferData succeeded.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Merges one folder's DriveMeta into the store: directory record first, then each listed
        /// file, then a single save; activities are collected in Globals.CollectedActivities, and
        /// only named share changes set permissionsChanged.
        /// </summary>
        private void ProcessMetaData(FolderMapping rootFolder, string path, DriveMeta meta)
        {
            // The unit of work is disposed at the end of the using block, after SaveChanges and
            // the optional broadcast.
            using (var db = IocContainer.Get<IUnitOfWork>())
            {
                // createNew picks Create or Update for the directory at the end;
                // permissionsChanged decides whether sharing windows are told to refresh.
                var createNew = false;
                var permissionsChanged = false;
                // Records are keyed by the local path, so the remote path is translated first; the
                // same localFolderPath is written into every activity and child record below.
                var localFolderPath = DirectoryManager.Instance.RemotePathToLocalPath(rootFolder, path);
                // A null result means this folder has never been stored and is treated as newly
                // added.
                var directoryMeta = db.CyleVelDirectoryMetadataRepository.FindByName(localFolderPath);

                if (directoryMeta == null)
                {
                    // The empty list is needed because the file loop calls Find and Add on
                    // FileMetaData without a null check.
                    directoryMeta = new CyleVelDirectoryMetaData
                    {
                        FileMetaData = new List<CyleVelFileMetaData>()
                    };
                    createNew = true;
                    
                    // An Added entry is suppressed when a Renamed entry for the same local path is
                    // already collected, so a renamed folder is not also reported as new.
                    if (Globals.CollectedActivities.Find(x =>
                        x.Directory == localFolderPath && x.ActivityType == ActivityType.Renamed) == null)
                    {
                        Globals.CollectedActivities.Add(new CyleVelActivityLogData
                        {
                            ActivityType = ActivityType.Added,
                            CreatedBy = meta.CreatedBy,
                            CreatedOn = DateTime.Now,
                            Directory = localFolderPath,
                            DirectoryId = meta.Id,
                            FileName = TransformFolder.GetFolderName(localFolderPath),
                            OriginDestination = null,
                            DisplayName = null,
                            IsDirectory = true,
                            ModifiedBy = meta.ModifiedBy,
                            StackCount = 0
                        });                        
                    }

                }

                // Share comparison runs only when earlier permission JSON exists; a newly created
                // directory record has none, so its first metadata produces no share or link
                // activities.
                if (!string.IsNullOrEmpty(directoryMeta.ExtendedPermissionJson))
                {
                    var removedParticipants = new List<string>();
                    var addedParticipants = new List<string>();
                    // The previously stored permissions are the baseline; the new ones come
                    // straight from meta.ExtendedPermissions.
                    var oldPermissions = JsonConvert.DeserializeObject<List<ExtendedPermission>>(directoryMeta.ExtendedPermissionJson);

                    // Stored JSON of "null" deserializes to null, and then the directory-level
                    // share checks are skipped entirely.
                    if (oldPermissions != null)
                    {
                        //Start check for revoked user  
                        foreach (var oldPermission in oldPermissions.Where(x => x.Type != RecipientType.Anonymous))
                        {
                            // Participants are matched by Entity, not by display name; a named
                            // entry whose Entity no longer appears counts as revoked, while
                            // anonymous entries are handled by the link checks below.
                            if (meta.ExtendedPermissions.FirstOrDefault(x => x.Entity == oldPermission.Entity) ==
                                null)
                            {
                                removedParticipants.Add(oldPermission.DisplayName);
                            }
                        }

                        // Mirror of the revoked check: a named entry whose Entity was not in the
                        // old list counts as newly shared.
                        foreach (var newPermission in meta.ExtendedPermissions.Where(x => x.Type != RecipientType.Anonymous))
                        {
                            if (oldPermissions.FirstOrDefault(x => x.Entity == newPermission.Entity) == null)
                            {
                                addedParticipants.Add(newPermission.DisplayName);
                            }
                        }

                        // All revoked names go into one activity rather than one per person.
                        if (removedParticipants.Count > 0)
                        {
                            permissionsChanged = true;
                            // StackCount is the number of extra participants beyond the first,
                            // e.g. 1 removed gives 0 and 3 removed give 2; the directory entry
                            // leaves DisplayName null and keeps every name in
                            // RemovedParticipantsJson.
                            Globals.CollectedActivities.Add(new CyleVelActivityLogData
                            {
                                ActivityType = ActivityType.ShareRevoked,
                                CreatedBy = meta.CreatedBy,
                                CreatedOn = DateTime.Now,
                                Directory = localFolderPath,
                                DirectoryId = meta.Id,
                                FileName = TransformFolder.GetFolderName(localFolderPath),
                                OriginDestination = null,
                                DisplayName = null,
                                IsDirectory = true,
                                ModifiedBy = meta.ModifiedBy,
                                StackCount = removedParticipants.Count == 1 ? 0 : removedParticipants.Count - 1,
                                RemovedParticipantsJson = JsonConvert.SerializeObject(removedParticipants)
                            });
                        }

                        //Start check for shared users
                        if (addedParticipants.Count > 0)
                        {
                            // Set separately from the revoked branch so either change alone
                            // triggers the broadcast after saving.
                            permissionsChanged = true;
                            // Same grouping as the revoked entry: e.g. 2 added names give
                            // StackCount 1, with the names in AddedParticipantsJson.
                            Globals.CollectedActivities.Add(new CyleVelActivityLogData
                            {
                                ActivityType = ActivityType.Shared,
                                CreatedBy = meta.CreatedBy,
                                CreatedOn = DateTime.Now,
                                Directory = localFolderPath,
                                DirectoryId = meta.Id,
                                FileName = TransformFolder.GetFolderName(localFolderPath),
                                OriginDestination = null,
                                DisplayName = null,
                                IsDirectory = true,
                                ModifiedBy = meta.ModifiedBy,
                                StackCount = addedParticipants.Count == 1 ? 0 : addedParticipants.Count - 1,
                                AddedParticipantsJson = JsonConvert.SerializeObject(addedParticipants)
                            });

                        }

                        //Start check for removed Link
                        foreach (var oldPermission in oldPermissions.Where(x =>
                            x.Type == RecipientType.Anonymous && !string.IsNullOrEmpty(x.ShareURL)))
                        {
                            // A link is an anonymous permission with a non-empty ShareURL; an old
                            // link whose Entity has no matching link in the new list counts as
                            // removed; link changes do not set permissionsChanged.
                            if (meta.ExtendedPermissions.Where(x =>
                                    x.Type == RecipientType.Anonymous && !string.IsNullOrEmpty(x.ShareURL))
                                .FirstOrDefault(x => x.Entity == oldPermission.Entity) ==
                                null)
                            {
                                // HasLink false marks the ShareLink entry as a removal; one entry
                                // is logged per removed link.
                                Globals.CollectedActivities.Add(new CyleVelActivityLogData
                                {
                                    ActivityType = ActivityType.ShareLink,
                                    CreatedBy = meta.CreatedBy,
                                    CreatedOn = DateTime.Now,
                                    Directory = localFolderPath,
                                    DirectoryId = meta.Id,
                                    FileName = TransformFolder.GetFolderName(localFolderPath),
                                    OriginDestination = null,
                                    DisplayName = null,
                                    IsDirectory = true,
                                    ModifiedBy = meta.ModifiedBy,
                                    StackCount = 0,
                                    HasLink = false
                                });
                            }
                        }

                        //Start check for added link
                        foreach (var newPermission in meta.ExtendedPermissions.Where(x =>
                            x.Type == RecipientType.Anonymous && !string.IsNullOrEmpty(x.ShareURL)))
                        {
                            // A new link whose Entity had no link in the old list is reported as
                            // added, one entry per link.
                            if (oldPermissions.Where(x => x.Type == RecipientType.Anonymous && !string.IsNullOrEmpty(x.ShareURL))
                                .FirstOrDefault(x => x.Entity == newPermission.Entity) == null)
                            {
                                // HasLink true distinguishes an added link from the removal entry,
                                // which uses the same ActivityType.
                                Globals.CollectedActivities.Add(new CyleVelActivityLogData
                                {
                                    ActivityType = ActivityType.ShareLink,
                                    CreatedBy = meta.CreatedBy,
                                    CreatedOn = DateTime.Now,
                                    Directory = localFolderPath,
                                    DirectoryId = meta.Id,
                                    FileName = TransformFolder.GetFolderName(localFolderPath),
                                    OriginDestination = null,
                                    DisplayName = null,
                                    IsDirectory = true,
                                    ModifiedBy = meta.ModifiedBy,
                                    StackCount = 0,
                                    HasLink = true
                                });
                            }
                        }
                    }
                }

                // Every field is overwritten from the incoming metadata whether the record is new
                // or existing.
                directoryMeta.DirectoryName = localFolderPath;
                directoryMeta.DirectoryId = meta.Id;
                directoryMeta.RemoteDirectoryName = path;
                directoryMeta.CreatedBy = meta.CreatedBy;
                // Missing timestamps are stored as DateTime.MinValue and missing flags as false
                // rather than left null.
                directoryMeta.CreatedOn = meta.Created ?? DateTime.MinValue;
                directoryMeta.ModifiedOn = meta.Modified ?? DateTime.MinValue;
                directoryMeta.Shared = meta.Shared ?? false;
                directoryMeta.DefaultFolder = meta.DefaultFolder ?? false;
                // The serialized permissions become the baseline for the next comparison; a null
                // list is stored as the text "null".
                directoryMeta.ExtendedPermissionJson = JsonConvert.SerializeObject(meta.ExtendedPermissions);
                // Existing jump actions are deleted through their repository before the collection
                // reference is replaced, because once it is replaced the old entities are no
                // longer reachable from this record.
                if (directoryMeta.JumpActions != null && directoryMeta.JumpActions.Any())
                {
                    // Remove old JumpActions
                    db.CyleVelDirectoryMetaDataJumpActionRepository.Delete(directoryMeta.JumpActions.ToArray());
                }

                // Jump actions are rebuilt from scratch on every run rather than merged, so the
                // stored set always equals meta.Jump.
                directoryMeta.JumpActions = new Collection<CyleVelDirectoryMetaDataJumpAction>();
                foreach (var jumpAction in meta.Jump)
                {
                    var directoryJumpAction = new CyleVelDirectoryMetaDataJumpAction
                    {
                        Name = jumpAction,
                        DirectoryName = localFolderPath,
                        MetaData = directoryMeta,
                    };
                    directoryMeta.JumpActions.Add(directoryJumpAction);
                    // Each new action is linked both through the collection and through an
                    // explicit repository Create.
                    db.CyleVelDirectoryMetaDataJumpActionRepository.Create(directoryJumpAction);
                }


                // Only files listed in the metadata are visited; stored files absent from
                // meta.Files are left untouched.
                foreach (var fmd in meta.Files)
                {
                    var fileCreateNew = false;
                    // Files are matched by exact name within this directory's FileMetaData list.
                    var fileMetaData = directoryMeta.FileMetaData.Find(f => f.FileName == fmd.Name);
                    if (fileMetaData == null)
                    {
                        fileMetaData = new CyleVelFileMetaData();
                        // The new record is attached to the directory before any activity is
                        // built, so DirectoryMetaData.DirectoryId below reads the value already
                        // set from meta.Id.
                        directoryMeta.FileMetaData.Add(fileMetaData);
                        fileMetaData.DirectoryMetaData = directoryMeta;
                        fileCreateNew = true;

                        // As with folders, an Added entry is skipped when a Renamed entry already
                        // exists for the same directory and file name.
                        if (Globals.CollectedActivities.Find(x =>
                            x.Directory == localFolderPath && x.FileName == fmd.Name &&
                            x.ActivityType == ActivityType.Renamed) == null)
                        {
                            Globals.CollectedActivities.Add(new CyleVelActivityLogData
                            {
                                ActivityType = ActivityType.Added,
                                CreatedBy = fmd.CreatedBy,
                                CreatedOn = DateTime.Now,
                                Directory = localFolderPath,
                                DirectoryId = fileMetaData.DirectoryMetaData.DirectoryId,
                                FileName = fmd.Name,
                                OriginDestination = null,
                                DisplayName = null,
                                IsDirectory = false,
                                ModifiedBy = fmd.ModifiedBy,
                                StackCount = 0
                            });
                        }
                    }
                    else if (string.Compare(fileMetaData.Version, fmd.Version, StringComparison.Ordinal) < 0)
                    {
                        // Reached only for an existing file whose stored Version sorts before the
                        // incoming one under ordinal comparison, e.g. "3" against "4"; equal or
                        // smaller versions log nothing.
                        Globals.CollectedActivities.Add(new CyleVelActivityLogData
                        {
                            ActivityType = ActivityType.Edited,
                            CreatedBy = fmd.CreatedBy,
                            CreatedOn = DateTime.Now,
                            Directory = localFolderPath,
                            DirectoryId = fileMetaData.DirectoryMetaData.DirectoryId,
                            FileName = fmd.Name,
                            OriginDestination = null,
                            DisplayName = null,
                            IsDirectory = false,
                            ModifiedBy = fmd.ModifiedBy,
                            StackCount = 0
                        });

                        fileCreateNew = false;
                    }

                    // A newly created file record has no stored permission JSON, so no share or
                    // link activities are produced for it until a later run.
                    if (!string.IsNullOrEmpty(fileMetaData.ExtendedObjectPermissionJson))
                    {
                        var removedParticipants = new List<string>();
                        var addedParticipants = new List<string>();
                        // The old list comes from the last stored JSON; text "null" yields null
                        // and leads to the else branch below.
                        var oldPermissions =
                            JsonConvert.DeserializeObject<List<ExtendedPermission>>(fileMetaData
                                .ExtendedObjectPermissionJson);
                        // Unlike the directory case, the file's new permission list may be null
                        // and every use below guards for it.
                        var newPermissions = fmd.ExtendedObjectPermissions;

                        if (oldPermissions != null)
                        {
                            //Start check for revoked user  
                            foreach (var oldPermission in oldPermissions.Where(x => x.Type != RecipientType.Anonymous))
                            {
                                // If newPermissions is null the null-conditional yields null, so
                                // every named old participant counts as revoked.
                                if (newPermissions?.FirstOrDefault(x => x.Entity == oldPermission.Entity) ==
                                    null)
                                {
                                    removedParticipants.Add(oldPermission.DisplayName);
                                }
                            }

                            // With no new list there is nothing to add, so the added check is
                            // skipped.
                            if (newPermissions != null)
                            {
                                foreach (var newPermission in newPermissions.Where(x => x.Type != RecipientType.Anonymous))
                                {
                                    if (oldPermissions.FirstOrDefault(x => x.Entity == newPermission.Entity) == null)
                                    {
                                        addedParticipants.Add(newPermission.DisplayName);
                                    }
                                }
                            }

                            if (removedParticipants.Count > 0)
                            {
                                permissionsChanged = true;
                                // Unlike the directory entry, the file entry shows the first
                                // removed name in DisplayName; creator, modifier and DirectoryId
                                // still come from the directory meta, not from fmd.
                                Globals.CollectedActivities.Add(new CyleVelActivityLogData
                                {
                                    ActivityType = ActivityType.ShareRevoked,
                                    CreatedBy = meta.CreatedBy,
                                    CreatedOn = DateTime.Now,
                                    Directory = localFolderPath,
                                    DirectoryId = meta.Id,
                                    FileName = fmd.Name,
                                    OriginDestination = null,
                                    DisplayName = removedParticipants.First(),
                                    IsDirectory = false,
                                    ModifiedBy = meta.ModifiedBy,
                                    StackCount = removedParticipants.Count == 1 ? 0 : removedParticipants.Count - 1,
                                    RemovedParticipantsJson = JsonConvert.SerializeObject(removedParticipants)
                                });
                            }

                            if (addedParticipants.Count > 0)
                            {
                                permissionsChanged = true;
                                // Shows the first added name, with StackCount counting the others,
                                // e.g. 4 added give StackCount 3.
                                Globals.CollectedActivities.Add(new CyleVelActivityLogData
                                {
                                    ActivityType = ActivityType.Shared,
                                    CreatedBy = meta.CreatedBy,
                                    CreatedOn = DateTime.Now,
                                    Directory = localFolderPath,
                                    DirectoryId = meta.Id,
                                    FileName = fmd.Name,
                                    OriginDestination = null,
                                    DisplayName = addedParticipants.First(),
                                    IsDirectory = false,
                                    ModifiedBy = meta.ModifiedBy,
                                    StackCount = addedParticipants.Count == 1 ? 0 : addedParticipants.Count - 1,
                                    AddedParticipantsJson = JsonConvert.SerializeObject(addedParticipants)
                                });
                            }

                            //Start check for removed Link
                            foreach (var oldPermission in oldPermissions.Where(x =>
                                x.Type == RecipientType.Anonymous && !string.IsNullOrEmpty(x.ShareURL)))
                            {
                                // When newPermissions is null every old link is reported as
                                // removed, one ShareLink entry with HasLink false each.
                                if (newPermissions?.Where(x =>
                                        x.Type == RecipientType.Anonymous && !string.IsNullOrEmpty(x.ShareURL))
                                    .FirstOrDefault(x => x.Entity == oldPermission.Entity) ==
                                    null)
                                {
                                    Globals.CollectedActivities.Add(new CyleVelActivityLogData
                                    {
                                        ActivityType = ActivityType.ShareLink,
                                        CreatedBy = meta.CreatedBy,
                                        CreatedOn = DateTime.Now,
                                        Directory = localFolderPath,
                                        DirectoryId = meta.Id,
                                        FileName = fmd.Name,
                                        OriginDestination = null,
                                        DisplayName = null,
                                        IsDirectory = false,
                                        ModifiedBy = meta.ModifiedBy,
                                        StackCount = 0,
                                        HasLink = false
                                    });
                                }
                            }

                            //Start check for added link
                            if (newPermissions != null)
                            {
                                foreach (var newPermission in newPermissions.Where(x =>
                                    x.Type == RecipientType.Anonymous && !string.IsNullOrEmpty(x.ShareURL)))
                                {
                                    // A link counts as added only if no old anonymous link has the
                                    // same Entity.
                                    if (oldPermissions.Where(x =>
                                            x.Type == RecipientType.Anonymous && !string.IsNullOrEmpty(x.ShareURL))
                                        .FirstOrDefault(x => x.Entity == newPermission.Entity) == null)
                                    {
                                        Globals.CollectedActivities.Add(new CyleVelActivityLogData
                                        {
                                            ActivityType = ActivityType.ShareLink,
                                            CreatedBy = meta.CreatedBy,
                                            CreatedOn = DateTime.Now,
                                            Directory = localFolderPath,
                                            DirectoryId = meta.Id,
                                            FileName = fmd.Name,
                                            OriginDestination = null,
                                            DisplayName = null,
                                            IsDirectory = false,
                                            ModifiedBy = meta.ModifiedBy,
                                            StackCount = 0,
                                            HasLink = true
                                        });
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reached when the stored JSON was "null": the incoming permissions
                            // are treated as all new, and at most one link entry is logged no
                            // matter how many links exist.
                            if (fmd.ExtendedObjectPermissions?.Where(x =>
                                    x.Type == RecipientType.Anonymous && !string.IsNullOrEmpty(x.ShareURL))
                                .FirstOrDefault() != null)
                            {
                                Globals.CollectedActivities.Add(new CyleVelActivityLogData
                                {
                                    ActivityType = ActivityType.ShareLink,
                                    CreatedBy = meta.CreatedBy,
                                    CreatedOn = DateTime.Now,
                                    Directory = localFolderPath,
                                    DirectoryId = meta.Id,
                                    FileName = fmd.Name,
                                    OriginDestination = null,
                                    DisplayName = null,
                                    IsDirectory = false,
                                    ModifiedBy = meta.ModifiedBy,
                                    StackCount = 0,
                                    HasLink = true
                                });
                            }

                            // The "is var" pattern always matches, including null, so the real
                            // test is shares?.Count > 0, which fails for a null list and for an
                            // empty one.
                            if (fmd.ExtendedObjectPermissions?.Where(x => x.Type != RecipientType.Anonymous).ToList() is var 
                                shares && shares?.Count > 0)
                            {
                                // All named participants go into one Shared entry with the first
                                // in DisplayName, e.g. 3 shares give StackCount 2.
                                var displayNames = shares.Select(x => x.DisplayName).ToList();
                                Globals.CollectedActivities.Add(new CyleVelActivityLogData
                                {
                                    ActivityType = ActivityType.Shared,
                                    CreatedBy = meta.CreatedBy,
                                    CreatedOn = DateTime.Now,
                                    Directory = localFolderPath,
                                    DirectoryId = meta.Id,
                                    FileName = fmd.Name,
                                    OriginDestination = null,
                                    DisplayName = shares.First().DisplayName,
                                    IsDirectory = false,
                                    ModifiedBy = meta.ModifiedBy,
                                    StackCount = shares.Count == 1 ? 0 : shares.Count - 1,
                                    AddedParticipantsJson = JsonConvert.SerializeObject(displayNames)
                                });
                            }
                        }
                    }

                    // The email is cleared on every run; no value for it is taken from the
                    // metadata.
                    fileMetaData.CreatedByEmail = string.Empty;
                    fileMetaData.CreatedBy = fmd.CreatedBy;
                    fileMetaData.CreatedOn = fmd.Created ?? DateTime.MinValue;
                    fileMetaData.FileName = fmd.Name;
                    fileMetaData.Locked = fmd.Locked ?? false;
                    fileMetaData.ModifiedOn = fmd.Modified ?? DateTime.MinValue;
                    fileMetaData.ModifiedBy = fmd.ModifiedBy;
                    fileMetaData.PreviewUrl = fmd.Preview;
                    fileMetaData.ThumbnailUrl = fmd.Thumbnail;
                    fileMetaData.Shared = fmd.Shared ?? false;
                    fileMetaData.DirectoryName = localFolderPath;
                    // Serialized after the comparison above so the next run compares against this
                    // state.
                    fileMetaData.ExtendedObjectPermissionJson = JsonConvert.SerializeObject(fmd.ExtendedObjectPermissions);
                    // Stored version is the baseline for the next ordinal comparison that decides
                    // on an Edited entry.
                    fileMetaData.Version = fmd.Version;

                    // As for the directory, old file jump actions are deleted before their
                    // collection is replaced.
                    if (fileMetaData.JumpActions != null && fileMetaData.JumpActions.Any())
                    {
                        // Remove old JumpActions
                        db.CyleVelFileMetaDataJumpRepository.Delete(fileMetaData.JumpActions.ToArray());
                    }

                    fileMetaData.JumpActions = new Collection<CyleVelFileMetaDataJumpAction>();
                    foreach (var jumpAction in fmd.Jump)
                    {
                        var fileMetaDataJumpAction = new CyleVelFileMetaDataJumpAction
                        {
                            Name = jumpAction,
                            DirectoryName = localFolderPath,
                            FileName = fmd.Name,
                            MetaData = fileMetaData
                        };
                        // The action is linked to the file through MetaData and the collection,
                        // and then added through its repository.
                        fileMetaData.JumpActions.Add(fileMetaDataJumpAction);
                        // Add new JumpActions
                        db.CyleVelFileMetaDataJumpRepository.Add(fileMetaDataJumpAction);
                    }

                    // New records go through Create and existing ones through Update; nothing is
                    // written until SaveChanges.
                    if (fileCreateNew)
                    {
                        db.CyleVelFileMetadataRepository.Create(fileMetaData);
                    }
                    else
                    {
                        db.CyleVelFileMetadataRepository.Update(fileMetaData);
                    }
                }

                // The directory is registered after its files, which already reference it through
                // DirectoryMetaData.
                if (createNew)
                {
                    db.CyleVelDirectoryMetadataRepository.Create(directoryMeta);
                }
                else
                {
                    db.CyleVelDirectoryMetadataRepository.Update(directoryMeta);
                }

                // One save commits the directory, file and jump-action changes together;
                // "ProcessMetaData" is passed as the label for this save.
                db.SaveChanges("ProcessMetaData");


                // The broadcast happens only after the save and only for named participant
                // changes; link-only changes do not trigger it.
                if (permissionsChanged)
                {
                    BroadCastToOpenSharingWindows();
                }
            }
        }

        /// <summary>
        /// Tells open sharing windows to reload their invite lists; it does nothing when none is
        /// open.
        /// </summary>
        private static void BroadCastToOpenSharingWindows()
        {
            // WPF windows may only be enumerated on the UI thread, so the check runs through the
            // dispatcher; Invoke blocks the calling thread until it has finished.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The message is sent only when at least one SharingWindow is open.
                if (Application.Current.Windows.OfType<SharingWindow>().Any())
                {
                    // Receivers are matched by the message text, so this string must match what
                    // the sharing windows listen for.
                    CommunicationAggregator.BroadCast("UpdateSharingInviteList");
                }
            });
        }
    }
}
