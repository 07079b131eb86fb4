/*
 * Runs every validation in the set against one folder mapping, in array order, and stops at the
 * first failure, returning false with that validation's message. The message stays null when all
 * pass or the set is empty.
 */
namespace ZenneNor.CyleVel.Configuration.FolderMappingValidation
{
    using Core.FileSystem;

    public static class FolderMappingValidationSetExtension
    {
        public static bool ValidateFolderMappings(this IFolderMappingValidationSet folderMappingValidationSet, 
            FolderMapping folderMapping, out string message)
        {
            message = null;
            foreach (IFolderMappingValidation validation in folderMappingValidationSet.Validations)
            {
                if (!validation.ValidateFolderMapping(folderMapping, out message))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
