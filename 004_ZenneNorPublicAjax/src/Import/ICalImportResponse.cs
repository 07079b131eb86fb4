using System.Collections.Generic;
using System.ComponentModel;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Import
{
    public class ICalImportResponse : BaseResponse
    {
        [JsonName("data")]
        public object Data { get; set; }

        /// <summary>
        /// One entry per imported object; a single object in the answer gives one entry, no data
        /// gives null.
        /// </summary>
        [JsonIgnore]
        public Item[] ImportedItems
        {
            get
            {
                if (Data is Dictionary<string, object>)
                {
                    return new Item[] { GetItem((Dictionary<string, object>)Data) };
                }

                if (Data is object[])
                {
                    List<Item> items = new List<Item>();
                    foreach (object entry in (object[])Data)
                    {
                        if (entry is Dictionary<string, object>)
                            items.Add(GetItem((Dictionary<string, object>)entry));
                    }
                    return items.ToArray();
                }

                return null;
            }
        }

        private Item GetItem(Dictionary<string, object> itemData)
        {
            Item importedItem = new Item();
            if (itemData.ContainsKey("folder_id") && itemData["folder_id"] != null)
            {
                importedItem.FolderId = itemData["folder_id"].ToString();
            }
            if (itemData.ContainsKey("id") && itemData["id"] != null)
            {
                importedItem.Id = itemData["id"].ToString();
            }
            if (itemData.ContainsKey("error") && itemData["error"] != null)
            {
                importedItem.Error = itemData["error"].ToString();
            }

            return importedItem;
        }

        public class Item
        {
            /// <summary>
            /// The folder the object was imported into.
            /// </summary>
            [JsonName("folder_id"), DefaultValue(null)]
            public string FolderId { get; set; }

            /// <summary>
            /// The id of the imported object.
            /// </summary>
            [JsonName("id"), DefaultValue(null)]
            public string Id { get; set; }

            /// <summary>
            /// The error, when the object could not be imported.
            /// </summary>
            [JsonName("error"), DefaultValue(null)]
            public string Error { get; set; }
        }
    }
}
