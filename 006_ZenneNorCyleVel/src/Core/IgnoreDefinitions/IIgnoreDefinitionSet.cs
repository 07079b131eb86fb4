/*
 * Exposes a read-only array of IIgnoreDefinition instances.
 */
namespace ZenneNor.CyleVel.Core.IgnoreDefinitions
{
    public interface IIgnoreDefinitionSet
    {
        IIgnoreDefinition[] IgnoreDefinitions { get; }
    }
}
