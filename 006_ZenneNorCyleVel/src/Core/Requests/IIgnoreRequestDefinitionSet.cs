/*
 * Exposes a settable array of IIgnoreRequestDefinition instances.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    public interface IIgnoreRequestDefinitionSet
    {
        IIgnoreRequestDefinition[] RequestDefinitions { get; set; }
    }
}
