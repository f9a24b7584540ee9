namespace IxtaVik
{
    /// <summary>
    /// One parameter of a DocuWare URL integration link, written as key=value with the value
    /// (as OnGetValue turns it) escaped for the URL.
    /// </summary>
    public class DocuwareUrlParameter
    {
        public DocuwareUrlParameter(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; private set; }
        public string Value { get; private set; }

        protected virtual string OnGetValue(string value)
        {
            return value;
        }

        public override string ToString()
        {
            return Key + "=" + System.Uri.EscapeDataString(OnGetValue(Value) ?? string.Empty);
        }

        /// <summary>
        /// URL-safe Base64: '+' and '/' become '-' and '_', the '=' padding is replaced by the
        /// number of padding characters.
        /// </summary>
        protected static string ToUrlBase64(byte[] data)
        {
            string text = System.Convert.ToBase64String(data);
            string trimmed = text.TrimEnd('=');
            return trimmed.Replace('+', '-').Replace('/', '_') + (text.Length - trimmed.Length);
        }
    }
}
