/*
 * NotIgnored has the value 0, so a default IgnoreState is NotIgnored.
 */
namespace ZenneNor.CyleVel.Core.IgnoreDefinitions
{
    public enum IgnoreState
    {
        NotIgnored,

        Ignored
    }
}
