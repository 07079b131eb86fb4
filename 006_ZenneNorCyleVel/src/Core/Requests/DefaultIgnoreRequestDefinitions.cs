/*
 * Supplies the ignore definitions used by default: one IgnoreRepeatingError for code DRV-0029,
 * which the setter can replace with another array.
 */
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class DefaultIgnoreRequestDefinitions : IIgnoreRequestDefinitionSet 
    {
        public IIgnoreRequestDefinition[] RequestDefinitions
        {
            get { return defaultSet; }
            set { defaultSet = value; }
        }

        private IIgnoreRequestDefinition[] defaultSet = new IIgnoreRequestDefinition[]
        {
            new IgnoreRepeatingError("DRV-0029") // is already in action CreateLocal
        };
    }
}
