/*
 * Declares an empty class that implements IInviteListEntry and adds no members.
 */
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View.Helper
{
    public class InviteListAutocomplete : IInviteListEntry
    {
    }
}
