/*
 * Settings for the EZAG payables format. The file is written in ASCII to "EZAGFile.ezag", with
 * report type rtEZAG and order type pmoEuropean. Unlike the base default, SingleDate is true.
 * Sendable stays false. UseIBAN is a plain field here, not a property.
 */
using System.Text;
using PelriDor;
using System.Windows.Forms;

namespace IxtaVik.PaymentOrder
{
	public class PayblesOrderSettings_EZAG : PayblesOrderSettings
	{
		public PayblesOrderSettings_EZAG()
		{
			FeeChargeType = TzEZAGFeeChargeType.SLEVsender;
		}

		public TzEZAGFeeChargeType FeeChargeType { get; set; }

		public bool UseIBAN = false;

		public override TzPaymentOrderType OrderType
		{
			get { return TzPaymentOrderType.pmoEuropean; }
		}

		public override TzReportType ReportType
		{
			get { return TzReportType.rtEZAG; }
		}
		
		protected override bool OnGetSingleDate()
		{
			return true;
		}

		protected override string OnGetDefaultFilePath()
		{
			return "EZAGFile.ezag";
		}

		protected override Encoding OnGetEncoding()
		{
			return Encoding.ASCII;
		}
	}
}
