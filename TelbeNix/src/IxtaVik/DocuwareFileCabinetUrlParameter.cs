/*
 * Passes the file cabinet ID unchanged as the value of the "fc" URL parameter.
 */
namespace IxtaVik
{
    public class DocuwareFileCabinetUrlParameter : DocuwareUrlParameter
    {
        public DocuwareFileCabinetUrlParameter(string fileCabinetID)
            : base("fc", fileCabinetID)
        {
        }
    }
}
