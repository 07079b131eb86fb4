/*
 * Supplies the directory localizing definitions as a fixed one-element array holding the account
 * directories definition; every call returns the same array instance.
 */
namespace ZenneNor.CyleVel.i18n
{
    public class DefaultDirectoryLocalizingDefinitionSet : IDirectoryLocalizingDefinitionSet
    {
        private readonly IDirectoryLocalizingDefinition[] localizingDefinitions = new IDirectoryLocalizingDefinition[]
        {
            new AccountsDirectoriesLocalizingDefinition()
        };

        public IDirectoryLocalizingDefinition[] LocalizingDefinitions
        {
            get { return localizingDefinitions; }
        }
    }
}
