/*
 * Folder capability bits, one per shift, so several can be combined and tested with bitwise AND.
 */
using System;

namespace ZenneNor.Public.Ajax.Folders
{
	/// <summary>
	/// This enumeration defines special capability flags of a folder.
	/// </summary>
	[Flags()]
	public enum Capabilities : int
	{
		Permissions = 1 << 0,
        ThreadOrdering = 1 << 1,
		QuotaRestrictions = 1 << 2,
		Sorting = 1 << 3,
		Subscriptions = 1<<4
	}
}
