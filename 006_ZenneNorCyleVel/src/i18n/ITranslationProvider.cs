/*
 * Returns a key's translation for a given culture and lists the supported cultures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZenneNor.CyleVel.i18n
{
    public interface ITranslationProvider
    {
        object Translate(String key, CultureInfo cultureInfo);

        IEnumerable<CultureInfo> Languages { get; }
    }
}
