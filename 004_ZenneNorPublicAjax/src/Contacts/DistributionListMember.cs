/*
 * One member of a distribution list as listed in the contact's "distribution_list" array. The
 * library reads the list only as a whole; no member of an entry is used.
 */
namespace ZenneNor.Public.Ajax.Contacts
{
    /// <summary>
    /// A member of a distribution list.
    /// </summary>
    public class DistributionListMember
    {
    }
}
