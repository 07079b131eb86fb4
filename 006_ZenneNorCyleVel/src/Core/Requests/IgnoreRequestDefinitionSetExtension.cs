/*
 * Treats a request as ignored when any definition in the set ignores it. It stops at the first
 * match, and an empty set ignores nothing.
 */
using ZenneNor.CyleVel.Core.Error;

namespace ZenneNor.CyleVel.Core.Requests
{
    public static class IgnoreRequestDefinitionSetExtension 
    {
        public static bool Ignored(this IIgnoreRequestDefinitionSet set, IRequest request) 
        {
            foreach (var filter in set.RequestDefinitions)
            {
                if (filter.Ignored(request))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
