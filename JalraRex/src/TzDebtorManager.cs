using JalraRex;
using IxtaVik;
using TelbeNix;

namespace JalraRex
{
	/// <summary>
	/// Import handler for debtor rows. A row is rejected unless its party, optional currency,
	/// payment term and payment method all resolve to IDs of the target client.
	/// </summary>
	internal class TzDebtorManager : TzTableManager
	{
		private bool existPayTerms;

		#region Properties
		//***************************** Properties *******************************
		//************************************************************************

		internal override IxtaVik.TzTable TableEnum
		{
			get { return IxtaVik.TzTable.tz_Debtor; }
		}
		//************************************************************************
		#endregion Properties


		#region Public Methods (Override)
		//************************* Public Methods *******************************
		//************************************************************************

		internal override void Init()
		{
			// Set before base.Init() so the base initialisation already sees statistics as
			// enabled.
			withStatistics = true;
			base.Init();
			// Assigned after base.Init() so these values replace whatever the base sets.
			period = 5000;
			isRemoveDuplicatedRows = true;
		}


		///<summary>Calls the method PreImport() of the base class, then checks whether payment terms exist</summary>
		///<returns>any error, that has been returned by called methods</returns>
		internal override TzCommandError PreImport()
		{
			TzCommandError result = base.PreImport();
			if (result != TzCommandError.tzcmd_NoError)
			{
				return result;
			}
			// Reset on every import so a result from an earlier run is never reused.
			existPayTerms = false;
			TzBaseManager PayTermManager = parent.GetManager(TzTable.tz_PayTerm);
			// With no payment term manager registered, the flag stays false and every row is then
			// rejected in OnCheckRow.
			if (PayTermManager != null)
			{
				(PayTermManager as TzPayTermManager).ExistData(ref existPayTerms);
			}
			return result;
		}
		//************************************************************************

		///<summary>Sets the current row's Party, Currency, PayTerm and PayMethod fields and calls the method OnCheckRow() of the base class</summary>
		///<param name="row">Current data row, that is going to be checked and included in the import table</param>
		///<returns>any error, that has been returned by the method OnCheckRow of the base class</returns>
		internal override TzCommandError OnCheckRow(TzDataRow row)
		{
			// Debtors require payment terms. Without any, each row fails with tzpt_NoData before a
			// single lookup runs.
			if (existPayTerms == false)
			{
				return TzCommandError.tzpt_NoData;
			}
			int importedPartyFID = row[TzDebtorFilter.tz_DebtorPartyFID].IntValue;
			int partyID = -1;

			// partyID keeps the resolved party ID, because the default payment method search below
			// filters on it.
			if (parent.FindID(TzTable.tz_Party, importedPartyFID, ref partyID))
			{
				row[TzDebtorFilter.tz_DebtorPartyFID].Value = partyID;
			}
			else
			{
				return TzCommandError.tzdtt_NotFoundClientGUID;
			}

			// 0 counts as no currency, like -1, so it is never looked up.
			if (row[TzDebtorFilter.tz_DebtorDbCurrencyID].IntValue == 0)
			{
				row[TzDebtorFilter.tz_DebtorDbCurrencyID].Value = -1;
			}
			int tmpCurrFID = row[TzDebtorFilter.tz_DebtorDbCurrencyID].IntValue;

			if (tmpCurrFID != -1)
			{
				int currencyID = -1;
				if (parent.FindID(TzTable.tz_Currency, tmpCurrFID, ref currencyID))
				{
					row[TzDebtorFilter.tz_DebtorDbCurrencyID].Value = currencyID;
				}
				else
				{
					return TzCommandError.tzdtt_NotFoundCurrencyGUID;
				}
			}

			int tmptz_DebtorPaymentTermID = row[TzDebtorFilter.tz_DebtorDbPaymentTermID].IntValue;
			if (tmptz_DebtorPaymentTermID != -1)
			{
				int payTermID = -1;
				if (parent.FindID(TzTable.tz_PayTerm, tmptz_DebtorPaymentTermID, ref payTermID))
				{
					row[TzDebtorFilter.tz_DebtorDbPaymentTermID].Value = payTermID;
				}
				else
				{
					return TzCommandError.tzdtt_NotFoundPaymentTermGUID;
				}
			}
			else
			{
				// A missing payment term falls back to the client default instead of failing the
				// row.
				row[TzDebtorFilter.tz_DebtorDbPaymentTermID].Value = parent.defDebtorPaymentTermFID;
			}

			//**************** PayMethod
			int payMethodFID = row[TzDebtorFilter.tz_DebtorDbPayMethodFID].IntValue;
			int payMethodID = -1;
			// With no payment method given, the first pay method of kind tzpmk_ARDefault for the
			// resolved party is taken. If none exists, the row fails.
			if (payMethodFID == -1)
			{
				TzDataTable dataTable = null;
				TzCriteria criteria = new TzCriteria();
				criteria.Add(TzPayMethodFilter.tz_ClientFID, TzSQLOperator.tzEqual, partyID, true);
				criteria.Add(TzPayMethodFilter.tz_Kind, TzSQLOperator.tzEqual, (int)TzPayMethodKinds.tzpmk_ARDefault, true);
				TzCommandError error = parent.FindData(ref dataTable, TzTable.tz_PayMethod, TzPayMethodFrnFilter.tz_ID, criteria);
				if (error != TzCommandError.tzcmd_NoError)
				{
					return error;
				}
				if (dataTable.Rows.Count > 0)
				{
					payMethodID = dataTable.Rows[0].ID;
					row[TzDebtorFilter.tz_DebtorDbPayMethodFID].Value = payMethodID;
				}
				else
				{
					return TzCommandError.tzdtt_NotFoundPayMethodGUID;
				}
			}
			else
			{
				if (parent.FindID(TzTable.tz_PayMethod, payMethodFID, ref payMethodID))
				{
					row[TzDebtorFilter.tz_DebtorDbPayMethodFID].Value = payMethodID;
				}
				else
				{
					return TzCommandError.tzdtt_NotFoundPayMethodGUID;
				}
			}
			//**************** PayMethod

			return base.OnCheckRow(row);
		}



