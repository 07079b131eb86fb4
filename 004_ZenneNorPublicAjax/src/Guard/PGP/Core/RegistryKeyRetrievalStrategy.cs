/*
 * Supplies keys from a secret key ring stored as bytes in the KeyRing value of a per-account key
 * in the current user's registry hive. The account key is opened read-only once in the constructor
 * and closed by the finalizer. Each lookup parses the ring again and returns null when the account
 * key is absent or no key ID matches.
 */
using System;
using Microsoft.Win32;
using Org.BouncyCastle.Bcpg.OpenPgp;
using ZenneNor.Public.Ajax.Guard.PGP.Utils;

namespace ZenneNor.Public.Ajax.Guard.PGP.Core 
{
public class RegistryKeyRetrievalStrategy : IPGPKeyRetrievalStrategy{
	private const string _mainPath = @"Software\ZenneNor\CyleVel\Accounts\";

	private readonly RegistryKey _accountKey;

	public RegistryKeyRetrievalStrategy(string accountId) {
		_accountKey = Registry.CurrentUser.OpenSubKey(
			string.Format(@"{0}{1}", _mainPath, accountId)
		); ;
	}

	~RegistryKeyRetrievalStrategy() {
		if(_accountKey != null)
			_accountKey.Close();
	}

	public PgpPrivateKey GetPrivateKey(long keyId, string userIdentity, char[] password) {
		// Any PgpException raised here, whether from parsing the ring or from extracting the key,
		// surfaces as OxPgpBadPasswordException.
		try {
			if(_accountKey != null) {
				byte[] secretKeyRingBytes = (byte[])_accountKey.GetValue("KeyRing");
				PgpSecretKeyRing secretKeyRing = new PgpSecretKeyRing(secretKeyRingBytes);
				foreach(PgpSecretKey key in secretKeyRing.GetSecretKeys()) {
					if(key.KeyId == keyId)
						return key.ExtractPrivateKey(password);
				}
			}
		} catch(PgpException) {
			//Exception indicates wrong password was given
			throw new OxPgpBadPasswordException();
		}

		//No account key found, do nothing
		return null;
	}

	/// <summary>
	/// Matches on the public key's ID and maps no exceptions, so parse errors propagate unchanged.
	/// </summary>
	public PgpPublicKey GetPublicKey(long keyId) {
		if(_accountKey != null) {
			byte[] secretKeyRingBytes = (byte[])_accountKey.GetValue("KeyRing");
			PgpSecretKeyRing secretKeyRing = new PgpSecretKeyRing(secretKeyRingBytes);
			foreach(PgpSecretKey key in secretKeyRing.GetSecretKeys()) {
				if(key.PublicKey.KeyId == keyId)
					return key.PublicKey;
			}
		}
		return null;
	}
}
}
