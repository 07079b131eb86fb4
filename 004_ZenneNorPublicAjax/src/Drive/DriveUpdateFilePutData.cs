/*
 * Body shape for file updates: permission arrays under file, plus an optional notification map.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.Public.Ajax.Drive
{
	public class DriveUpdateFilePutData
	{
		public Dictionary<String, UpdatePermission[]> file;
        public Dictionary<string, object> notification;
	}
}
