/*
 * Contract that exposes one read-only string.
 */
namespace ZenneNor.CyleVel.Core.Requests
{
    public interface IPushToken
    {
        string PushToken { get; }
    }
}
