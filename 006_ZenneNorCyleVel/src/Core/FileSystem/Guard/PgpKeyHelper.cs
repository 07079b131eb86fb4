/*
 * Builds a new PGP secret key ring from an identity and password, and exposes the ring, its master
 * public and secret keys, and an ASCII armored text form of it.
 */
namespace ZenneNor.CyleVel.Core.FileSystem.Guard
{
    using System;
    using System.IO;
    using System.Text;

    using Org.BouncyCastle.Bcpg;
    using Org.BouncyCastle.Bcpg.OpenPgp;
    using Org.BouncyCastle.Security;

    public partial class PgpKeyHelper
    {
        private string _identity;
        private string _password;

        public PgpKeyHelper(string identity, string password)
        {
            this._identity = identity;
            this._password = password;
        }

        public string AsciiArmoredKeyRing { get; set; }

        public PgpKeyRingGenerator PgpKeyRingGenerator { get; set; }

        public PgpPublicKey PgpPublicKey { get; set; }

        public PgpSecretKey PgpSecretKey { get; set; }

        public PgpSecretKeyRing PgpSecretKeyRing { get; set; }

        /// <summary>
        /// Must be called before the key properties are read; until then they are null.
        /// GetPublicKey and GetSecretKey on the ring return its master key, and if armoring fails
        /// AsciiArmoredKeyRing ends up null.
        /// </summary>
        public void GenerateKeyRing()
        {
            this.PgpKeyRingGenerator = this.GenerateKeyRingGenerator(this._identity, this._password);

            this.PgpSecretKeyRing = this.PgpKeyRingGenerator.GenerateSecretKeyRing();
            this.PgpPublicKey = this.PgpSecretKeyRing.GetPublicKey();
            this.PgpSecretKey = this.PgpSecretKeyRing.GetSecretKey();
            this.AsciiArmoredKeyRing = this.GetArmored(this.PgpSecretKeyRing);
        }

        private string GetArmored(PgpSecretKeyRing secretKeyRing)
        {
            try
            {
                using (var outStream = new MemoryStream())
                using (var armoredOutputStream = new ArmoredOutputStream(outStream))
                {
                    secretKeyRing.Encode(armoredOutputStream);
                    // Closing the armored stream writes the armor trailer before the bytes are
                    // read; ToArray still works on the MemoryStream after it is closed.
                    armoredOutputStream.Close();

                    // CRLF pairs become LF, so the returned text uses single newline characters.
                    return Encoding.UTF8.GetString(outStream.ToArray()).Replace("\r\n", "\n");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error getting ascii armored key ring: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
                return null;
            }
        }
    }
}
