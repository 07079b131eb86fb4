/*
 * Holds a folder, an id and a recurrence position as strings, under public lower-case property
 * names.
 */
namespace ZenneNor.Public.Ajax
{
    public class OXPair
    {
        /// <summary>
        /// Defaults the recurrence position to "0".
        /// </summary>
        public OXPair(string Folder, string ID) : this(Folder, ID, "0")
        {
        }

        public OXPair(string Folder, string ID, string Recurrence_Position)
        {
            folder = Folder;
            id = ID;
            recurrence_position = Recurrence_Position;
        }

        #region OXPair Members
        public string folder { get; set; }
        public string id { get; set; }
        public string recurrence_position { get; set; }
        #endregion
    }
}
