/*
 * Holds the array of localizing definitions that paths are checked against.
 */
namespace ZenneNor.CyleVel.i18n
{
    public interface IDirectoryLocalizingDefinitionSet
    {
        IDirectoryLocalizingDefinition[] LocalizingDefinitions { get; }
    }
}
