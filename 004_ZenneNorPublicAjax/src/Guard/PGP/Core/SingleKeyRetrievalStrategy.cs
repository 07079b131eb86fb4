/*
 * Serves one secret key and one public key, returning each only when its key ID matches the
 * requested one, and null otherwise, including when that key is null.
 */
using System;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace ZenneNor.Public.Ajax.Guard.PGP.Core 
{
public class SingleKeyRetrievalStrategy : IPGPKeyRetrievalStrategy{
	private readonly PgpSecretKey secretKey;
	private readonly PgpPublicKey publicKey; 
	
	public SingleKeyRetrievalStrategy(PgpSecretKey privateKey, PgpPublicKey publicKey) {
		this.publicKey = publicKey;
		this.secretKey = privateKey;
	}	
	
	public PgpPrivateKey GetPrivateKey(long keyId, string userIdentity, char[] password) {
		try {
			return this.secretKey != null && this.secretKey.KeyId == keyId ? this.secretKey.ExtractPrivateKey(password) : null;
		} catch(PgpException) {
			//Exception indicates wrong password was given
			throw new OxPgpBadPasswordException();
		}
	}

	public PgpPublicKey GetPublicKey(long keyId) {
		return this.publicKey != null && this.publicKey.KeyId == keyId ? this.publicKey : null;
	}
}

/// <summary>
/// Derives from PgpException, so handlers that catch PgpException also catch it.
/// </summary>
public class OxPgpBadPasswordException : PgpException {
	public OxPgpBadPasswordException() : base() {
	}
}	
}
