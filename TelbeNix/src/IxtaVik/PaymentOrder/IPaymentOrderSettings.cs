using System.Text;

namespace IxtaVik.PaymentOrder
{
	/// <summary>
	/// Settings of one payment order file format: its order type, the file's default name and
	/// encoding, and whether the file can be sent to the bank.
	/// </summary>
	public interface IPaymentOrderSettings
	{
		bool Sendable { get; }

		bool SingleDate { get; }

		TzPaymentOrderType OrderType { get; }

		string DefaultFilePath { get; }

		TzReportType ReportType { get; }

		Encoding Encoding { get; }

		void ResetDefault();
	}
}
