/*
 * Reads and stages changes to directory metadata rows through an Entity Framework context passed
 * in by the caller. Queries materialize their results into lists, and FindForDirectory matches a
 * directory path and everything beneath it; DeleteForDirectory reuses that match to remove those
 * rows. Create, Update and the delete methods only stage changes on the context, and none of them
 * saves, so the caller must save the context for the changes to persist.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.DAL.EF;

namespace ZenneNor.CyleVel.DAL
{
    /// <summary>
    /// Class EfDirectoryMetadataRepository.
    /// Represents the repository for directory metadata.
    /// </summary>
    public class EfDirectoryMetadataRepository : ICyleVelDirectoryMetadataRepository
    {
        #region Members
        /// <summary>
        /// The context is shared with the caller, so changes staged here are saved together with
        /// anything else pending on it.
        /// </summary>
        private readonly EfContext context;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public EfDirectoryMetadataRepository(EfContext context)
        {
            this.context = context;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Gets all Metadatas.
        /// </summary>
        /// <returns>List of all metadata.</returns>
        public IEnumerable<CyleVelDirectoryMetaData> GetAll()
        {
            return context.DirectoryMetaData.ToList();
        }

        /// <summary>
        /// Finds the Metadata by name
        /// </summary>
        /// <param name="name">Name of the metadata.</param>
        public CyleVelDirectoryMetaData FindByName(string name)
        {
            // Every matching row is loaded, and then only the first one is returned, or null when
            // none match.
            var result = new List<CyleVelDirectoryMetaData>(context.DirectoryMetaData.Where(md => md.DirectoryName == name));

            if (result.Count > 0)
            {
                return result[0];
            }

            return null;
        }

        public IList<CyleVelDirectoryMetaData> FindForDirectory(string path)
        {
            // Trailing separators are stripped so that, for example, "C:\a\" becomes "C:\a", with
            // prefixes "C:\a\" and "C:\a/".
            var trimmed = path.TrimEnd('\\', '/');
            var prefix = trimmed + "\\";
            var altPrefix = trimmed + "/";
            // This matches the exact path, its trimmed form, and any entry below it under either
            // separator, while a sibling such as "C:\ab" is not matched.
            return context.DirectoryMetaData.Where(x => x.DirectoryName == path || x.DirectoryName == trimmed || x.DirectoryName.StartsWith(prefix) || x.DirectoryName.StartsWith(altPrefix)).ToList();
        }

        public IEnumerable<CyleVelDirectoryMetaData> FindDefault()
        {
            return context.DirectoryMetaData.Where(md => md.DefaultFolder).ToList();
        }

        /// <summary>
        /// Creates a new Metadata.
        /// </summary>
        /// <param name="metaData">The metadata to create.</param>
        public void Create(CyleVelDirectoryMetaData metaData)
        {
            if (metaData == null)
            {
                throw new ArgumentNullException("metaData");
            }

            context.DirectoryMetaData.Add(metaData);
        }

        /// <summary>
        /// Updates the specified metadata.
        /// </summary>
        /// <param name="metaData">The metadata.</param>
        public void Update(CyleVelDirectoryMetaData metaData)
        {
            if (metaData == null)
            {
                throw new ArgumentNullException("metaData");
            }

            context.DirectoryMetaData.Attach(metaData);
            // Marking the entity Modified makes the save write all of its properties, not only the
            // ones changed since it was attached.
            context.Entry(metaData).State = EntityState.Modified;
        }

        /// <summary>
        /// Deletes the specified metadata entries.
        /// </summary>
        /// <param name="metaData">The metadata entries.</param>
        public void Delete(params CyleVelDirectoryMetaData[] metaData)
        {
            if (metaData == null)
            {
                throw new ArgumentNullException("metaData");
            }

            foreach (var data in metaData)
            {
                // Attaching first lets Remove accept entities that the context does not yet track,
                // and Remove then marks them Deleted for the next save.
                context.DirectoryMetaData.Attach(data);
                context.DirectoryMetaData.Remove(data);
            }
        }

        public void DeleteAll()
        {
            foreach (var data in context.DirectoryMetaData)
            {
                context.DirectoryMetaData.Attach(data);
                context.DirectoryMetaData.Remove(data);
            }
        }

        public void DeleteForDirectory(CyleVelDirectory directory)
        {
            // Entries are removed for the directory itself and for all paths beneath it, as
            // matched by FindForDirectory.
            var metaDataEntries = FindForDirectory(directory.DirectoryName);

            foreach (var metaData in metaDataEntries)
            {
                context.DirectoryMetaData.Attach(metaData);
                context.DirectoryMetaData.Remove(metaData);
            }
        }
        #endregion
    }
}
