/*
 * Extension helpers that answer questions about a whole set of directory localizing definitions by
 * asking each definition in the set in turn. One reports whether any definition treats a path as
 * localized, and the other gathers every definition's localized directories into one list.
 */
using ZenneNor.CyleVel.i18n;

/// <summary>
/// Extension methods for a <see cref="IDirectoryLocalizingDefinitionSet"/>.
/// </summary>
public static class DirectoryLocalizingDefinitionSetExtension
{
    public static bool IsDirectoryLocalized(this IDirectoryLocalizingDefinitionSet localizingDefinitionSet, string path)
    {
        // Stops at the first definition that matches, so later ones are not asked, and an empty
        // set gives false.
        foreach (IDirectoryLocalizingDefinition localizingDefinition in localizingDefinitionSet.LocalizingDefinitions)
        {
            if (localizingDefinition.IsDirectoryLocalized(path))
            {
                return true; // found a matching localized directory
            }
        }

        return false;
    }

    public static System.Collections.Generic.IEnumerable<string> GetAllLocalizedDirectories(this IDirectoryLocalizingDefinitionSet localizingDefinitionSet)
    {
        // The list is filled eagerly in definition order, and nothing removes duplicates, so a
        // directory named by two definitions appears twice.
        System.Collections.Generic.List<string> localizedDirectories = new System.Collections.Generic.List<string>();
        foreach (IDirectoryLocalizingDefinition localizingDefinition in localizingDefinitionSet.LocalizingDefinitions)
        {
            localizedDirectories.AddRange(localizingDefinition.GetAllLocalizedDirectories());
        }

        return localizedDirectories;
    }
}
