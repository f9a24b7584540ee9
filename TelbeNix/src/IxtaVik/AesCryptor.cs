/*
 * Encrypts and decrypts byte arrays and UTF-8 strings with AES-sized keys in CBC mode through
 * RijndaelManaged. The key and IV either come straight from the caller or are cut from a SHA-512
 * hash of a passphrase. Each Encrypt or Decrypt call builds a new cipher object from the stored
 * key and IV, runs the data through a CryptoStream over a MemoryStream, and then closes and clears
 * everything it created.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace IxtaVik
{
    public class AesCryptor
    {
        /// <summary>
        /// Keeps the UTF-8 bytes of the last string passed to EncryptString.
        /// </summary>
        private byte[] encryptstr;
        /// <summary>
        /// Keeps the text produced by the last DecryptToString call.
        /// </summary>
        private string plainstr;

        public int KeySize
        {
            get { return keySize; }
        }
        public int IVSize
        {
            get { return 128; }
        }
        public int BlockSize
        {
            get { return 128; }
        }
        public CipherMode Mode
        {
            get { return CipherMode.CBC; }
        }

        /// <summary>
        /// Takes the key size in bits and derives both the key and the IV from the passphrase, so
        /// the same passphrase and size always give the same key and IV.
        /// </summary>
        public AesCryptor(int keySize, string passphrase)
        {
            // Only the three AES key sizes are accepted, because MakeKey cuts exactly keySize/8
            // bytes from the hash.
            if ((keySize != 128) & (keySize != 192) & (keySize != 256))
            {
                throw new ArgumentOutOfRangeException("Keysize must be in range 128,192,256 bits");
            }

            if (passphrase == null)
                throw new ArgumentNullException("Enter password");
            // keySize has to be set before MakeKey, which reads it to size and slice the key.
            this.keySize = keySize;

            MakeKey(passphrase);
        }

        /// <summary>
        /// Uses the caller's key and IV as given; the key size in bits follows from the key length,
        /// so a 32-byte key gives 256.
        /// </summary>
        public AesCryptor(byte[] key, byte[] iv)
        {
            if (((iv.Length == 0) & (key.Length != 16)) & ((key.Length != 24) & (key.Length != 32)))
            {
                throw new ArgumentOutOfRangeException("Key lenght must be 16,24 or 32 bytes");
            }

            this.key = key;
            this.keySize = key.Length * 8;

            // The IV must match the 128-bit block size, which is 16 bytes.
            if (((iv.Length == 0)) || (iv.Length != IVSize / 8))
            {
                throw new ArgumentOutOfRangeException("IV lenght must be 16 bytes");
            }
            this.iv = iv;
        }

        /// <summary>
        /// Hashes the UTF-8 passphrase with SHA-512, which gives 64 bytes. The key is the first
        /// keySize/8 bytes and the IV is the next 16. For 256 bits the key is bytes 0–31 and the IV
        /// is bytes 32–47, so even the largest size fits inside the hash.
        /// </summary>
        void MakeKey(string passphrase)
        {
            SHA512Managed hash = new SHA512Managed();
            byte[] hash1 = UTF8Encoding.UTF8.GetBytes(passphrase);
            byte[] hash2 = hash.ComputeHash(hash1);

            key = new byte[keySize / 8];
            iv = new byte[IVSize / 8];

            Array.Copy(hash2, 0, key, 0, keySize / 8);
            Array.Copy(hash2, keySize / 8, iv, 0, IVSize / 8);
        }

        /// <summary>
        /// Configures the given cipher in place and returns the same object.
        /// </summary>
        RijndaelManaged CreateCipher(RijndaelManaged cipher)
        {
            cipher.Mode = Mode;
            cipher.BlockSize = BlockSize;
            cipher.KeySize = KeySize;
            // Key is assigned after KeySize because setting KeySize drops any key the algorithm
            // already holds.
            cipher.Key = key;
            cipher.IV = iv;

            return cipher;
        }

        public byte[] Encrypt(byte[] plaindata)
        {
            MemoryStream ms = null;
            CryptoStream cs = null;
            RijndaelManaged cipher = null;

            try
            {
                cipher = new RijndaelManaged();
                CreateCipher(cipher);

                encryptor = cipher.CreateEncryptor(key, iv);
                ms = new MemoryStream();
                cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);
                cs.Write(plaindata, 0, plaindata.Length);
                // FlushFinalBlock pads and writes the last block; without it the tail of the data
                // would be missing from the output.
                cs.FlushFinalBlock();
            }
            finally
            {
                if (cs != null)
                {
                    cs.Close();
                }
                if (ms != null)
                {
                    ms.Close();
                }
                if (cipher != null)
                {
                    cipher.Clear();
                }
            }
            // ToArray still returns the buffered bytes even though the MemoryStream was closed in
            // the finally block.
            return ms.ToArray();
        }

        public byte[] Decrypt(byte[] cipherdata)
        {
            MemoryStream ms = null;
            CryptoStream cs = null;
            RijndaelManaged cipher = null;

            try
            {
                cipher = new RijndaelManaged();
                CreateCipher(cipher);

                decryptor = cipher.CreateDecryptor(key, iv);
                ms = new MemoryStream(cipherdata);
                cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
                // Padding makes the ciphertext at least as long as the plaintext, so a buffer of
                // the ciphertext's length is always big enough.
                byte[] data = new byte[cipherdata.Length];
                int r = 0, n;
                // Reads until the stream returns 0, because a single Read may return fewer bytes
                // than requested.
                while ((n = cs.Read(data, r, data.Length - r)) > 0)
                    r += n;
                // Trims the buffer to the real plaintext length; a 20-byte plaintext encrypts to
                // 32 bytes, and here the 32-byte buffer is cut back to 20.
                Array.Resize(ref data, r);

                return data;
            }
            finally
            {
                if (cs != null)
                {
                    cs.Close();
                }
                if (ms != null)
                {
                    ms.Close();
                }
                if (cipher != null)
                {
                    cipher.Clear();
                }
            }
        }

        public byte[] EncryptString(string plaintext)
        {
            encryptstr = System.Text.Encoding.UTF8.GetBytes(plaintext);
            return Encrypt(encryptstr);
        }

        public string DecryptToString(byte[] cipherdata)
        {
            // Both null and empty input are reported as ArgumentNullException.
            if ((cipherdata == null) || (cipherdata.Length == 0))
                throw new ArgumentNullException("cipherdata");

            plainstr = System.Text.Encoding.UTF8.GetString(Decrypt(cipherdata));
            return plainstr;
        }

        private const int iVSize = 128;
        private const CipherMode ciphermode = CipherMode.CBC;
        private const int blockSize = 128;

        private int keySize;
        private byte[] key;
        private byte[] iv;
        private ICryptoTransform encryptor, decryptor;
    }
}
