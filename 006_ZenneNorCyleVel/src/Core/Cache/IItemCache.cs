/*
 * Read-only view of the sync cache. It exposes item, folder and file lists as ReadOnlyCollection,
 * the current folder and item, progress counters for the current folder, and a CacheChanged event
 * whose handlers receive ItemCacheEventArgs.
 */
namespace ZenneNor.CyleVel.Core.Cache
{
	#region using

	using System.Collections.ObjectModel;

	#endregion

	#region delegates
	public delegate void StateCacheEventHandler(object sender, ItemCacheEventArgs e);
	#endregion

	public interface IItemCache
	{
		ReadOnlyCollection<CacheItem> Items { get; }

		ReadOnlyCollection<CacheItem> SynchronizingFolders { get; }

		ReadOnlyCollection<CacheItem> SynchronizingFiles { get; }

		CacheItem CurrenFolder { get; }

		CacheItem CurrentItem { get; }

		bool IsSynchronizing { get; }

		int InitialCycleFolderCount { get; }

		int InitialFolderFileCount { get; }

		long InitialFolderLength { get; }

		double BytesTransferedForFolder { get; }

		event StateCacheEventHandler CacheChanged;

		bool IsItemSynchronizing(string itemName);

		#region SyncTask

		/// <summary>
		/// Returns the number of downloaded files (all files in the table <b>NOT</b> marked as dirty)
		/// </summary>
		int SyncedFilesCount { get; }
		#endregion
	}
}
