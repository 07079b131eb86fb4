/*
 * Internal contract that exposes a read-only string array.
 */
namespace ZenneNor.CyleVel.Core.RemoteSettings
{
    internal interface IAdditionalCapabilities
    {
        string[] Capabilities { get; }
    }
}
