/*
 * The key ring generator of PgpKeyHelper: an RSA master key for signing and certifying the identity,
 * and an RSA sub key for encryption, both protected by the password.
 */
namespace ZenneNor.CyleVel.Core.FileSystem.Guard
{
    using System;

    using Org.BouncyCastle.Bcpg;
    using Org.BouncyCastle.Bcpg.OpenPgp;
    using Org.BouncyCastle.Crypto.Generators;
    using Org.BouncyCastle.Crypto.Parameters;
    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.Security;

    public partial class PgpKeyHelper
    {
        /// <summary>
        /// RSA modulus size in bits, used for both the master key pair and the encryption sub key
        /// pair.
        /// </summary>
        private const int KeyStrength = 2048;

        /// <summary>
        /// Returns a generator that already holds both keys and their self-signatures; the secret
        /// and public key rings still have to be produced from it. A null password throws at
        /// ToCharArray.
        /// </summary>
        private PgpKeyRingGenerator GenerateKeyRingGenerator(string identity, string password)
        {
            // The same SecureRandom drives both key generations and is passed to the ring
            // generator for encrypting the secret keys.
            var random = new SecureRandom();
            var keyPairGenerator = new RsaKeyPairGenerator();
            // 0x10001 is the common RSA public exponent 65537, and 12 is the certainty
            // BouncyCastle uses for its probabilistic prime test.
            keyPairGenerator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), random, KeyStrength, 12));

            // One UTC timestamp is given to both key pairs, so they carry the same creation time.
            var created = DateTime.UtcNow;
            var masterKeyPair = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, keyPairGenerator.GenerateKeyPair(), created);
            var encryptionKeyPair = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, keyPairGenerator.GenerateKeyPair(), created);

            var masterSubpackets = new PgpSignatureSubpacketGenerator();
            // The master key may sign and certify but has no encryption flag, which leaves
            // encryption to the sub key; false marks the subpacket non-critical.
            masterSubpackets.SetKeyFlags(false, PgpKeyFlags.CanSign | PgpKeyFlags.CanCertify);
            // Preferences are ordered, AES-256 before AES-128 and SHA-256 before SHA-1.
            masterSubpackets.SetPreferredSymmetricAlgorithms(false, new[] { (int)SymmetricKeyAlgorithmTag.Aes256, (int)SymmetricKeyAlgorithmTag.Aes128 });
            masterSubpackets.SetPreferredHashAlgorithms(false, new[] { (int)HashAlgorithmTag.Sha256, (int)HashAlgorithmTag.Sha1 });

            var encryptionSubpackets = new PgpSignatureSubpacketGenerator();
            encryptionSubpackets.SetKeyFlags(false, PgpKeyFlags.CanEncryptCommunications | PgpKeyFlags.CanEncryptStorage);

            // PositiveCertification self-signs the identity with the master subpackets; the secret
            // keys are encrypted with AES-256 under the password, and true selects the SHA-1 check
            // on the secret key packets.
            var generator = new PgpKeyRingGenerator(
                PgpSignature.PositiveCertification,
                masterKeyPair,
                identity,
                SymmetricKeyAlgorithmTag.Aes256,
                password.ToCharArray(),
                true,
                masterSubpackets.Generate(),
                null,
                random);
            // The sub key's binding signature carries the encryption flags, with no unhashed
            // subpackets.
            generator.AddSubKey(encryptionKeyPair, encryptionSubpackets.Generate(), null);

            return generator;
        }
    }
}
