using System;
using System.IO;
using System.Security.Cryptography;

namespace IxtaVik.Encryption
{
	/// <summary>
	/// Encrypts data with a password (AES, key derived from the password and a random salt); the
	/// salt and IV lead the encrypted bytes so Decrypt needs only the password.
	/// </summary>
	public class EncryptionProvider
	{
		private const int SaltSize = 16;

		public byte[] Encrypt(string password, byte[] data)
		{
			byte[] salt = new byte[SaltSize];
			using (var rng = RandomNumberGenerator.Create()) { rng.GetBytes(salt); }
			using (Aes aes = CreateAes(password, salt))
			using (MemoryStream ms = new MemoryStream())
			{
				aes.GenerateIV();
				ms.Write(salt, 0, salt.Length);
				ms.Write(aes.IV, 0, aes.IV.Length);
				using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
				{
					cs.Write(data, 0, data.Length);
				}
				return ms.ToArray();
			}
		}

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
				using (ICryptoTransform dec = aes.CreateDecryptor())
				{
					return dec.TransformFinalBlock(data, offset, data.Length - offset);
				}
			}
		}

		private static Aes CreateAes(string password, byte[] salt)
		{
			Aes aes = Aes.Create();
			using (var kdf = new Rfc2898DeriveBytes(password ?? string.Empty, salt, 10000))
			{
				aes.Key = kdf.GetBytes(32);
			}
			return aes;
		}
	}
}
