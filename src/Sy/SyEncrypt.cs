/*
 * Encrypts and decrypts strings with Rijndael in CBC mode and PKCS7 padding, carrying the
 * ciphertext as Base64. Both directions derive the key and IV from the password through the same
 * PBKDF2 step, so text encrypted with a password decrypts only with that same password.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Sy
{
	public class SyEncrypt
	{
		public SyEncrypt ()
		{
		}

		public static string EncryptString(string sourceString, string password)
		{
			var rijndael = new RijndaelManaged
		   	{
				Mode = CipherMode.CBC,
				Padding = PaddingMode.PKCS7
			};
			byte[] key, iv;
			// RijndaelManaged defaults to a 256-bit key and a 128-bit block, so this requests 32
			// key bytes and 16 IV bytes.
			GenerateKeyFromPassword(password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
			rijndael.Key = key;
			rijndael.IV = iv;
			byte[] strBytes = System.Text.Encoding.UTF8.GetBytes(sourceString);

			ICryptoTransform encryptor = rijndael.CreateEncryptor();
			byte[] encBytes = encryptor.TransformFinalBlock(strBytes, 0, strBytes.Length);
			encryptor.Dispose();

			return Convert.ToBase64String(encBytes);
		}

		public static string DecryptString(string sourceString, string password)
		{
			var rijndael = new RijndaelManaged
		   	{
				Mode = CipherMode.CBC,
				Padding = PaddingMode.PKCS7
			};
			byte[] key, iv;
			GenerateKeyFromPassword(password, rijndael.KeySize, out key, rijndael.BlockSize, out iv);
			rijndael.Key = key;
			rijndael.IV = iv;
			// Input that is not valid Base64 throws FormatException. A wrong password usually
			// fails at the final block with a CryptographicException for bad padding.
			byte[] strBytes = System.Convert.FromBase64String(sourceString);

			ICryptoTransform decryptor = rijndael.CreateDecryptor();
			byte[] decBytes = decryptor.TransformFinalBlock(strBytes, 0, strBytes.Length);
			decryptor.Dispose();

			return System.Text.Encoding.UTF8.GetString(decBytes);
		}

		private static void GenerateKeyFromPassword(string password, int keySize, out byte[] key, int blockSize, out byte[] iv)
		{
			byte[] salt = System.Text.Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");
			// The salt and the iteration count must match on both sides. The key and the IV are
			// consecutive outputs of one derivation stream, so swapping the two GetBytes calls
			// would produce different values and fail to decrypt existing data.
			var rfc2898 = new Rfc2898DeriveBytes(password, salt);
			rfc2898.IterationCount = 1000;
			key = rfc2898.GetBytes(keySize / 8);
			iv = rfc2898.GetBytes(blockSize / 8);
		}
	}
}
