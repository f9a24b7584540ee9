using System;
using System.Globalization;
using System.Linq;
using ZALVILIX;

namespace IxtaVik
{
	/// <summary>
	/// The ids a payment order sends to the bank and reads back from its status reports: the
	/// message id is "number-date" of the order, a position (payment information) adds
	/// "-position", a transaction (end-to-end id) adds "-transaction" to that.
	/// </summary>
	public static class TzPaymentOrderHelper
	{
		private const string DateFormat = "yyyyMMddHHmmss";

		public static string GetOrderID(int orderNum, DateTime orderDate)
		{
			return orderNum.ToString(CultureInfo.InvariantCulture) + "-" + orderDate.ToString(DateFormat, CultureInfo.InvariantCulture);
		}

		public static string GetOrderID(TzDataRow order)
		{
			return GetOrderID(order[TzPaymentOrderFilter.Number].IntValue, order[TzPaymentOrderFilter.Date].DateTimeValue);
		}

		public static string GetOrderDetailID(int orderNum, DateTime orderDate, int paymentNum)
		{
			return GetOrderID(orderNum, orderDate) + "-" + paymentNum.ToString(CultureInfo.InvariantCulture);
		}

		public static string GetOrderDetailID(TzDataRow order, TzDataRow detail)
		{
			return GetOrderDetailID(order[TzPaymentOrderFilter.Number].IntValue, order[TzPaymentOrderFilter.Date].DateTimeValue, detail[TzPaymentOrderDetailFilter.PositionNumber].IntValue);
		}

		public static string GetOrderTransactionID(int orderNum, DateTime orderDate, int paymentNum, int transactionNum)
		{
			return GetOrderDetailID(orderNum, orderDate, paymentNum) + "-" + transactionNum.ToString(CultureInfo.InvariantCulture);
		}

		public static string GetOrderTransactionID(TzDataRow order, TzDataRow detail, TzDataRow transaction)
		{
			return GetOrderTransactionID(order[TzPaymentOrderFilter.Number].IntValue, order[TzPaymentOrderFilter.Date].DateTimeValue,
				detail[TzPaymentOrderDetailFilter.PositionNumber].IntValue, transaction[TzPaymentOrderTransactionFilter.PositionNumber].IntValue);
		}

		/// <summary>Number and date of the order a message id names; false for an id of another form.</summary>
		public static bool ExtractOrderNumAndDate(string orderID, out int orderNum, out DateTime orderDate)
		{
			int paymentNum, transactionNum;
			ExtractOrderParams(orderID, out orderNum, out orderDate, out paymentNum, out transactionNum);
			return orderNum != -1;
		}

		/// <summary>
		/// Splits an order, position or transaction id into its parts; a part the id does not
		/// hold, or can not be read, is -1 (the date DateTime.MinValue).
		/// </summary>
		public static void ExtractOrderParams(string id, out int orderNum, out DateTime orderDate, out int paymentNum, out int transactionNum)
		{
			orderNum = paymentNum = transactionNum = -1;
			orderDate = DateTime.MinValue;
			string[] parts = (id ?? string.Empty).Trim().Split('-');
			if (parts.Length < 2 || parts.Length > 4
				|| !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out orderNum)
				|| !DateTime.TryParseExact(parts[1], DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out orderDate))
			{
				orderNum = -1;
				orderDate = DateTime.MinValue;
				return;
			}
			if (parts.Length > 2 && !int.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out paymentNum))
				paymentNum = -1;
			if (parts.Length > 3 && !int.TryParse(parts[3], NumberStyles.None, CultureInfo.InvariantCulture, out transactionNum))
				transactionNum = -1;
		}

		/// <summary>
		/// A direct debit collects the invoice in the currency of the creditor's account: the
		/// invoice currency must be that of the account; postal direct debits (with or without ESR
		/// reference) collect only CHF and EUR.
		/// </summary>
		public static TzCommandError CheckDDPayment(string bankCurrency, string invoiceCurrency, DDPaymentOrderType orderType)
		{
			string invoice = (invoiceCurrency ?? string.Empty).Trim().ToUpperInvariant();
			if (invoice != (bankCurrency ?? string.Empty).Trim().ToUpperInvariant())
				return TzCommandError.InvalidCurrency;
			if ((orderType == DDPaymentOrderType.Postal || orderType == DDPaymentOrderType.ESR9_31) && invoice != "CHF" && invoice != "EUR")
				return TzCommandError.FCCurrencyNotAllowedForPaymentMethod;
			return TzCommandError.Succeeded;
		}

		/// <summary>
		/// A rejection holds for everything below it: a report that rejects the whole message
		/// rejects all its payments, a rejected payment all its transactions, whatever state
		/// they carry themselves.
		/// </summary>
		public static void FixStates(pain_002_001Manager manager)
		{
			bool groupRejected = manager.GroupInformation.GlobalGrpSts == TransactionStatusCode.Rejected;
			for (int i = 0; i < manager.PaymentsInformation.Count; i++)
			{
				IOriginalPaymentInformation payment = manager.PaymentsInformation[i];
				bool rejected = groupRejected || payment.PmtInfSts == TransactionStatusCode.Rejected;
				if (!rejected || (payment.PmtInfSts == TransactionStatusCode.Rejected && payment.TxInfAndSts.All(t => t.TxSts == TransactionStatusCode.Rejected)))
					continue;
				OriginalPaymentInformation fixedPayment = new OriginalPaymentInformation() { OrgnlPmtInfId = payment.OrgnlPmtInfId, PmtInfSts = TransactionStatusCode.Rejected, StatusReason = payment.StatusReason ?? manager.GroupInformation.StatusReason };
				foreach (IPaymentDetailInformation transaction in payment.TxInfAndSts)
					fixedPayment.TxInfAndSts.Add(new PaymentDetailInformation() { OrgnlEndToEndId = transaction.OrgnlEndToEndId, TxSts = TransactionStatusCode.Rejected, StatusReason = transaction.StatusReason ?? fixedPayment.StatusReason });
				manager.PaymentsInformation[i] = fixedPayment;
			}
		}
	}
}
