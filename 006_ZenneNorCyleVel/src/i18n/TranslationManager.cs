/*
 * Holds the current UI language, raises CurrentLanguageChanged when it changes, and looks up keys
 * in that language through the translation provider. Failed lookups return a marked key instead of
 * throwing.
 */
using System;
using System.Globalization;
using System.Threading;

namespace ZenneNor.CyleVel.i18n
{
    public class TranslationManager : ITranslationManager
    {
        private CultureInfo currentCultureInfo;

        public TranslationManager(ITranslationProvider translationProvider)
        {
            TranslationProvider = translationProvider;
            // the offered languages are neutral cultures (de), Windows starts with a specific one (de-DE)
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            currentCultureInfo = uiCulture.IsNeutralCulture ? uiCulture : uiCulture.Parent;
        }

        protected virtual void OnCurrentLanguageChanged()
        {
            var handler = CurrentLanguageChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }



        #region ITranslationManager Members

        public ITranslationProvider TranslationProvider { get; set; }

        public CultureInfo CurrentLanguage
        {
            get { return currentCultureInfo; }
            set
            {
                // CultureInfo has no equality operator, so this compares references, and a
                // separate instance of the same culture still raises the event. The UI culture is
                // changed only on the calling thread.
                if (currentCultureInfo != value)
                {
                    currentCultureInfo = value;
                    Thread.CurrentThread.CurrentUICulture = value;
                    OnCurrentLanguageChanged();
                }
            }
        }

        public event TranslationManagerEventHandler CurrentLanguageChanged;

        public object Translate(string key, params object[] arg)
        {
            bool success;
            return Translate(key, out success, arg);
        }

        public object Translate(string key, out bool sucess, params object[] arg)
        {
            if (TranslationProvider == null)
            {
                // This is thrown before the try block, so it reaches the caller instead of taking
                // the logged failure path.
                throw new NullReferenceException("TranslationProvider not set for translation");
            }


            try
            {
                var result = TranslationProvider.Translate(key, CurrentLanguage);

                if (result != null)
                {
                    sucess = true;

                    if (arg != null && arg.Length > 0)
                    {
                        // Arguments are applied with string.Format, and only then are literal
                        // backslash-r-backslash-n sequences turned into line breaks. A result
                        // without arguments is returned exactly as stored.
                        return string.Format(result.ToString(), arg).Replace("\\r\\n", Environment.NewLine);
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Verbose(ex.StackTrace);
            }

            sucess = false;
            // Missing keys and provider errors both yield a marker string with success false; for
            // example, key Foo gives !i81n!:Foo.
            return string.Format("!i81n!:{0}", key);
        }

        #endregion
    }
}
