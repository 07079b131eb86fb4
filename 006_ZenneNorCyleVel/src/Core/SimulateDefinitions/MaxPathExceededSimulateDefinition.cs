/*
 * Holds file and directory path length limits and can build a translated message for a path that
 * exceeds a limit. Both checks always report not simulated with an empty message.
 */
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.SimulateDefinitions
{
    public class MaxPathExceededSimulateDefinition : ISimulateDefinition
    {
        public MaxPathExceededSimulateDefinition()
        {
            // The default limits are 260 characters for files and 248 for directories, and both
            // can be changed through the properties.
            MaxPathFile = 260;
            MaxPathDir = 248;
        }

        public int MaxPathFile { get; set; }

        public int MaxPathDir { get; set; }

        private string GetMessage(string item, int maxLength)
        {
            int diff = item.Length - maxLength;
            // Only a positive excess is reported: a 270-character path against 260 gives 10 and a
            // translated text, while a 250-character path gives an empty string.
            int pathIncease = diff > 0 ? diff : 0;
            if (pathIncease > 0)
            {
                var translationManager = IocContainer.Get<ITranslationManager>();
                return ((string)translationManager.Translate("Virtual_PathTooLong", item, maxLength, pathIncease));
            }
            return string.Empty;
        }

        public SimulateDefinitionResult IsFileSimulated(string file)
        {
            return new SimulateDefinitionResult
            {
                IsSimulated = false,
                Message = string.Empty,
                RaiseError = false
            };
        }

        public SimulateDefinitionResult IsDirectorySimulated(string directory)
        {
            return new SimulateDefinitionResult
            {
                IsSimulated = false,
                Message = string.Empty,
                RaiseError = false
            };
        }
    }
}
