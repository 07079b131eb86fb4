/*
 * Contract that returns a SimulateDefinitionResult for a file string or a directory string.
 */
namespace ZenneNor.CyleVel.Core.SimulateDefinitions
{
    public interface ISimulateDefinition
    {
        SimulateDefinitionResult IsFileSimulated(string file);

        SimulateDefinitionResult IsDirectorySimulated(string directory);
    }
}
