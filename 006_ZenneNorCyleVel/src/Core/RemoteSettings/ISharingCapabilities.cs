/*
 * Internal contract that exposes a read-only string array.
 */
namespace ZenneNor.CyleVel.Core.RemoteSettings
{
    internal interface ISharingCapabilities
    {
        string[] Capabilities { get; }
    }
}
