/*
 * Exposes a settable array of ErrorHandlingRule objects as one contract.
 */
namespace ZenneNor.CyleVel.Core.Error.ErrorHandling
{
    public interface IErrorHandlingRuleDefinitionSet
    {
        ErrorHandlingRule[] ErrorHandlingRules { get; set; }
    }
}
