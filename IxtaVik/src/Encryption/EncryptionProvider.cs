using System;
using System.IO;
using System.Security.Cryptography;

namespace IxtaVik.Encryption
{
	/// <summary>
	/// Password encryption of files (backups of the database settings): AES-256-CBC with a key
	/// derived from the password (PBKDF2, random salt); the data is salt, IV, then cipher text.
	/// </summary>
	public class EncryptionProvider
	{
		private const int SaltSize = 16;
		private const int Iterations = 10000;

		public byte[] Encrypt(string password, byte[] data)
		{
			byte[] salt = new byte[SaltSize];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(salt);
			using (Aes aes = CreateAes(password, salt))
			using (MemoryStream output = new MemoryStream())
			{
				aes.GenerateIV();
				output.Write(salt, 0, salt.Length);
				output.Write(aes.IV, 0, aes.IV.Length);
				using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
					crypto.Write(data, 0, data.Length);
				return output.ToArray();
			}
		}

		/// <summary>The data of Encrypt; a wrong password or damaged data throws CryptographicException.</summary>
		public byte[] Decrypt(string password, byte[] data)
		{
			byte[] salt = new byte[SaltSize];
			Array.Copy(data, salt, SaltSize);
			using (Aes aes = CreateAes(password, salt))
			{
				byte[] iv = new byte[aes.BlockSize / 8];
				Array.Copy(data, SaltSize, iv, 0, iv.Length);
				aes.IV = iv;
				int offset = SaltSize + iv.Length;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
					return decryptor.TransformFinalBlock(data, offset, data.Length - offset);
			}
		}

		private static Aes CreateAes(string password, byte[] salt)
		{
			Aes aes = Aes.Create();
			using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(password ?? string.Empty, salt, Iterations))
				aes.Key = key.GetBytes(32);
			return aes;
		}
	}
}
