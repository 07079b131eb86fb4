/*
 * Runs an autocomplete search for users and groups behind an Intellibox, sending at most one
 * server request per typing run and filtering the cached results locally after that. The first
 * call with a term of two or more characters sends a DriveAutocompleteRequest through Executor and
 * turns each result into a Recipient in the recipients cache. Later calls, while the cache is
 * non-empty, filter it by display name or email without contacting the server. A term of one
 * character or fewer, or a provider built without invite rights, empties both lists. So the next
 * longer term fetches again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax;
using FeserWard.Controls;

namespace ZenneNor.CyleVel.Resources.Intellibox
{

    /// <summary>
    /// Search provider that performs an autocomplete search given a search query containing the autocompleted term.
    /// </summary>
    public class SearchProvider : IIntelliboxResultsProvider
    {
        /// <summary>
        /// When false, DoSearch returns an empty list on every call and keeps nothing cached.
        /// </summary>
        private readonly bool _canInviteUsersAndGroups;
        /// <summary>
        /// Passed to GetResponse for the server request, so it has to be assigned before the first
        /// search with two or more characters.
        /// </summary>
        public Executor Executor;
        /// <summary>
        /// Translated group label that is stored in Email for group recipients; the local filter
        /// uses it to skip matching on that placeholder email.
        /// </summary>
        private readonly string groupString;
        private bool _canInviteGuests;
        /// <summary>
        /// Cache of server results for the term that triggered the request; while it holds entries,
        /// later searches never go back to the server.
        /// </summary>
        private readonly List<Recipient> recipients;
        /// <summary>
        /// The list handed back to the caller, either a copy of the cache or a filtered subset of
        /// it.
        /// </summary>
        private List<Recipient> recipientsLocal;

        private readonly ITranslationManager translationManager;

        /// <summary>
        /// Creates a new instance of the search provider.
        /// </summary>
        /// <param name="canInviteUsersAndGroups"></param>
        /// <param name="canInviteGuests"></param>
        public SearchProvider(bool canInviteUsersAndGroups,bool canInviteGuests)
        {
            recipients =  new List<Recipient>();
            recipientsLocal = new List<Recipient>();
            translationManager = IocContainer.Get<ITranslationManager>();
            groupString = translationManager.Translate("Permission_Group").ToString();
            _canInviteUsersAndGroups = canInviteUsersAndGroups;
            _canInviteGuests = canInviteGuests;
        }

        /// <summary>
        /// Does the search and returns the results.
        /// </summary>
        /// <param name="searchTerm">The term used for searching.</param>
        /// <param name="maxResults">The maximum number of results.</param>
        /// <param name="extraInfo">Some extra info if needed.</param>
        /// <returns>All the found results.</returns>
        public System.Collections.IEnumerable DoSearch(string searchTerm, int maxResults, object extraInfo)
        {
            try
            {
                if (_canInviteUsersAndGroups)
                {
                    Logger.Verbose("Doing search Searchprovider...");

                    // Terms of one character or fewer are not searched; the lists are cleared
                    // below so the next longer term starts a fresh server request.
                    if (searchTerm.Length > 1)
                    {
                        // An empty cache also occurs when the server returned no results, so each
                        // keystroke then repeats the request until something comes back.
                        if(recipients.Count == 0)
                        {
                            try
                            {
                                Logger.Verbose("Performing search...");
                                var request = new DriveAutocompleteRequest(searchTerm);
                                var response = request.GetResponse(Executor);
                                Logger.Verbose("Response of request: {0}", response.ResponseString);

                                if(!response.HasErrors)
                                {
                                    if (response.Results != null && response.Results.Length > 0)
                                    {
                                        var globalResults = response.Results.ToList();
                                        foreach (AutocompleteResult globalResult in globalResults)
                                        {
                                            var recipient = new Recipient();

                                            // A result without a type is treated as a user.
                                            if (globalResult.Type == RecipientType.User || globalResult.Type == null)
                                            {
                                                recipient.ID = globalResult.Contact.Id;
                                                recipient.DisplayName = globalResult.DisplayName;
                                                recipient.FirstName = globalResult.Contact.FirstName;
                                                recipient.LastName = globalResult.Contact.LastName;
                                                recipient.Email = globalResult.Contact.Email1;
                                                recipient.ImageURL = globalResult.Contact.Image1URL;

                                                recipient.User = true;

                                                recipient.UserID = globalResult.Entity;
                                            }
                                            else if (globalResult.Type == RecipientType.Group)
                                            {
                                                recipient.ID = globalResult.Entity.ToString();
                                                recipient.DisplayName = globalResult.DisplayName;
                                                recipient.Email = groupString;
                                                recipient.ImageURL = null;
                                                recipient.User = false;
                                                recipient.FirstName = null;
                                                recipient.LastName = null;
                                                // Int32.MinValue marks a group in UserID, because
                                                // groups have no user entity.
                                                recipient.UserID = Int32.MinValue; // dummy for group
                                            }

                                            recipients.Add(recipient);
                                        }
                                    }
                                }
                                // The copy lets later filtering replace recipientsLocal without
                                // touching the cache.
                                recipientsLocal = recipients.ToList();
                            }
                            catch (Exception ex)
                            {
                                // On a failed request both lists are emptied, so the caller gets
                                // an empty list and the next call retries the server.
                                Logger.Error("Error while requests: {0}", ex.Message);
                                Logger.Verbose(ex.StackTrace);
                                recipients.Clear();
                                recipientsLocal.Clear();
                            }
                        }
                        else
                        {
                            recipientsLocal.Clear();
                            // Case-insensitive substring match: with a cache fetched for "an",
                            // typing "ann" keeps "Anna" by display name or "ann@…" by email.
                            // Groups match only by display name because their Email is the group
                            // label.
                            recipientsLocal = recipients.Where(x =>
                            (x.DisplayName != null && x.DisplayName.ToLower().Contains(searchTerm.ToLower()))
                            || (x.Email != null &&  x.Email != groupString &&  x.Email.ToLower().Contains(searchTerm.ToLower()))).ToList();
                        }
                    }
                    else
                    {
                        recipients.Clear();
                        recipientsLocal.Clear();
                    }
                    return recipientsLocal;
                }
                else
                {
                    recipients.Clear();
                    recipientsLocal.Clear();
                    return recipientsLocal;
                }

            }
            catch(Exception ee)
            {
                Logger.Error("Error DoSearch: {0}", ee.Message);
                Logger.Verbose(ee.StackTrace);
                // Any failure outside the inner request handling, such as a null searchTerm at the
                // length check, yields null instead of a list.
                return null;
            }
        }
    }

    public class Recipient
    {
        public string ID { get; set; }
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; } 
        public string ImageURL { get; set; }
        public bool User { get; set; }
        public int? UserID { get; set; }
    }
}
