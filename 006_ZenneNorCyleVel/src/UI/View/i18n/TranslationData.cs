/*
 * The translated text of one key (with its arguments) as a bindable Value, which is announced
 * again whenever the translation manager's language changes; TranslateExtension binds to it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.UI.View.i18n
{
    public class TranslationData : IWeakEventListener, INotifyPropertyChanged
    {
        private readonly string key;
        private readonly object[] args;

        public TranslationData(string key, object[] args)
        {
            this.key = key;
            this.args = args;
            LanguageChangedEventManager.AddListener(IocContainer.Get<ITranslationManager>(), this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The key's translation in the current language.
        /// </summary>
        public object Value
        {
            get
            {
                return args == null
                    ? IocContainer.Get<ITranslationManager>().Translate(key)
                    : IocContainer.Get<ITranslationManager>().Translate(key, args);
            }
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(LanguageChangedEventManager))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                return true;
            }
            return false;
        }
    }
}