		/// <summary>
		/// Before the base error handling runs, empty e-mail and web fields of the row are filled
		/// from the party record so the error report can show them.
		/// </summary>
		internal override TzCommandError ErrorProcessing(TzDataRow row, TzCommandError error)
		{
			//*************** Extract data from tz_Party if it's null
			TzDataTable dataTable = null;
			dbm.Table = TzTable.tz_Party;
			dbm.SelFlt = dbm.SelFlt.Empty | TzPartyFilter.tz_Email | TzPartyFilter.tz_Web | TzPartyFilter.tz_EmailFrn | TzPartyFilter.tz_WebFrn;
			dbm.Criteria.Add(TzPartyFilter.tz_ID, TzSQLOperator.tzEqual, row[TzDebtorFilter.tz_DebtorPartyFID].IntValue, true);
			dbm.Criteria.Add(TzPartyFilter.tz_ClientFID, TzSQLOperator.tzEqual, parent.clientID, true);

			// Copies only when exactly one party row matches. Fields already set on the row are
			// kept.
			if (dbm.dbSelect(out dataTable) == TzCommandError.tzcmd_NoError && dataTable.Rows.Count == 1)
			{
				if (row[TzDebtorFrnFilter.tz_DebtorEmail].IsDefValue)
				{
					row[TzDebtorFrnFilter.tz_DebtorEmail].Value = dataTable.Rows[0][TzPartyFilter.tz_Email].Value;
				}

				if (row[TzDebtorFrnFilter.tz_DebtorWeb].IsDefValue)
				{
					row[TzDebtorFrnFilter.tz_DebtorWeb].Value = dataTable.Rows[0][TzPartyFilter.tz_Web].Value;
				}
			}
			//*************** Extract data from tz_Party if it's null
			return base.ErrorProcessing(row, error);
		}
		//************************************************************************
		#endregion Public Methods (Override)
	}//TzDebtorManager : TzTableManager
}
