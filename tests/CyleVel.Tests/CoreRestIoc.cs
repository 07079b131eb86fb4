using System.Collections.Generic;
using System.Globalization;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Tests
{
    /// <summary>
    /// Tests that use the process-wide IoC container share the collection of the configuration tests, so
    /// they run one after another (each sets the container up for itself).
    /// </summary>
    public static class CoreRestIocCollection
    {
        public const string Name = ConfigurationCollection.Name;

        /// <summary>
        /// Fills the container with the translation manager over a <see cref="KeyTranslationProvider"/>.
        /// </summary>
        public static void RegisterTranslation()
        {
            IocContainer.Clear();
            IocContainer.Register(new List<IoCContract>
            {
                IoCContract.Create<ITranslationProvider, KeyTranslationProvider>(),
                IoCContract.Create<ITranslationManager, TranslationManager>(true)
            });
        }
    }

    /// <summary>
    /// Gives every key a text that shows the key and its first two arguments.
    /// </summary>
    public class KeyTranslationProvider : ITranslationProvider
    {
        public IEnumerable<CultureInfo> Languages
        {
            get { return new[] { CultureInfo.InvariantCulture }; }
        }

        public object Translate(string key, CultureInfo cultureInfo)
        {
            return key + ": {0} {1}";
        }
    }
}
