/*
 * Handler signature for translation manager events, used by CurrentLanguageChanged with plain
 * EventArgs.
 */
using System;

namespace ZenneNor.CyleVel.i18n
{
    public delegate void TranslationManagerEventHandler(object sender, EventArgs e);
}
