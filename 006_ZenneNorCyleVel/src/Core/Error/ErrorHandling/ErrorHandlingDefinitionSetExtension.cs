/*
 * Sorts the set's rule array in place by ascending Priority and returns the first rule matching
 * the error, or null if none does, so the lowest Priority wins. Array.Sort is not stable, so rules
 * with equal priorities have no fixed order.
 */
using System.Linq;

namespace ZenneNor.CyleVel.Core.Error.ErrorHandling
{
    public static class ErrorHandlingDefinitionSetExtension
    {
        public static ErrorHandlingRule FindMatchingRule(this IErrorHandlingRuleDefinitionSet errorRuleSet,
            AbstractSynchronizationError error)
        {
            // Sorting before querying ensures that the priority system works correct.
            System.Array.Sort(errorRuleSet.ErrorHandlingRules);
            var matchingRule = errorRuleSet.ErrorHandlingRules.FirstOrDefault(rule => rule.MatchForError(error));
            return matchingRule;
        }
    }
}
