/*
 * Settings for the pain.001 XML payables format. The file is written in UTF-8 without a byte order
 * mark to "pain.001.xml", and the order type is pmoXML_PAY. ReportType is not overridden, so it
 * stays rtUNDEFINED. Sendable is true. Resetting to defaults clears only the express flag. Batch
 * booking, account type and charge bearer keep whatever values they have at the time.
 */
using System.Text;
using PelriDor;
using System.Windows.Forms;
using ZALVILIX;

namespace IxtaVik.PaymentOrder
{
	public class PayblesOrderSettings_Pain001 : PayblesOrderSettings
	{
		public PayblesOrderSettings_Pain001()
		{
			IsBatchBooking = true;
			IsExpressPayment = false;
			CashAccountType = CashAccountType.CACC;
			ChargeBearer = ChargeBearerTypeCode.SLEV;
		}


		public bool IsBatchBooking { get; set; }

		public bool IsExpressPayment { get; set; }

		public CashAccountType CashAccountType { get; set; }

		public ChargeBearerTypeCode ChargeBearer { get; set; }

		public override TzPaymentOrderType OrderType { get { return TzPaymentOrderType.pmoXML_PAY; } }

		/// <summary>
		/// UTF8Encoding(false) writes no byte order mark at the start of the XML file. One static
		/// instance is shared by every settings object of this type.
		/// </summary>
		static System.Text.Encoding utf8WithoutBom = new System.Text.UTF8Encoding(false);
		protected override Encoding OnGetEncoding()
		{
			return utf8WithoutBom;
		}

		protected override string OnGetDefaultFilePath()
		{
			return "pain.001.xml";
		}

		public override void OnResetDefault()
		{
			base.OnResetDefault();
			this.IsExpressPayment = false;
		}

		protected override bool OnGetSendable()
		{
			return true;
		}
	}
}
