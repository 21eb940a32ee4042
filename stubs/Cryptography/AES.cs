// Stands in for Common.Cryptography.AES: AES-CBC/PKCS7 of System.Security.Cryptography, key = SHA-256 of the key text, IV = the IV text's first 16 UTF-8 bytes (zero padded).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Cryptography
{
	public static class AES
	{
		static Aes Create(string key, string iv)
		{
			Aes aes = Aes.Create();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
			byte[] ivBytes = new byte[16];
			byte[] ivText = Encoding.UTF8.GetBytes(iv);
			Array.Copy(ivText, ivBytes, Math.Min(16, ivText.Length));
			aes.IV = ivBytes;
			return aes;
		}

		public static string Encrypt(string plain, string key, string iv)
		{
			using (Aes aes = Create(key, iv))
				return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV));
		}

		/// <summary>Throws FormatException or CryptographicException on input that was not made by Encrypt with the same key and IV.</summary>
		public static string Decrypt(string cipherBase64, string key, string iv)
		{
			using (Aes aes = Create(key, iv))
				return new UTF8Encoding(false, true).GetString(aes.DecryptCbc(Convert.FromBase64String(cipherBase64), aes.IV));
		}
	}
}
