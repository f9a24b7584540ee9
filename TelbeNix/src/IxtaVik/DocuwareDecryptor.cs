namespace IxtaVik
{
    /// <summary>
    /// Encrypts the parameters of a DocuWare link with the integration's passphrase (AES-256 CBC,
    /// AesCryptor), written as URL-safe Base64.
    /// </summary>
    public class DocuwareDecryptor : DocuwareUrlParameter
    {
        private readonly AesCryptor _cryptor;

        public DocuwareDecryptor(string passphrase)
            : base(string.Empty, string.Empty)
        {
            _cryptor = new AesCryptor(256, passphrase);
        }

        public string Encrypt(string value)
        {
            return ToUrlBase64(_cryptor.EncryptString(value ?? string.Empty));
        }
    }
}
