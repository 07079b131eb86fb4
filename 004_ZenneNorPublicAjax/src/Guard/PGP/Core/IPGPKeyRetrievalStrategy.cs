/*
 * Supplies BouncyCastle PGP keys by id; private keys also take a user identity and password.
 */
using System;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace ZenneNor.Public.Ajax.Guard.PGP.Core
{
    public interface IPGPKeyRetrievalStrategy
    {
        PgpPrivateKey GetPrivateKey(long keyId, String userIdentity, char[] password);
        PgpPublicKey GetPublicKey(long keyId);
    }
}
