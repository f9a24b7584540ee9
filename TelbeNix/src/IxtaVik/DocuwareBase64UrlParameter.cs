namespace IxtaVik
{
    /// <summary>
    /// A parameter whose value travels as URL-safe Base64 of its UTF-8 text.
    /// </summary>
    public class DocuwareBase64UrlParameter : DocuwareUrlParameter
    {
        public DocuwareBase64UrlParameter(string key, string value)
            : base(key, value)
        {
        }

        protected override string OnGetValue(string value)
        {
            return ToUrlBase64(System.Text.Encoding.UTF8.GetBytes(value ?? string.Empty));
        }
    }
}
