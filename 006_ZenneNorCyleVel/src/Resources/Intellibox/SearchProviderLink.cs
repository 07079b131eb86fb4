/*
 * Supplies sharing suggestions as the user types a name or address. A one-character term, or any
 * term while nothing is cached, queries the server through Executor and caches the user entries it
 * returns. Longer terms are then filtered locally from that cache. When inviting users and groups
 * is not allowed, every call returns an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.ViewModel;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Drive;

namespace ZenneNor.CyleVel.Resources.Intellibox
{
    public class SearchProviderLink
    {
        private readonly string groupString;
        /// <summary>
        /// Holds all user recipients from the last server query; an empty cache is what triggers a
        /// new query.
        /// </summary>
        private readonly List<Recipient> recipients;
        private readonly ITranslationManager translationManager;
        private bool _canInviteGuests;
        private readonly bool _canInviteUsersAndGroups;
        public Executor Executor;
        /// <summary>
        /// The list handed back to the caller. It is replaced on each call, either by a copy of the
        /// cache or by a filtered subset of it.
        /// </summary>
        private List<Recipient> recipientsLocal;

        public SearchProviderLink(bool canInviteUsersAndGroups, bool canInviteGuests)
        {
            recipients = new List<Recipient>();
            recipientsLocal = new List<Recipient>();
            translationManager = IocContainer.Get<ITranslationManager>();
            groupString = translationManager.Translate("Permission_Group").ToString();
            _canInviteUsersAndGroups = canInviteUsersAndGroups;
            _canInviteGuests = canInviteGuests;
        }

        public IEnumerable DoSearch(string searchTerm, int maxResults, object extraInfo)
        {
            try
            {
                if (_canInviteUsersAndGroups)
                {
                    Logger.Verbose("Doing search Searchprovider Link...");

                    // A one-character term starts over: clearing the cache forces the server query
                    // below. For example, "m" asks the server, and "ma" then filters those
                    // results.
                    if (searchTerm.Length == 1)
                    {
                        recipients.Clear();
                        recipientsLocal.Clear();
                    }

                    if (recipients.Count == 0)
                    {
                        try
                        {
                            Logger.Verbose("Performing search...");

                            var request = new DriveAutocompleteRequest(searchTerm);

                            var response = request.GetResponse(Executor);

                            Logger.Verbose("Response of request: {0}", response.ResponseString);

                            // Only a successful, non-empty response is used. Otherwise the cache
                            // stays empty, and the next keystroke queries the server again with
                            // the longer term.
                            if (!response.HasErrors && response.Results != null && response.Results.Length > 0)
                            {
                                foreach (var result in response.Results.ToList())
                                {
                                    if (result.Type == RecipientType.User ||
                                        result.Type == null) // null bedeutet user, was auch sonst?
                                    {
                                        var recipient = new Recipient();
                                        recipient.ID = result.Contact.Id;
                                        recipient.DisplayName = result.DisplayName;
                                        recipient.FirstName = result.Contact.FirstName;
                                        recipient.LastName = result.Contact.LastName;
                                        recipient.Email = result.Contact.Email1;
                                        recipient.ImageURL = result.Contact.Image1URL;
                                        recipient.User = true;
                                        recipient.UserID = result.Entity;

                                        recipients.Add(recipient);
                                    }
                                }
                            }

                            // Skipped when the request throws; the catch then empties both lists so
                            // the next search queries the server again.
                            recipientsLocal = recipients.ToList();
                        }
                        catch (Exception e)
                        {
                            Logger.Error("Error while request: {0}", e.Message);
                            Logger.Verbose(e.StackTrace);
                            recipients.Clear();
                            recipientsLocal.Clear();
                        }
                    }
                    else
                    {
                        // Empties the list returned by the previous call before a new filtered
                        // list replaces it, so a caller still holding that earlier list sees it
                        // become empty.
                        recipientsLocal.Clear();

                        recipientsLocal = recipients
                            .Where(delegate(Recipient x)
                            {
                                // Because && binds tighter than ||, a recipient matches either by
                                // a case-insensitive substring of DisplayName, or by a substring
                                // of Email when Email is present and differs from the translated
                                // group label. For "ann", "Joanna Smith" matches by name.
                                return x.DisplayName != null && x.DisplayName.ToLower().Contains(searchTerm.ToLower())
                                       || (x.Email != null && x.Email != groupString &&
                                           x.Email.ToLower().Contains(searchTerm.ToLower()));
                            })
                            .ToList();
                    }

                    return recipientsLocal;
                }

                Logger.Verbose("Not allowed to invite users and groups, returning empty list");
                recipients.Clear();
                recipientsLocal.Clear();
                return recipientsLocal;
            }
            catch (Exception e)
            {
                // Any failure outside the request, such as a null search term reaching Length,
                // ends here, and the caller receives null instead of a list.
                Logger.Error("Error DoSearch: {0}", e.Message);
                Logger.Verbose(e.StackTrace);
                return null;
            }
        }
    }
}
