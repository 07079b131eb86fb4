/*
 * Activity kinds the cache reports: synchronizing, downloading or uploading.
 */
namespace ZenneNor.CyleVel.Core.Cache
{
	#region cache state

	public enum CacheState
	{
		Synchronizing,
		Downloading,
		Uploading
	}

	#endregion
}
