/*
 * Settings for debit direct receivables. The class implements the interface directly, not through
 * the payables base, and every member returns a fixed value: not sendable, not single date, order
 * type pmoEurodebit, ASCII and "DebitDirectFile.dd". ResetDefault does nothing.
 */
using System.Text;
using PelriDor;

namespace IxtaVik.PaymentOrder
{
	public class ReceivablesOrderSettings_DebitDirect : IPaymentOrderSettings
	{
		public ReceivablesOrderSettings_DebitDirect()
		{
			SenderID = string.Empty;
		}

		public string SenderID { get; set; }

		public bool Sendable
		{
			get { return false; }
		}

		public bool SingleDate
		{
			get { return false;}
		}

		public TzPaymentOrderType OrderType
		{
			get { return TzPaymentOrderType.pmoEurodebit; }
		}

		public string DefaultFilePath
		{
			get { return "DebitDirectFile.dd"; }
		}

		public TzReportType ReportType { get { return TzReportType.rtUNDEFINED; } }

		public void ResetDefault()
		{
		}

		public System.Text.Encoding Encoding
		{
			get { return Encoding.ASCII; }
		}
	}
}
