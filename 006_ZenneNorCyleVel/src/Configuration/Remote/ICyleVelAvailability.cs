/*
 * Contract that answers whether the service is available for an account.
 */
namespace ZenneNor.CyleVel.Configuration.Remote
{
	using ZenneNor.Public.Ajax;
	using ZenneNor.CyleVel.Core.FileSystem;

	public interface ICyleVelAvailability
	{
		bool IsCyleVelAvailable(Account account);
	}
}
