/*
 * An entry of the sharing dialog's invitee list: an invited user, group or link
 * (InviteListEntry) or a row of the address autocomplete (InviteListAutocomplete).
 */
namespace ZenneNor.CyleVel.UI.ViewModel
{
    public interface IInviteListEntry
    {
    }
}
