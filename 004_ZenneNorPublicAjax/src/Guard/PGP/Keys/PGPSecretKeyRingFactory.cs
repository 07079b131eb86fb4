using System.IO;
using System.Text;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace ZenneNor.Public.Ajax.Guard.PGP.Keys 
{
public class PGPSecretKeyRingFactory {
	/// <summary>
	/// Reads a secret key ring from its ASCII-armored (or base64) text.
	/// </summary>
	public PgpSecretKeyRing Create(string ringData) {
		using(Stream input = new MemoryStream(Encoding.ASCII.GetBytes(ringData)))
		using(Stream decoderStream = PgpUtilities.GetDecoderStream(input)) {
			return new PgpSecretKeyRing(decoderStream);
		}
	}
}
}
