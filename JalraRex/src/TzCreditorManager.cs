using JalraRex;
using IxtaVik;
using TelbeNix;

namespace JalraRex
{
	/// <summary>
	/// Import handler for creditor rows. A row is rejected unless its party, optional currency,
	/// payment term and payment method all resolve to IDs of the target client.
	/// </summary>
	internal class TzCreditorManager : TzTableManager
	{
		private bool existPayTerms;

		#region Properties
		//***************************** Properties *******************************
		//************************************************************************

		internal override IxtaVik.TzTable TableEnum
		{
			get { return IxtaVik.TzTable.tz_Creditor; }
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
		//************************************************************************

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
			// Creditors require payment terms. Without any, each row fails with tzpt_NoData before
			// a single lookup runs.
			if (existPayTerms == false)
			{
				return TzCommandError.tzpt_NoData;
			}
			int importedPartyFID = row[TzCreditorFilter.tz_CreditorPartyFID].IntValue;
			int partyID = -1;

			// partyID keeps the resolved party ID, because the default payment method search below
			// filters on it.
			if (parent.FindID(TzTable.tz_Party, importedPartyFID, ref partyID))
			{
				row[TzCreditorFilter.tz_CreditorPartyFID].Value = partyID;
			}
			else
			{
				return TzCommandError.tzcrt_NotFoundClientGUID;
			}

			int tmpCurrFID = row[TzCreditorFilter.tz_CreditorCurrencyFID].IntValue;

			// -1 means no currency was given, and the field then stays -1.
			if (tmpCurrFID != -1)
			{
				int currencyID = -1;
				if (parent.FindID(TzTable.tz_Currency, tmpCurrFID, ref currencyID))
				{
					row[TzCreditorFilter.tz_CreditorCurrencyFID].Value = currencyID;
				}
				else
				{
					return TzCommandError.tzcrt_NotFoundCurrencyGUID;
				}
			}

			int tmptz_CreditorPaymentTermFID = row[TzCreditorFilter.tz_CreditorPaymentTermFID].IntValue;
			if (tmptz_CreditorPaymentTermFID != -1)
			{
				int payTermID = -1;
				if (parent.FindID(TzTable.tz_PayTerm, tmptz_CreditorPaymentTermFID, ref payTermID))
				{
					row[TzCreditorFilter.tz_CreditorPaymentTermFID].Value = payTermID;
				}
				else
				{
					return TzCommandError.tzcrt_NotFoundPaymentTermGUID;
				}
			}
			else
			{
				// A missing payment term falls back to the client default instead of failing the
				// row.
				row[TzCreditorFilter.tz_CreditorPaymentTermFID].Value = parent.defCreditorPaymentTermFID;
			}

			//**************** PayMethod
			int payMethodFID = row[TzCreditorFilter.tz_CreditorPayMethodFID].IntValue;
			int payMethodID = -1;
			// With no payment method given, the first pay method of kind tzpmk_APDefault for the
			// resolved party is taken. If none exists, the row fails.
			if (payMethodFID == -1)
			{
				TzDataTable dataTable = null;
				TzCriteria criteria = new TzCriteria();
				criteria.Add(TzPayMethodFilter.tz_ClientFID, TzSQLOperator.tzEqual, partyID, true);
				criteria.Add(TzPayMethodFilter.tz_Kind, TzSQLOperator.tzEqual, (int)TzPayMethodKinds.tzpmk_APDefault, true);
				TzCommandError error = parent.FindData(ref dataTable, TzTable.tz_PayMethod, TzPayMethodFrnFilter.tz_ID, criteria);
				if (error != TzCommandError.tzcmd_NoError)
				{
					return error;
				}
				if (dataTable.Rows.Count > 0)
				{
					payMethodID = dataTable.Rows[0].ID;
					row[TzCreditorFilter.tz_CreditorPayMethodFID].Value = payMethodID;
				}
				else
				{
					return TzCommandError.tzcrt_NotFoundPayMethodGUID;
				}
			}
			else
			{
				if (parent.FindID(TzTable.tz_PayMethod, payMethodFID, ref payMethodID))
				{
					row[TzCreditorFilter.tz_CreditorPayMethodFID].Value = payMethodID;
				}
				else
				{
					return TzCommandError.tzcrt_NotFoundPayMethodGUID;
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
			dbm.Criteria.Add(TzPartyFilter.tz_ID, TzSQLOperator.tzEqual, row[TzCreditorFilter.tz_CreditorPartyFID].IntValue, true);
			dbm.Criteria.Add(TzPartyFilter.tz_ClientFID, TzSQLOperator.tzEqual, parent.clientID, true);

			// Copies only when exactly one party row matches. Fields already set on the row are
			// kept.
			if (dbm.dbSelect(out dataTable) == TzCommandError.tzcmd_NoError && dataTable.Rows.Count == 1)

			{
				if (row[TzCreditorFrnFilter.tz_CreditorEmail].IsDefValue)
				{
					row[TzCreditorFrnFilter.tz_CreditorEmail].Value = dataTable.Rows[0][TzPartyFilter.tz_Email].Value;
				}

				if (row[TzCreditorFrnFilter.tz_CreditorWeb].IsDefValue)
				{
					row[TzCreditorFrnFilter.tz_CreditorWeb].Value = dataTable.Rows[0][TzPartyFilter.tz_Web].Value;
				}
			}
			//*************** Extract data from tz_Party if it's null
			return base.ErrorProcessing(row, error);
		}

		#endregion Public Methods (Override)
	}//TzCreditorManager : TzTableManager
}
