/*
 * Internal contract that returns a string describing the client device.
 */
namespace ZenneNor.CyleVel.Configuration
{
	using System.Management;

	interface IDeviceInformation
	{
		string GetClientDeviceString();
	}
}
