/*
 * Event data for changes to the item cache, holding the lists of CacheItems added and removed.
 * StateMonitor's CacheStateChanged receives it, but it recomputes the whole state without reading
 * either list.
 */
#region Using directives

using System;
using System.Collections.Generic;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.Remote;
using ZenneNor.CyleVel.Core.Error.ErrorHandling;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileTransfer;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Update;

#endregion

namespace ZenneNor.CyleVel.Core.Cache
{
	public class ItemCacheEventArgs : EventArgs
	{
		#region Public Properties

		public List<CacheItem> AddedItems { get; set; }

		public List<CacheItem> RemovedItems { get; set; }

		#endregion
	}
}
