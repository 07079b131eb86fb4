/*
 * Kinds of file activity, with fixed numeric values from 0 to 7.
 */
namespace ZenneNor.CyleVel.Core.ActivityLog
{
    #region ActivityType

    public enum ActivityType
	{
		Added = 0,
		Deleted = 1,
		Renamed = 2,
		Moved = 3,
		Shared = 4,
		ShareRevoked = 5,
		ShareLink = 6,
		Edited = 7,
	}

	#endregion
}
