using System;
using System.Windows;

namespace ZenneNor.CyleVel.i18n
{
    public class LanguageChangedEventManager : WeakEventManager
    {
        private void CurrentLanguageChanged(object sender, EventArgs e)
        {
            DeliverEvent(sender, e);
        }

        /// <summary>
        /// Return the LanguageChangedEventManager to use for the current thread.
        /// </summary>
        private static LanguageChangedEventManager CurrentManager
        {
            get
            {
                var managerType = typeof(LanguageChangedEventManager);
                var manager = GetCurrentManager(managerType) as LanguageChangedEventManager;

                // at first use, create and register a new manager
                if (manager == null)
                {
                    manager = new LanguageChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }

        /// <summary>
        /// Add a handler for the given source's event.
        /// </summary>
        public static void AddListener(ITranslationManager source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        /// <summary>
        /// Remove a handler for the given source's event.
        /// </summary>
        public static void RemoveListener(ITranslationManager source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        #region Base Class Overrides

        protected override void StartListening(object source)
        {
            var typedSource = (ITranslationManager)source;
            typedSource.CurrentLanguageChanged += new TranslationManagerEventHandler(CurrentLanguageChanged);
        }

        protected override void StopListening(object source)
        {
            var sourceTranslationManager = (ITranslationManager)source;
            sourceTranslationManager.CurrentLanguageChanged -= new TranslationManagerEventHandler(CurrentLanguageChanged);
        }

        #endregion
    }
}
