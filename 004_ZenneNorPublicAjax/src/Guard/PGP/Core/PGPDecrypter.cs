/*
 * Decrypts an OpenPGP message, armored or binary, with a private key from an
 * IPGPKeyRetrievalStrategy, writes the plaintext to the caller's stream and checks signatures on
 * the way. The public Decrypt finds the encrypted data list and tries the recipient packets until
 * the strategy yields a key. It then walks the decrypted packets, unwrapping compressed data,
 * setting up verification from one-pass signatures, copying and hashing literal data, and turning
 * signature lists into at most one result each. A missing key or failed integrity check ends in
 * PGPCoreException.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Org.BouncyCastle.Bcpg.OpenPgp;
using ZenneNor.Public.Ajax.Guard.PGP.Utils;

namespace ZenneNor.Public.Ajax.Guard.PGP.Core 
{
public class PGPDecrypter {
	/// <summary>
	/// Supplies private keys for decryption and public keys for signature checks; the constructor
	/// passes it through RequireNotNull.
	/// </summary>
	private readonly IPGPKeyRetrievalStrategy keyRetrievalStrategy;
	private const int bufferSize = 1024;

	public PGPDecrypter(IPGPKeyRetrievalStrategy keyRetrievalStrategy) {
		this.keyRetrievalStrategy = keyRetrievalStrategy.RequireNotNull("keyRetrievalStrategy must not be null");
	}

	/// <summary>
	/// Accepts the encrypted data list either as the first object or, when something else comes
	/// first, as the second; later objects are not searched. An empty stream and a stream with no
	/// list in those two slots both give the same PGPCoreException.
	/// </summary>
	private PgpEncryptedDataList GetPgpEncryptedData(Stream decoderStream) {
		PgpObjectFactory factory = new PgpObjectFactory(decoderStream);

		PgpObject first = factory.NextPgpObject();
		if(first == null)
			throw new PGPCoreException("No encrypted items found");
		PgpEncryptedDataList dataList = first is PgpEncryptedDataList ? (first as PgpEncryptedDataList) : (factory.NextPgpObject() as PgpEncryptedDataList);
		if(dataList == null)
			throw new PGPCoreException("No encrypted items found");
		return dataList;
	}

	public class PgpDataContainer {
		public PgpPrivateKey PrivateKey { get; private set; }

		public PgpPublicKeyEncryptedData Data { get; private set; }

		public PgpDataContainer(PgpPrivateKey privateKey, PgpPublicKeyEncryptedData data) {
			PrivateKey = privateKey;
			Data = data;
		}
	}

	/// <summary>
	/// Tries the recipient packets in order and stops at the first one for which the strategy
	/// returns a key. If none match, the container holds a null key with the last packet tried, or
	/// two nulls for an empty list, and the caller turns that into the missing-key exception.
	/// </summary>
	private PgpDataContainer GetDataContainer(PgpEncryptedDataList encryptedDataList, string userID, char[] password) {
		PgpPrivateKey privatekey = null;
		PgpPublicKeyEncryptedData encryptedData = null;
		foreach(PgpPublicKeyEncryptedData encData in encryptedDataList.GetEncryptedDataObjects()) {
			encryptedData = encData;
			privatekey = GetPrivateKey(encryptedData, userID, password);
			if(privatekey != null) {
				break;
			}
		}

		return new PgpDataContainer(privatekey, encryptedData);
	}

	private PgpPrivateKey GetPrivateKey(PgpPublicKeyEncryptedData encryptedData, string userID, char[] password) {
		return keyRetrievalStrategy.GetPrivateKey(encryptedData.KeyId, userID, password);
	}

	private PgpPublicKey GetPublicKey(PgpOnePassSignature onePassSignature) {
		return keyRetrievalStrategy.GetPublicKey(onePassSignature.KeyId);
	}

	/// <summary>
	/// Lists the distinct short key IDs of the recipient packets for the error text. The 16-digit
	/// hex ID keeps its last 8 digits, e.g. 0x1122334455667788 becomes 0x55667788, and IDs sharing
	/// those digits appear once, giving text such as (0x55667788, 0x0A0B0C0D).
	/// </summary>
	private string getMissingKeyIds(PgpEncryptedDataList encryptedDataList) {
		List<string> keyIds = new List<string>();
		StringBuilder sb = new StringBuilder();
		sb.Append("(");
		foreach(PgpPublicKeyEncryptedData encData in encryptedDataList.GetEncryptedDataObjects()) {
			string keyid = encData.KeyId.ToString("X16").Substring(8).ToUpper();
			if(!keyIds.Contains(keyid)) {
				if(keyIds.Count > 0)
					sb.Append(", ");
				sb.Append("0x");
				sb.Append(keyid);
				keyIds.Add(keyid);
			}
		}
		sb.Append(")");
		return sb.ToString();
	}

	protected Stream Decrypt(PgpDataContainer pgpPublicKeyEncryptedData) {
		return pgpPublicKeyEncryptedData.Data.GetDataStream(pgpPublicKeyEncryptedData.PrivateKey);
	}

	protected bool KeyFound(PgpPrivateKey key) {
		return key != null;
	}

	public IList<PGPSignatureVerificationResult> Decrypt(Stream input, Stream output, string userID, char[] password) {
		List<PGPSignatureVerificationResult> resultList = new List<PGPSignatureVerificationResult>();
		using(Stream decoderStream = PgpUtilities.GetDecoderStream(input)) {
			PgpEncryptedDataList encryptedDataList = this.GetPgpEncryptedData(decoderStream);
			PgpDataContainer pgpPublicKeyEncryptedData = this.GetDataContainer(encryptedDataList, userID, password);
			//Key not found and ciphertext not empty, means key not found
			if(!this.KeyFound(pgpPublicKeyEncryptedData.PrivateKey)) {
				// The key list follows the user ID with no space, e.g. u1(0x55667788).
				throw new PGPCoreException(string.Format("The private key for the identity {0} could not be found.", userID + this.getMissingKeyIds(encryptedDataList)));
			}
			Stream clear = this.Decrypt(pgpPublicKeyEncryptedData);

			PgpObjectFactory pgpFactory = new PgpObjectFactory(clear);
			PgpObject message = pgpFactory.NextPgpObject();
			bool shouldVerify = false;
			bool processedPublicKey = false;
			PgpOnePassSignature signature = null;
			// Reads the packets in a single pass in stream order, so verification works only when
			// the one-pass signature precedes the literal data it covers; meeting compressed data
			// swaps the factory, so later packets are read from inside it.
			while(message != null) {
				if(message is PgpCompressedData) {
					PgpCompressedData cData = message as PgpCompressedData;
					pgpFactory = new PgpObjectFactory(cData.GetDataStream());
					message = pgpFactory.NextPgpObject();
				}
				else if(message is PgpLiteralData) {
					PgpLiteralData ld = message as PgpLiteralData;
					Stream ls = ld.GetInputStream();
					byte[] buffer = new byte[bufferSize];
					int len;
					while((len = ls.Read(buffer, 0, bufferSize)) > 0) {
						if(shouldVerify) {
							signature.Update(buffer, 0, len);
						}
						output.Write(buffer, 0, len);
					}
					message = pgpFactory.NextPgpObject();
				}
				else if(message is PgpOnePassSignatureList) {
					PgpOnePassSignatureList onePassSignatures = message as PgpOnePassSignatureList;
					// Only the first one-pass signature is used; if the strategy has no public key
					// for it, literal data is copied without hashing.
					signature = onePassSignatures[0];
					PgpPublicKey key = this.GetPublicKey(signature);
					if(key != null) {
						signature.InitVerify(key);
						shouldVerify = true;
						processedPublicKey = true;
					}
					message = pgpFactory.NextPgpObject();
				}
				else if(message is PgpSignatureList) {
					PgpSignatureList signatures = message as PgpSignatureList;
					// Only the first signature is checked: with verification set up it is verified
					// against the hashed literal data, and without a public key it is recorded as
					// unverified with IsKeyMissing set.
					PgpSignature firstSignature = signatures.Count > 0 ? signatures[0] : null;
					if(firstSignature != null) {
						if(shouldVerify)
							resultList.Add(new PGPSignatureVerificationResult(firstSignature, signature.Verify(firstSignature))); //Verify full signature
						else {
							if(!processedPublicKey)
								resultList.Add(new PGPSignatureVerificationResult(firstSignature, false, true)); //Could not verify, because key missing
						}
					}
					message = pgpFactory.NextPgpObject();
				}
				else {
					message = pgpFactory.NextPgpObject();
				}
			}
			// Runs only after the loop has read the decrypted stream to its end, because the check
			// covers the whole stream; by the time it throws, the plaintext is already in output.
			if(pgpPublicKeyEncryptedData.Data.IsIntegrityProtected() && !pgpPublicKeyEncryptedData.Data.Verify())
				throw new PGPCoreException("Message integrity check failed");
		}

		// Output is flushed but not closed, so the caller keeps ownership of it.
		output.Flush();

		return resultList;

	}

}
}
