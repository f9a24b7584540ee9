/*
 * Settings for LSV receivables. The class implements the interface directly with fixed values: not
 * sendable, not single date, order type pmoLSVPlus, ASCII, "LSVFile.lsv" and report type
 * rtUNDEFINED. Only the payment type, the two IDs and the test flag can be changed. ResetDefault
 * leaves them untouched.
 */
using System.Text;
using PelriDor;
using System.Windows.Forms;

namespace IxtaVik.PaymentOrder
{
	public class ReceivablesOrderSettings_LSV : IPaymentOrderSettings
	{
		public ReceivablesOrderSettings_LSV()
		{
			// The literal 0 is the enum's zero value. Both IDs then start as empty strings rather
			// than null.
			this.PaymentType = 0;
			this.SenderID = string.Empty;
			this.CreatorID = string.Empty;
			IsTest = false;
		}

		public TzLSVPPaymentType PaymentType { get; set; }

		public string SenderID { get; set; }

		public string CreatorID { get; set; }

		public bool IsTest { get; set; }

		public bool Sendable
		{
			get { return false; }
		}

		public bool SingleDate
		{
			get { return false; }
		}

		public TzPaymentOrderType OrderType
		{
			get { return TzPaymentOrderType.pmoLSVPlus; }
		}

		public string DefaultFilePath
		{
			get { return "LSVFile.lsv"; }
		}

		public TzReportType ReportType
		{
			get { return TzReportType.rtUNDEFINED; }
		}

		public System.Text.Encoding Encoding
		{
			get { return Encoding.ASCII; }
		}

		public void ResetDefault()
		{
		}
    }
}
