namespace ZenneNor.CyleVel.Configuration
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Encrypts strings with the data protection API of the current user; the password is used as additional entropy.
    /// </summary>
    public class DPCrypt : ICrypt
    {
        /// <summary>
        /// Encrypts a string with a given password.
        /// </summary>
        /// <param name="text">The text to encrypt</param>
        /// <param name="Password">The password for the encryption</param>
        /// <returns>The encrypted text, Base64 encoded</returns>
        public string EncryptString(string text, string Password)
        {
            byte[] clearBytes = Encoding.Unicode.GetBytes(text ?? String.Empty);
            byte[] encryptedData = ProtectedData.Protect(clearBytes, GetEntropy(Password), DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Decrypts a string with a given password.
        /// </summary>
        /// <param name="text">The Base64 encoded text to decrypt</param>
        /// <param name="Password">The password for the decryption</param>
        /// <returns>The decrypted text</returns>
        public string DecryptString(string text, string Password)
        {
            if (!String.IsNullOrEmpty(text))
            {
                byte[] decryptedData = ProtectedData.Unprotect(Convert.FromBase64String(text), GetEntropy(Password), DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(decryptedData);
            }
            return String.Empty;
        }

        private static byte[] GetEntropy(string password)
        {
            return String.IsNullOrEmpty(password) ? null : Encoding.Unicode.GetBytes(password);
        }
    }
}
