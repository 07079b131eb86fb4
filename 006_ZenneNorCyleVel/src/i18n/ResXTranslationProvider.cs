/*
 * Serves translated strings from .resx resources in this assembly and lists the languages offered
 * to the user. Lookups go through ResourceManager, which falls back to the neutral resources when
 * a culture has no entry and returns null for an unknown key. TranslationManager treats that null
 * as a failed translation.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace ZenneNor.CyleVel.i18n
{
    internal class ResXTranslationProvider : ITranslationProvider
    {
        private readonly ResourceManager resourceManager;

        public ResXTranslationProvider(string baseResourceName)
        {
            resourceManager = new ResourceManager(baseResourceName, Assembly.GetExecutingAssembly());
        }

        #region ITranslationProvider Members

        public IEnumerable<CultureInfo> Languages
        {
            get
            {
                // A new list is built on each access. All twelve entries are neutral cultures,
                // which matches the neutral culture that TranslationManager starts with.
                return new List<CultureInfo>
                {
                    new CultureInfo("de"),
                    new CultureInfo("fr"),
                    new CultureInfo("en"),
                    new CultureInfo("it"),
                    new CultureInfo("es"),
                    new CultureInfo("nl"),
                    new CultureInfo("cs"),
                    new CultureInfo("hu"),
                    new CultureInfo("ja"),
                    new CultureInfo("pl"),
                    new CultureInfo("sk"),
                    new CultureInfo("ru"),
                };
            }
        }

        public object Translate(string key, CultureInfo cultureInfo)
        {
            return resourceManager.GetString(key, cultureInfo);
        }

        #endregion
    }
}
