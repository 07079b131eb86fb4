/*
 * Supplies the folder mapping validation set, which holds exactly one rule,
 * NoNestedFolderMappingValidation, checked against each mapping.
 */
namespace ZenneNor.CyleVel.Configuration.FolderMappingValidation
{
    internal class DefaultFolderMappingValidationSet : IFolderMappingValidationSet
    {
        private readonly IFolderMappingValidation[] validations;

        public DefaultFolderMappingValidationSet()
        {
            validations = new IFolderMappingValidation[]
            {
                new NoNestedFolderMappingValidation()
            };
        }

        public IFolderMappingValidation[] Validations => validations;
    }
}
