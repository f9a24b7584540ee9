/*
 * Builds the "lc" URL parameter from a user name and password, using the base64 parameter type as
 * its base class.
 */
namespace IxtaVik
{
    public class DocuwareCredentialUrlParameter : DocuwareBase64UrlParameter
    {
        public DocuwareCredentialUrlParameter(string userName, string password)
            : base("lc", string.Format("User={0}" + "\\n" + "Pwd={1}", userName, password))
        {
        }
    }
}
