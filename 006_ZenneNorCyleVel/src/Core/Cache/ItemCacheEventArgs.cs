#region Using directives

using System;
using System.Collections.Generic;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.Configuration.Remote;
using ZenneNor.CyleVel.Core.Crypto;
using ZenneNor.CyleVel.Core.Database;
using ZenneNor.CyleVel.Core.Database.Model;
using ZenneNor.CyleVel.Core.Error.ErrorHandling;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.FileTransfer;
using ZenneNor.CyleVel.Core.Requests;
using ZenneNor.CyleVel.Core.Requests.RequestModel;
using ZenneNor.CyleVel.DataAccess;
using ZenneNor.CyleVel.DataAccess.Rest;
using ZenneNor.CyleVel.DataAccess.Rest.Data.Response;
using ZenneNor.CyleVel.DataAccess.Web;
using ZenneNor.CyleVel.DataAccess.Web.DataAccess;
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
