/*
 * Encrypts and decrypts whole files with PGP streams, and picks encryption keys out of the key
 * ring that GuardAccess returns for a password. Encryption and decryption each open the input for
 * reading and create or overwrite the output. They delete the input only after both streams are
 * closed. Every key lookup takes the first secret key whose public key can encrypt; the ring-based
 * lookups skip the master key, while GetKeysFromGuard does not. Lookups return null when there is
 * no ring or no suitable key, and I/O and PGP errors propagate to the caller.
 */
namespace ZenneNor.CyleVel.Core.FileSystem.Guard
{
    using System.IO;

    using Alphaleonis.Win32.Filesystem;

    using Org.BouncyCastle.Bcpg.OpenPgp;

    using ZenneNor.Public.Ajax;
    using ZenneNor.Public.Ajax.Guard;
    using ZenneNor.Public.Ajax.Guard.PGP.Core;
    using ZenneNor.Public.Ajax.Guard.PGP.Core.Utils;

    public static class CryptionHelper
    {
        public static bool EncryptFile(
            string sourceFile,
            string encrytedFile,
            PgpPublicKey publicKey,
            bool asciiArmored,
            bool deleteOriginalFile)
        {
            PGPEncrypter pgpEncrypter = new PGPEncrypter();

            using (FileStream sourceFileStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
            {
                sourceFileStream.Position = 0;
                // FileMode.Create truncates an existing output file; if Encrypt throws, the output
                // already created stays on disk and the source is not deleted.
                using (FileStream encryptedFileStream = new FileStream(encrytedFile, FileMode.Create, FileAccess.Write))
                {
                    pgpEncrypter.Encrypt(sourceFileStream, encryptedFileStream, asciiArmored, new[] { publicKey });
                }
            }

            // Deletion runs only after both using blocks have closed their handles, so this method
            // no longer holds the source open when it is removed.
            if (deleteOriginalFile)
            {
                Alphaleonis.Win32.Filesystem.File.Delete(sourceFile);
            }

            // The only return value is true; every failure surfaces as an exception instead.
            return true;
        }

        public static bool DecryptFile(
            string encryptedFile,
            string decrytedFile,
            string keyPassword,
            string accountId,
            bool deleteOriginalFile)
        {
            using (FileStream encryptedFileStream = new FileStream(encryptedFile, FileMode.Open, FileAccess.Read))
            {
                encryptedFileStream.Position = 0;
                PGPDecrypter pgpDecrypter = new PGPDecrypter(new RegistryKeyRetrievalStrategy(accountId));
                // The decrypted output is created or truncated before decryption starts, so a
                // failed Decrypt leaves a partial file and keeps the encrypted original.
                using (FileStream decryptedFileStream = new FileStream(decrytedFile, FileMode.Create, FileAccess.ReadWrite))
                {
                    // keyPassword must not be null, because ToCharArray is called on it
                    // unconditionally.
                    pgpDecrypter.Decrypt(encryptedFileStream, decryptedFileStream, null, keyPassword.ToCharArray());
                }
            }

            if (deleteOriginalFile)
            {
                Alphaleonis.Win32.Filesystem.File.Delete(encryptedFile);
            }

            return true;
        }

        public static DriveGuardKeys GetKeysFromGuard(Executor executor, string password)
        {
            var keyRing = GuardAccess.GetCurrentKeyRing(password, executor);

            // A null ring from GuardAccess makes the method return null rather than throw.
            if (keyRing != null)
            {
                var pgpSecretRing = keyRing.ToPgpSecretKeyRing();

                foreach (PgpSecretKey secretKey in pgpSecretRing.GetSecretKeys())
                {
                    // A master key that can encrypt is accepted here, so the result can differ
                    // from GetKeyPairFromSecretKeyRing for the same ring.
                    if (!secretKey.PublicKey.IsEncryptionKey)
                    {
                        continue;
                    }

                    var keyPair = new DriveGuardKeys { PublicKey = secretKey.PublicKey, SecretKey = secretKey };

                    return keyPair;
                }
            }

            return null;
        }

        public static PgpSecretKeyRing GetSecretKeyRingFromGuard(Executor executor, string password)
        {
            var keyRing = GuardAccess.GetCurrentKeyRing(password, executor);

            if (keyRing != null)
            {
                var pgpSecretRing = keyRing.ToPgpSecretKeyRing();
                return pgpSecretRing;
            }

            return null;
        }

        public static PgpPublicKey GetPublicKeyFromSecretKeyRing(PgpSecretKeyRing keyRing)
        {
            // Returns the public half of the first non-master subkey that can encrypt, or null if
            // there is none; keyRing must not be null.
            foreach (PgpSecretKey secretKey in keyRing.GetSecretKeys())
            {
                if (secretKey.IsMasterKey || !secretKey.PublicKey.IsEncryptionKey)
                {
                    continue;
                }

                return secretKey.PublicKey;
            }

            return null;
        }

        public static PgpSecretKey GetSecretKeyFromSecretKeyRing(PgpSecretKeyRing keyRing)
        {
            // Uses the same filter as GetPublicKeyFromSecretKeyRing, so for one ring both methods
            // return halves of the same subkey.
            foreach (PgpSecretKey secretKey in keyRing.GetSecretKeys())
            {
                if (secretKey.IsMasterKey || !secretKey.PublicKey.IsEncryptionKey)
                {
                    continue;
                }

                return secretKey;
            }

            return null;
        }

        public static DriveGuardKeys GetKeyPairFromSecretKeyRing(PgpSecretKeyRing keyRing)
        {
            // Same filter again, so the pair matches what the two single-key lookups return for
            // this ring.
            foreach (PgpSecretKey secretKey in keyRing.GetSecretKeys())
            {
                if (secretKey.IsMasterKey || !secretKey.PublicKey.IsEncryptionKey)
                {
                    continue;
                }

                var keyPair = new DriveGuardKeys { PublicKey = secretKey.PublicKey, SecretKey = secretKey };
                return keyPair;
            }

            return null;
        }
    }

    /// <summary>
    /// Pairs a secret key with its public key; every instance built in this file fills both
    /// properties from the same PgpSecretKey.
    /// </summary>
    public class DriveGuardKeys
    {
        public PgpSecretKey SecretKey { get; set; }

        public PgpPublicKey PublicKey { get; set; }
    }
}
