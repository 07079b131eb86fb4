/*
 * Parses the import reply, whose data member is kept untyped because it may hold a single object
 * or an array of objects. ImportedItem handles the single-dictionary shape and ImportedItems
 * handles the array shape. Each returns null when Data has the other shape or is null. Both build
 * Item objects through GetItem, which copies the known keys from a dictionary.
 */
using System.Collections.Generic;
using System.ComponentModel;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Mail
{
    public class MailImportResponse : BaseResponse
    {
        [JsonName("data")]
        public object Data { get; set; }

        [JsonIgnore]
        public Item ImportedItem
        {
            get
            {
                // Only a Dictionary<string, object> is converted; an array or any other type gives
                // null here.
                if (Data != null && Data is Dictionary<string, object>)
                {
                    return GetItem((Dictionary<string, object>)Data);
                }
                else
                {
                    return null;
                }
            }
        }

        public Item[] ImportedItems
        {
            get
            {
                // Only an actual Dictionary<string, object>[] matches this check. The result array
                // keeps the same order and length, so an empty input array gives an empty Item
                // array.
                if (Data != null && Data is Dictionary<string, object>[])
                {
                    Dictionary<string, object>[] originalArray = (Dictionary<string, object>[])Data;
                    Item[] importedItemsArray = new Item[originalArray.Length];
                    for (int i = 0; i < importedItemsArray.Length; i++)
                    {
                        importedItemsArray[i] = GetItem(originalArray[i]);
                    }

                    return importedItemsArray;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Copies each of the four keys only when it is present and non-null, turning the value
        /// into text with ToString. A numeric id of 42 becomes "42", and a missing key leaves that
        /// Item property null.
        /// </summary>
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
            // Lookups use the dictionary's own comparer, so the capitalised keys "Error" and
            // "Filename" must match exactly.
            if (itemData.ContainsKey("Error") && itemData["Error"] != null)
            {
                importedItem.Error = itemData["Error"].ToString();
            }
            if (itemData.ContainsKey("Filename") && itemData["Filename"] != null)
            {
                importedItem.FileName = itemData["Filename"].ToString();
            }

            return importedItem;
        }

        /// <summary>
        /// Item's JSON names match the keys that GetItem reads, so the same shape can be produced
        /// either by this manual copy or by a JSON reader.
        /// </summary>
        public class Item
        {
            /// <summary>
            /// The folder in which the mail was imported.
            /// </summary>
            [JsonName("folder_id"), DefaultValue(null)]
            public string FolderId { get; set; }

            /// <summary>
            /// The Id of the mail within the folder.
            /// </summary>
            [JsonName("id"), DefaultValue(null)]
            public string Id { get; set; }

            /// <summary>
            /// The error, in case of something went wrong.
            /// </summary>
            [JsonName("Error"), DefaultValue(null)]
            public string Error { get; set; }

            /// <summary>
            /// The fileName corresponding to the id.
            /// </summary>
            [JsonName("Filename"), DefaultValue(null)]
            public string FileName { get; set; }
        }
    }
}
