/*
 * Contract that decides whether one IRequest is ignored.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    public interface IIgnoreRequestDefinition
    {
        bool Ignored(IRequest request);
    }
}
