/*
 * Body shape for folder updates: permission arrays under folder, plus an optional notification
 * map.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Drive
{
	public class DriveUpdateDirectoryPutData
	{
		public Dictionary<String, UpdatePermission[]>  folder;
        public Dictionary<string, object> notification;
	}
}
