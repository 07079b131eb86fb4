/*
 * Stand-in for the groupware server's encryption service: the user's OpenPGP key (the key ring the
 * user stored, else one made on first use, protected by the user's login password), the login that
 * turns the key password into an auth token, and the encrypted or decrypted copies of documents
 * (cryptoAction "Encrypt" writes "name.pgp" for the user's key, "Decrypt" with the token's password
 * turns it back).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace ZenneNor.GroupwareServer
{
    public partial class Server
    {
        /// <summary>Auth tokens of the encryption service's login: the account and the key password.</summary>
        private readonly Dictionary<string, Tuple<Account, string>> guardAuths = new Dictionary<string, Tuple<Account, string>>();

        /// <summary>The user's armored secret key ring; made (RSA 2048, the login password) when none is stored.</summary>
        private static string KeyRingOf(Account account)
        {
            if (account.KeyRing != null)
                return account.KeyRing;
            var keys = new RsaKeyPairGenerator();
            keys.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), new SecureRandom(), 2048, 12));
            var pair = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, keys.GenerateKeyPair(), DateTime.UtcNow);
            var ring = new PgpKeyRingGenerator(PgpSignature.PositiveCertification, pair, (string)account.User["email1"], SymmetricKeyAlgorithmTag.Aes256,
                account.Password.ToCharArray(), true, null, null, new SecureRandom()).GenerateSecretKeyRing();
            var output = new MemoryStream();
            using (var armored = new ArmoredOutputStream(output))
                ring.Encode(armored);
            account.KeyRing = Encoding.ASCII.GetString(output.ToArray());
            account.KeyRingPassword = account.Password;
            return account.KeyRing;
        }

        private object GuardLogin(Call c)
        {
            string password = c.Form["password"];
            KeyRingOf(c.Account);
            if (password != c.Account.KeyRingPassword)
                return new JObject { ["auth"] = "Bad Password" };
            string auth = Guid.NewGuid().ToString("N");
            guardAuths[auth] = Tuple.Create(c.Account, password);
            return new JObject { ["auth"] = auth };
        }

        /// <summary>The name and content of the encrypted or decrypted copy of a document.</summary>
        private Tuple<string, byte[]> Crypt(Call c, string name, byte[] content)
        {
            try
            {
                PgpSecretKeyRing ring;
                using (Stream input = PgpUtilities.GetDecoderStream(new MemoryStream(Encoding.ASCII.GetBytes(KeyRingOf(c.Account)))))
                    ring = new PgpSecretKeyRing(input);
                if (c["cryptoAction"] == "Encrypt")
                    return Tuple.Create(name + ".pgp", Encrypt(ring, name, content));
                if (c["cryptoAction"] != "Decrypt")
                    throw new ServerError("GRD-0010", "Unknown crypto action %s.", c["cryptoAction"]);
                Tuple<Account, string> auth;
                if (c["cryptoAuth"] == null || !guardAuths.TryGetValue(c["cryptoAuth"], out auth) || auth.Item1 != c.Account)
                    throw new ServerError("GRD-0003", "The key authentication is missing or not valid.");
                return Tuple.Create(name.EndsWith(".pgp") ? name.Substring(0, name.Length - 4) : name, Decrypt(ring, auth.Item2, content));
            }
            catch (Exception e) when (e is PgpException || e is IOException || e is InvalidCastException)
            {
                throw new ServerError("GRD-0004", "The document %s could not be encrypted or decrypted.", name);
            }
        }

        private static byte[] Encrypt(PgpSecretKeyRing ring, string name, byte[] content)
        {
            var literal = new MemoryStream();
            using (Stream data = new PgpLiteralDataGenerator().Open(literal, PgpLiteralData.Binary, name, content.Length, DateTime.UtcNow))
                data.Write(content, 0, content.Length);
            byte[] packet = literal.ToArray();
            var generator = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, true, new SecureRandom());
            generator.AddMethod(ring.GetSecretKeys().Cast<PgpSecretKey>().Select(k => k.PublicKey).First(k => k.IsEncryptionKey));
            var output = new MemoryStream();
            using (Stream encrypted = generator.Open(output, packet.Length))
                encrypted.Write(packet, 0, packet.Length);
            return output.ToArray();
        }

        private static byte[] Decrypt(PgpSecretKeyRing ring, string password, byte[] content)
        {
            var factory = new PgpObjectFactory(PgpUtilities.GetDecoderStream(new MemoryStream(content)));
            PgpObject first = factory.NextPgpObject();
            var list = first as PgpEncryptedDataList ?? (PgpEncryptedDataList)factory.NextPgpObject();
            foreach (PgpPublicKeyEncryptedData data in list.GetEncryptedDataObjects().OfType<PgpPublicKeyEncryptedData>())
            {
                PgpSecretKey key = ring.GetSecretKey(data.KeyId);
                if (key == null)
                    continue;
                PgpObject message = new PgpObjectFactory(data.GetDataStream(key.ExtractPrivateKey(password.ToCharArray()))).NextPgpObject();
                if (message is PgpCompressedData)
                    message = new PgpObjectFactory(((PgpCompressedData)message).GetDataStream()).NextPgpObject();
                var plain = new MemoryStream();
                ((PgpLiteralData)message).GetInputStream().CopyTo(plain);
                if (data.IsIntegrityProtected() && !data.Verify())
                    throw new PgpException("integrity check failed");
                return plain.ToArray();
            }
            throw new PgpException("not encrypted for the user's key");
        }
    }
}
