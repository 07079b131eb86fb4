/*
 * Version actions, each mapped by JsonName to a lowercase JSON string. No values are given, so
 * Download is 0 and Error is 6.
 */
using System;

namespace ZenneNor.Public.Ajax.Drive
{
	public enum Action
	{
		[JsonFx.Json.JsonName("download")]		Download,
		[JsonFx.Json.JsonName("edit")]		    Edit,
		[JsonFx.Json.JsonName("upload")]		Upload,
		[JsonFx.Json.JsonName("remove")]		Remove,
		[JsonFx.Json.JsonName("acknowledge")]	Acknowledge,
		[JsonFx.Json.JsonName("sync")]		    Sync,
		[JsonFx.Json.JsonName("error")]		    Error
	}
}
