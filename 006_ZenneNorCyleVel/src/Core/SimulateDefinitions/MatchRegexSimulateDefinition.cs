/*
 * Simulates any file or directory whose path matches a regular expression given at construction,
 * and sets RaiseError on every result it returns.
 */
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;
using System.Text.RegularExpressions;

namespace ZenneNor.CyleVel.Core.SimulateDefinitions
{
    public class MatchRegexSimulateDefinition : ISimulateDefinition
    {
        private readonly string _pattern;

        public MatchRegexSimulateDefinition(string pattern)
        {
            _pattern = pattern;
        }

        private string GetMessage(string item)
        {
            var translationManager = IocContainer.Get<ITranslationManager>();
            var key = "Virtual_Regex";
            // The translated text receives the item and the pattern as arguments, and it is built
            // on every call whether or not the path matched.
            return (string) translationManager.Translate(key, item, _pattern);
        }

        public SimulateDefinitionResult IsFileSimulated(string file)
        {
            return new SimulateDefinitionResult
            {
                IsSimulated = Regex.IsMatch(file, _pattern),
                Message = GetMessage(file),
                RaiseError = true
            };
        }

        public SimulateDefinitionResult IsDirectorySimulated(string directory)
        {
            // Directories use exactly the same regex test as files.
            return IsFileSimulated(directory);
        }
    }
}
