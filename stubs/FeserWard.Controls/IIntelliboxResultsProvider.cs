/*
 * Stand-in for FeserWard Intellibox's results provider interface (not served by NuGet): the
 * autocomplete box asks it for the entries matching what the user typed.
 */
using System.Collections;

namespace FeserWard.Controls
{
    /// <summary>
    /// Supplies the results of an autocomplete search.
    /// </summary>
    public interface IIntelliboxResultsProvider
    {
        /// <summary>
        /// Returns at most maxResults entries that match searchTerm.
        /// </summary>
        /// <param name="searchTerm">The text typed by the user.</param>
        /// <param name="maxResults">The most entries wanted.</param>
        /// <param name="extraInfo">Any extra data the box was given for the search.</param>
        IEnumerable DoSearch(string searchTerm, int maxResults, object extraInfo);
    }
}
