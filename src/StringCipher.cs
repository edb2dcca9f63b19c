/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, using a key and IV built from static
 * fields that the static constructor sets before either method can run. Each call derives the same
 * key from those fields again, so text from Encrypt decrypts only while the fields are unchanged.
 * Ciphertext travels as Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

internal static class StringCipher
{
	internal static string Passphrase;

	internal static string Salt;

	internal static string HashAlgorithm;

	internal static string InitVector;

	internal static int PasswordIterations;

	internal static int KeySize;

	public static string Encrypt(string s)
	{
		byte[] initVectorBytes = Encoding.ASCII.GetBytes(InitVector);
		byte[] saltBytes = Encoding.ASCII.GetBytes(Salt);
		byte[] plainBytes = Encoding.UTF8.GetBytes(s);
		// KeySize is in bits, so 256 / 8 asks PasswordDeriveBytes for 32 bytes; Decrypt repeats
		// this call to get identical key bytes.
		byte[] keyBytes = new PasswordDeriveBytes(Passphrase, saltBytes, HashAlgorithm, PasswordIterations).GetBytes(KeySize / 8);
		ICryptoTransform encryptor = new RijndaelManaged { Mode = CipherMode.CBC }.CreateEncryptor(keyBytes, initVectorBytes);
		using (MemoryStream memoryStream = new MemoryStream())
		using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
		{
			cryptoStream.Write(plainBytes, 0, plainBytes.Length);
			// FlushFinalBlock writes the padded last block, so ToArray must come after it to
			// include that block.
			cryptoStream.FlushFinalBlock();
			return Convert.ToBase64String(memoryStream.ToArray());
		}
	}

	public static string Decrypt(string s)
	{
		byte[] initVectorBytes = Encoding.ASCII.GetBytes(InitVector);
		byte[] saltBytes = Encoding.ASCII.GetBytes(Salt);
		byte[] cipherBytes = Convert.FromBase64String(s);
		byte[] keyBytes = new PasswordDeriveBytes(Passphrase, saltBytes, HashAlgorithm, PasswordIterations).GetBytes(KeySize / 8);
		ICryptoTransform decryptor = new RijndaelManaged { Mode = CipherMode.CBC }.CreateDecryptor(keyBytes, initVectorBytes);
		// With padding, the plaintext is never longer than the ciphertext, so this buffer is large
		// enough and count gives the real length.
		byte[] plainBytes = new byte[cipherBytes.Length];
		int count;
		using (MemoryStream memoryStream = new MemoryStream(cipherBytes))
		using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
		{
			count = cryptoStream.Read(plainBytes, 0, plainBytes.Length);
		}
		return Encoding.UTF8.GetString(plainBytes, 0, count);
	}

	static StringCipher()
	{
		Passphrase = "PASSPHRASE_PLACEHOLDER";
		Salt = "SALT_PLACEHOLDER";
		HashAlgorithm = "SHA1";
		InitVector = "IV_PLACEHOLDER16";
		PasswordIterations = 2;
		KeySize = 256;
	}
}
