/*
 * A URL parameter whose value is encrypted with a passphrase when it is read. The default key is
 * "ep".
 */
namespace IxtaVik
{
    public class DocuwareEncrytedUrlParameter : DocuwareUrlParameter
    {
        private DocuwareDecryptor _cryptor;

        public DocuwareEncrytedUrlParameter(string key, string value, string passphrase)
            :base(key, value)
        {
            // Creates the cryptor once here, so every later value read uses the same passphrase.
            _cryptor = new DocuwareDecryptor(passphrase);
        }

        public DocuwareEncrytedUrlParameter(string value, string passphrase)
            : this("ep", value, passphrase)
        {
        }

        /// <summary>
        /// Returns the encrypted value instead of the plain one.
        /// </summary>
        protected override string OnGetValue(string value)
        {
            return _cryptor.Encrypt(value);
        }
    }
}
