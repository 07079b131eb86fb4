/*
 * Exposes a settable array of ISimulateDefinition instances.
 */
namespace ZenneNor.CyleVel.Core.SimulateDefinitions
{
    public interface ISimulateDefinitionSet
    {
        ISimulateDefinition[] SimulateDefinitions { get; set; }
    }
}
