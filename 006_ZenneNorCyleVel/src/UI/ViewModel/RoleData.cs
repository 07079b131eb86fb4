/*
 * One sharing role offered in the invitee's role list: its permission bits and its texts.
 */
namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class RoleData
    {
        /// <summary>
        /// The permission bits the server gets for this role.
        /// </summary>
        public long Bits { get; set; }

        /// <summary>
        /// The role's name in the list.
        /// </summary>
        public string ShortDescription { get; set; }

        /// <summary>
        /// The heading of the role's explanation.
        /// </summary>
        public string LongDescriptionTitle { get; set; }

        /// <summary>
        /// The role's explanation.
        /// </summary>
        public string LongDescription { get; set; }

        public override string ToString()
        {
            return ShortDescription;
        }
    }
}
