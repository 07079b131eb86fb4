/*
 * Update handling choice; Automatic is 0, so it is the enum's default value.
 */
namespace ZenneNor.CyleVel.Configuration
{
	public enum UpdateMode
	{
		Automatic = 0,
		Manual = 1
	}
}
