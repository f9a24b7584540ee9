/*
 * Lists the client's confirmed manual debtor payments dated within the filter's inclusive dateFrom
 * to dateUntil range.
 */
using System;
using System.Data;
using TelbeNix;
using IxtaVik;

namespace JalraRex
{
	internal class TzReceivablesPaymentJournalReport : TzPaymentJournalBaseReport
	{
		#region Abstract
		protected override TzPersonRole PersonRole { get { return TzPersonRole.Debtor; } }
		internal override TzReportType Type { get { return TzReportType.ReceivablesPaymentJournal; } }

		protected override TzCommandError OnGetPaymentList(TzNetClient TZ_CI, ref DataTable dtPayment)
		{
			TzCommandError Result = TzCommandError.DBAccessError;

			TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.Payment);
			// The client and date criteria go into dbm first; the data view then adds its own
			// conditions through FillDBManager.
			dbm.Criteria.Add(TzPaymentFrnFilter.debFID, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);
			dbm.Criteria.Add(TzPaymentFrnFilter.docDate, TzSQLOperator.EqualOrAboveThen, (DateTime)FilterRow["dateFrom"], true);
			dbm.Criteria.Add(TzPaymentFrnFilter.docDate, TzSQLOperator.EqualOrBelowThen, (DateTime)FilterRow["dateUntil"], true);

			TzDBDataViewManager dbDataViewManager = null;

			// The view settings below are made before FillDBManager, the call that hands the
			// view's conditions to dbm.
			Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.ReceivablesManualPaymentsDVM, ref dbDataViewManager);
			if (Result != TzCommandError.None) return Result;

			(dbDataViewManager as TzReceivablesManualPaymentsDVManager).ResetPaymentType();
			(dbDataViewManager as TzReceivablesManualPaymentsDVManager).Confirmed.SingleValue = true;

			// The full field filters are set only after FillDBManager, just before the table is
			// filled.
			Result = dbDataViewManager.FillDBManager(dbm, false);
			if (Result != TzCommandError.None) return Result;

			dbm.FrnFlt = TzPaymentFrnFilter.All;
			dbm.SelFlt = TzPaymentFilter.All;

			Result = dbDataViewManager.FillDBTable(dbm, ref dtPayment);

			return Result;
		}
		#endregion
	}
}
