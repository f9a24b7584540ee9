/*
 * Settings for the pain.008 XML receivables format. The class implements the interface directly
 * with fixed values: sendable, not single date, pmoXML_DD, "pain.008.xml" and report type
 * rtUNDEFINED. It writes UTF-8 without a byte order mark through its own static encoding.
 * ResetDefault does nothing, so the debtor instrument and charge bearer keep their values.
 */
using System.Text;
using PelriDor;
using System.Windows.Forms;
using ZALVILIX;

namespace IxtaVik.PaymentOrder
{
	public class ReceivablesOrderSettings_Pain008 : IPaymentOrderSettings
	{
		public ReceivablesOrderSettings_Pain008()
		{
			DebtorInstrument = DebtorInstrument.DDMain;
			ChargeBearer = ChargeBearerTypeCode.SLEV;
		}

		public bool Sendable
		{
			get { return true; }
		}

		public bool SingleDate
		{
			get { return false; }
		}

		public ChargeBearerTypeCode ChargeBearer { get; set; }

		public DebtorInstrument DebtorInstrument { get; set; }

		public TzPaymentOrderType OrderType { get { return TzPaymentOrderType.pmoXML_DD; } }
		

		public string DefaultFilePath
		{
			get { return "pain.008.xml"; }
		}

		public TzReportType ReportType
		{
			get { return TzReportType.rtUNDEFINED; }
		}

		static System.Text.Encoding utf8WithoutBom = new System.Text.UTF8Encoding(false);
		public System.Text.Encoding Encoding
		{
			get { return utf8WithoutBom; }
		}

		public void ResetDefault()
		{
		}
	}

}
