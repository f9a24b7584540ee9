/*
 * Static helpers for the symmetric and RSA steps of EBICS encryption. GenerateTransactionKey
 * creates a random 128-bit AES key. The byte-key Encrypt and Decrypt use that key with CBC mode, a
 * zero IV and ISO 10126 padding. Encrypt can compress the plaintext before encrypting, and Decrypt
 * can decompress after decrypting, so each one mirrors the other. RSA work is either passed to an
 * IKey or done with only a public key's modulus and exponent.
 */
using System.IO;
using System.Security.Cryptography;
using LanviRa.EBICS.Keys;

namespace LanviRa.EBICS
{
    public static class EbicsEncryptionManager
    {
        public static byte[] GenerateTransactionKey()
        {
            using (var myAes = new AesCryptoServiceProvider())
            {
                // Setting KeySize to 128 makes the provider create a new random 16-byte key, which
                // is then read from Key.
                myAes.KeySize = 128;
                return myAes.Key;
            }
        }

        public static byte[] Decrypt(byte[] key, byte[] data, bool withDecompress)
        {


            // RijndaelManaged keeps its default 128-bit block here, so this is AES. The IV is 16
            // zero bytes, and the key length decides whether it is AES-128, 192 or 256.
            using (RijndaelManaged rijndaelCipher = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.ISO10126 })
            {
                using (MemoryStream memoryStream = new MemoryStream(data))
                {

                    using (var cryptoStream = new CryptoStream(memoryStream,
                                 rijndaelCipher.CreateDecryptor(key, new byte[16]),
                                 CryptoStreamMode.Read))
                    {
                        using (var target = new MemoryStream())
                        {
                            byte[] xBuff = new byte[1024];
                            // Reads in 1024-byte chunks until Read returns 0; the last block is
                            // decrypted and its padding removed when the stream reaches the end.
                            int bytesRead = cryptoStream.Read(xBuff, 0, xBuff.Length);
                            while (bytesRead > 0)
                            {
                                target.Write(xBuff, 0, bytesRead);
                                bytesRead = cryptoStream.Read(xBuff, 0, xBuff.Length);
                            }

                            // Flush any remaining data in the cryptoStream.
                            cryptoStream.Flush();

                            // Decompression runs on the plaintext after decryption, which is the
                            // reverse of the order used in Encrypt.
                            if (withDecompress)
                                return CompressionHelper.Decompress(target.ToArray());
                            return  target.ToArray();
                        }

                    }
                }
            }


        }

        public static byte[] Encrypt(byte[] key, byte[] data, bool withCompress)
        {
            using (RijndaelManaged rijndaelCipher = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.ISO10126 })
            {
                
                // Compression runs before encryption so that it works on the plaintext; Decrypt
                // depends on this order.
                if (withCompress)
                    data = CompressionHelper.Compress(data);

                using (MemoryStream memoryStream = new MemoryStream(data))
                {

                    // In Read mode the CryptoStream encrypts the plaintext as it is read, and the
                    // final padded block comes out when the input ends.
                    using (var cryptoStream = new CryptoStream(memoryStream,
                                 rijndaelCipher.CreateEncryptor(key, new byte[16]),
                                 CryptoStreamMode.Read))
                    {
                        using (var target = new MemoryStream())
                        {
                            byte[] xBuff = new byte[1024];
                            int bytesRead = cryptoStream.Read(xBuff, 0, xBuff.Length);
                            while (bytesRead > 0)
                            {
                                target.Write(xBuff, 0, bytesRead);
                                bytesRead = cryptoStream.Read(xBuff, 0, xBuff.Length);
                            }

                            // Flush any remaining data in the cryptoStream.
                            cryptoStream.Flush();

                            return target.ToArray();
                        }

                    }
                }
            }
        }

        public static byte[] Decrypt(IKey key, byte[] data)
        {
            return key.Decrypt(data);
        }

        public static byte[] Encrypt(IKey key, byte[] data)
        {
            return key.Encrypt(data);
        }

        public static byte[] Encrypt(EbicsPubKey pubKey, byte[] data)
        {
            using (RSACryptoServiceProvider rsa = pubKey.GetKey())
            {
                rsa.PersistKeyInCsp = false;

                // Passing false selects PKCS#1 v1.5 padding instead of OAEP, so data can be at
                // most the modulus length minus 11 bytes.
                return rsa.Encrypt(data, false);
            }
        }
    }
}
