/*
 * Holds one checked signature with whether it verified and whether the signer's key was missing;
 * the two-argument constructor leaves IsKeyMissing false.
 */
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace ZenneNor.Public.Ajax.Guard.PGP.Core 
{
public class PGPSignatureVerificationResult {
	public PgpSignature Signature { get; private set; }
	public bool IsVerified { get; private set; }
	public bool IsKeyMissing { get; private set; }

	public PGPSignatureVerificationResult(PgpSignature signature, bool verified) {
		this.Signature = signature;
		this.IsVerified = verified;
		this.IsKeyMissing = false;
	}

	public PGPSignatureVerificationResult(PgpSignature signature, bool verified, bool keyMissing) {
		this.Signature = signature;
		this.IsVerified = verified;
		this.IsKeyMissing = keyMissing;
	}
}
}
