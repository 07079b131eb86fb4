/*
 * Encrypts a stream to one or more recipient public keys, optionally signing it and wrapping the
 * result in ASCII armor. The layers run from armor through AES-256 encryption with an integrity
 * packet and ZLib compression to an optional one-pass signature header, the literal data and the
 * closing signature. Encrypt is EncryptSigned with no signing key.
 */
using System;
using System.IO;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Bcpg;

namespace ZenneNor.Public.Ajax.Guard.PGP.Core 
{
public class PGPEncrypter {
    private const int bufferSize = 256;
    private const char binaryFormat = PgpLiteralData.Binary;
    private const string dataName = "encrypted.asc";

    public void Encrypt(Stream input, Stream output, bool armored, params PgpPublicKey[] recipientKeys) {
    	this.EncryptSigned(input, output, armored, null, null, recipientKeys);
    }

    public void EncryptSigned(Stream input, Stream output, bool armored, char[] signingPassword, PgpSecretKey signingKey, params PgpPublicKey[] recipientKeys) {
		//Start signature if signing key is specified
		bool sign = signingKey != null;		
		// Only the armor wrapper is closed at the end; unarmored output stays open for the caller.
		output = armored ? new ArmoredOutputStream(output) : output;

		PgpSignatureGenerator sGen = null;
		if(sign) {
		    sGen = new PgpSignatureGenerator(signingKey.PublicKey.Algorithm, HashAlgorithmTag.Sha512);
		    sGen.InitSign(PgpSignature.BinaryDocument, signingKey.ExtractPrivateKey(signingPassword));
		    // Each pass replaces the hashed subpackets set by the previous pass, so the signature
		    // carries the signer user ID of the last ID enumerated.
		    foreach(String id in signingKey.PublicKey.GetUserIds()) {
				PgpSignatureSubpacketGenerator spGen = new PgpSignatureSubpacketGenerator();
				spGen.SetSignerUserId(false, id);
				sGen.SetHashedSubpackets(spGen.Generate());
			}
		}

		PgpEncryptedDataGenerator encGen = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, true);
		foreach(PgpPublicKey recKey in recipientKeys) {
			encGen.AddMethod(recKey);
		}

		PgpCompressedDataGenerator comData = null;
		PgpLiteralDataGenerator lGen = null;
		BcpgOutputStream bOut = null;
		Stream pOut = null;

		try {
			comData = new PgpCompressedDataGenerator(CompressionAlgorithmTag.ZLib);
			// Passing a buffer makes the encrypted packet stream out in chunks, so the total
			// length need not be known in advance.
			pOut = encGen.Open(output, new byte[4028]);
			bOut = new BcpgOutputStream(comData.Open(pOut));

			//Generate Signature
			if(sign) {
				sGen.GenerateOnePassVersion(false).Encode(bOut);
			}

		    lGen = new PgpLiteralDataGenerator();
		    Stream lOut = lGen.Open(bOut, binaryFormat, dataName, DateTime.Now, new byte[bufferSize]);
		    int bytesRead = 0;
		    byte[] buffer = new byte[bufferSize];
		    while ((bytesRead = input.Read(buffer, 0, bufferSize)) > 0) {
		        lOut.Write(buffer, 0, bytesRead);
		        if(sign) {
		            sGen.Update(buffer, 0, bytesRead);
		        }
		    }
		}
		finally {
			// The closing order matters: the literal packet ends first, the signature is appended
			// after it inside the compressed stream, and then compression, encryption and armor
			// close from inner to outer.
			if(lGen != null)
				lGen.Close();
			if(sign && bOut != null)
				sGen.Generate().Encode(bOut);
			if(comData != null)
				comData.Close();
		    if (pOut != null)
		        pOut.Close();
		    if (armored) {
		        output.Close();
		    }
		}
	}

}
}
