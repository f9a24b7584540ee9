/*
 * Builds the "q" URL parameter from a query string, using the base64 parameter type as its base
 * class.
 */
namespace IxtaVik
{
    public class DocuwareQueryUrlParameter : DocuwareBase64UrlParameter
    {
        public DocuwareQueryUrlParameter(string query)
            : base("q", query)
        {
        }
    }
}
