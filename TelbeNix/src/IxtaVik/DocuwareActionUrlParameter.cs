/*
 * Supplies the URL parameter "p", whose value is picked from the integrator action instead of the
 * string passed to the base class.
 */
namespace IxtaVik
{
    public class DocuwareActionUrlParameter : DocuwareUrlParameter
    {
        private TzDWIntegratorAction _action;

        public DocuwareActionUrlParameter(TzDWIntegratorAction action)
            : base("p", string.Empty)
        {
            _action = action;
        }

        /// <summary>
        /// The incoming value is ignored. DOWNLOAD and DOWNLOAD_AND_OPEN both give "D", and OPEN or
        /// any other action gives "V".
        /// </summary>
        protected override string OnGetValue(string value)
        {
            switch (_action)
            {
                case TzDWIntegratorAction.DOWNLOAD:
                    return "D";

                case TzDWIntegratorAction.DOWNLOAD_AND_OPEN:
                    return "D";

                case TzDWIntegratorAction.OPEN:
                    return "V";

                default:
                    return "V";
            }
        }
    }
}
