/*
 * Settings for the DTA payables format. The file is written in ASCII to "DTAFile.dta", with report
 * type rtDTA and order type pmoAmerikan. Sendable and SingleDate keep the base default of false.
 * The constructor starts both IDs as empty strings rather than null and sets the fee charge type
 * to B.
 */
using System.Text;
using PelriDor;
using System.Windows.Forms;

namespace IxtaVik.PaymentOrder
{
	public class PayblesOrderSettings_DTA : PayblesOrderSettings
	{
		public PayblesOrderSettings_DTA()
		{
			SenderID = string.Empty;
			CreatorID = string.Empty;
			FeeChargeType = TzDTAFeeChargeType.B;
			UseIBAN = false;
		}

		public string SenderID { get; set; }

		public string CreatorID { get; set; }

		public TzDTAFeeChargeType FeeChargeType { get; set; }

		public bool UseIBAN { get; set; }


		public override TzPaymentOrderType OrderType
		{
			get { return TzPaymentOrderType.pmoAmerikan; }
		}

		public override TzReportType ReportType
		{
			get { return TzReportType.rtDTA; }
		}
		
		protected override string OnGetDefaultFilePath()
		{
			return "DTAFile.dta";
		}

		protected override Encoding OnGetEncoding()
		{
			return Encoding.ASCII;
		}
	}

}
