/*
 * Translates keys into CurrentLanguage through the assigned TranslationProvider, with arguments
 * for placeholders. CurrentLanguageChanged is raised when the language changes.
 */
using System;
using System.Globalization;

namespace ZenneNor.CyleVel.i18n
{
    public interface ITranslationManager
    {
        object Translate(String key, params object[] arg);
        /// <summary>
        /// The out overload also reports, through success, whether the translation worked.
        /// </summary>
        object Translate(String key, out bool success, params object[] arg);
        ITranslationProvider TranslationProvider { get; set; }
        CultureInfo CurrentLanguage { get; set; }
        event TranslationManagerEventHandler CurrentLanguageChanged;
    }
}
