namespace ZenneNor.CyleVel.Configuration
{
	/// <summary>
	/// Crypt interface to provide crypt/decrypt functionality.
	/// </summary>
	public interface ICrypt
	{
		/// <summary>
		/// Encrypts a string with a given password.
		/// </summary>
		/// <param name="text">The text to encrypt</param>
		/// <param name="Password">The password for the encryption</param>
		/// <returns>The encrypted text</returns>
		string EncryptString(string text, string Password);

		/// <summary>
		/// Decrypts a string with a given password.
		/// </summary>
		/// <param name="text">The text to decrypt</param>
		/// <param name="Password">The password for the decryption</param>
		/// <returns>The decrypted text</returns>
		string DecryptString(string text, string Password);
	}
}
