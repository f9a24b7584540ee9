/*
 * Reports the client's debtor payment-run payments. It reads them through the receivables
 * payment-run data view, limited to payments whose ChangerFiscalID matches the current fiscal
 * year.
 */
using System.Data;
using TelbeNix;
using IxtaVik;

namespace JalraRex
{
	internal class TzReceivablesPaymentRunReport : TzPaymentBaseReport
	{
		#region Abstract
		protected override TzPersonRole PersonRole { get { return TzPersonRole.Debtor; } }
		protected override TzPaymentTransactionType PaymentTransactionType { get { return TzPaymentTransactionType.DebtorPaymentRun; } }
		internal override TzReportType Type { get { return TzReportType.ReceivablesPaymentRun; } }

		protected override TzCommandError OnGetPaymentList(TzNetClient TZ_CI, ref DataTable dtPayment)
		{
			TzCommandError Result = TzCommandError.DBAccessError;

			TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.Payment);
			// This fiscal-year criterion is set before the data view adds its own conditions
			// through FillDBManager.
			dbm.Criteria.Add(TzPaymentFrnFilter.ChangerFiscalID, TzSQLOperator.EqualTo, TZ_CI.FiscalYearID, true);

			TzDBDataViewManager dbv = null;

			Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.ReceivablesPaymentRunDVM, ref dbv);
			if (Result != TzCommandError.None) return Result;

			// Any failure from the view is returned without reading a table.
			Result = dbv.FillDBManager(dbm, false);
			if (Result != TzCommandError.None) return Result;

			dbm.FrnFlt = TzPaymentFrnFilter.All;
			dbm.SelFlt = TzPaymentFilter.All;

			Result = dbv.FillDBTable(dbm, ref dtPayment);

			return Result;
		}
		#endregion
	}
}
