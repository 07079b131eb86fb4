/*
 * Turns Guard key ring data into a BouncyCastle secret key ring through PGPSecretKeyRingFactory,
 * yielding null when the private ring is absent or its ring text is null or empty.
 */
using ZenneNor.Public.Ajax.Guard.PGP.Keys;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace ZenneNor.Public.Ajax.Guard.PGP.Core.Utils 
{
public static class GuardKeyRingDataExtension {
	public static PgpSecretKeyRing ToPgpSecretKeyRing(this GuardKeyRingData keyRingData) {
		if(keyRingData.PrivateRing != null && !string.IsNullOrEmpty(keyRingData.PrivateRing.RingData)) {
			PGPSecretKeyRingFactory pgpFactory = new PGPSecretKeyRingFactory();
			return pgpFactory.Create(keyRingData.PrivateRing.RingData);
		}
		return null;
	}
}
}
