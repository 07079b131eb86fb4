/*
 * Tells whether a path is localized and lists every localized directory it knows.
 */
using System.Collections.Generic;

namespace ZenneNor.CyleVel.i18n
{
    public interface IDirectoryLocalizingDefinition
    {
        bool IsDirectoryLocalized(string path);

        IEnumerable<string> GetAllLocalizedDirectories();
    }
}
