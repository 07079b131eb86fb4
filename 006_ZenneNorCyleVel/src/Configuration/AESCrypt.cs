/*
 * Encrypts and decrypts strings with a password. The public string methods turn text into UTF-16
 * bytes and derive a 32-byte key and a 16-byte IV from the password with PasswordDeriveBytes. They
 * pass these to the private byte-array overloads, which run a Rijndael transform through a
 * CryptoStream writing into a MemoryStream. Ciphertext is returned as Base64, and decryption needs
 * the same password because the key and IV are derived again on every call.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace ZenneNor.CyleVel.Configuration
{
    public class AESCrypt : ICrypt
    {
        byte[] EncryptString(byte[] clearText, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms,
               alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearText, 0, clearText.Length);
            // Close flushes the final padded block into ms, so it must come before ToArray;
            // ToArray still works on the closed MemoryStream.
            cs.Close();
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }
        byte[] DecryptString(byte[] cipherData,
                                byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();

            alg.Key = Key;
            alg.IV = IV;

            CryptoStream cs = new CryptoStream(ms,
                alg.CreateDecryptor(), CryptoStreamMode.Write);

            cs.Write(cipherData, 0, cipherData.Length);

            cs.Close();

            byte[] decryptedData = ms.ToArray();

            return decryptedData;
        }

        public string EncryptString(string clearText, string Password)
        {
            byte[] clearBytes =
              System.Text.Encoding.Unicode.GetBytes(clearText);

            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00 });
            // GetBytes hands out successive bytes of one derived stream, so the first 32 become
            // the key and the next 16 the IV; DecryptString must request them in the same order.
            byte[] encryptedData = EncryptString(clearBytes,
                     pdb.GetBytes(32), pdb.GetBytes(16));
            return Convert.ToBase64String(encryptedData);
        }

        public string DecryptString(string cipherText, string Password)
        {
            // Null or empty input returns an empty string without decrypting; text that is not
            // valid Base64 makes Convert.FromBase64String throw.
            if (!String.IsNullOrEmpty(cipherText))
            {
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                    new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                byte[] decryptedData =
                     this.DecryptString(cipherBytes,
                     pdb.GetBytes(32), pdb.GetBytes(16));
                return System.Text.Encoding.Unicode.GetString(decryptedData);
            }
            return String.Empty;
        }
    }
}
