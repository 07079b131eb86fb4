/*
 * The key ring the server keeps for a user, as it hands it out: the secret (private) ring as
 * ASCII-armored text.
 */
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Guard.PGP.Keys 
{
public class GuardKeyRingData {
	[JsonName("privateRing")]
	public PrivateRingData PrivateRing { get; set; }

	public class PrivateRingData {
		/// <summary>
		/// The secret key ring, ASCII-armored.
		/// </summary>
		[JsonName("ring")]
		public string RingData { get; set; }
	}
}
}
