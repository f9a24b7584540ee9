using Obbenix.EPC21708;

namespace ZALVILIX
{
	public abstract partial class pain_001_001Manager : XmlDocumentManager
	{
		/// <summary>
		/// Writes the sending software into the initiating party's contact details (name and version),
		/// as the Swiss guidelines ask for.
		/// </summary>
		protected virtual void OnSetHeader(IParty client)
		{
			this.Document.CstmrCdtTrfInitn.GrpHdr.InitgPty.CtctDtls.Nm = SoftwareName;
			this.Document.CstmrCdtTrfInitn.GrpHdr.InitgPty.CtctDtls.Othr = SepaTextConverter.SepaConvert(SoftwareVersion);
		}

		/// <summary>
		/// Hook for a new payment block before AddPayment fills it; the result replaces it.
		/// </summary>
		protected virtual dynamic OnCreatePaymentInstruction(dynamic instruction)
		{
			return instruction;
		}
	}
}
