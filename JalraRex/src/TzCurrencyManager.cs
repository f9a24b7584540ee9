/*
 * Imports and exports currency rows for the tz_Currency table through the base table manager. When
 * a new or verified client has no incoming currency rows, a built-in default row is imported
 * instead, and Export falls back to that row when no client is set. OnCheckRow normalizes the ISO
 * label and zero rates. It then either resolves the profit and loss GL accounts at once or, when
 * not local, clears them and queues them as fix tags. OnFixRow turns those tags into the
 * ProfitAccount and LossAccount tables. PostImport writes the chosen default currency to the
 * client's defaults row and, during client verification, deletes the rows whose label was
 * rewritten.
 */
using System;
using JalraRex;
using IxtaVik;
using TelbeNix;
using System.Collections.Generic;

namespace JalraRex
{
	internal class TzCurrencyManager : TzTableManager
	{
		#region Properties
		//***************************** Properties *******************************
		//************************************************************************

		internal override IxtaVik.TzTable TableEnum
		{
			get { return IxtaVik.TzTable.tz_Currency; }
		}

		/// <summary>
		/// Builds a new row on every read, so callers cannot change a shared instance. Import uses
		/// it when a new or verified client has no input rows, and Export uses it when clientID is
		/// -1.
		/// </summary>
		public TzDataRow DefaultRow
		{
			get
			{
				TzDataRow deflt = new TzDataRow(TableEnum);
				// Its key 1, as the country's default row and the defaults' row without a client name it
				// (IsDefaultCurrencyFID 1), so a new client's import finds it as the client's currency.
				deflt[TzCurrencyFilter.CurrencyID].Value = 1;
				deflt[TzCurrencyFilter.tz_CurrencyClientFID].Value = 1;
				deflt[TzCurrencyFilter.tz_CurrencyISOLabel].Value = "CHF";
				deflt[TzCurrencyFilter.tz_CurrencyFullName].Value = "Suisse Francs";
				deflt[TzCurrencyFilter.tz_CurrencyShortName].Value = "SFr.";
				deflt[TzCurrencyFilter.tz_CurrencyBaseRate].Value = 1;
				deflt[TzCurrencyFilter.tz_CurrencyCurrentRate].Value = 1;
				return deflt;
			}
		}

		/// <summary>
		/// Maps an imported profit GL account value to the stored ID of the currency row that
		/// referenced it. OnFixRow fills it, and it is null until Init runs.
		/// </summary>
		internal TzImportHashtable ProfitAccounts
		{
			get { return hash_ProfitAccount; }
		}

		internal TzImportHashtable LossAccounts
		{
			get { return hash_LossAccount; }
		}


		#endregion

		/// <summary>
		/// Returns the recommended ISO label for a given label; OnCheckRow treats a null result as
		/// an unknown currency.
		/// </summary>
		TzISOFileConverter converter = new TzCurrencyFileConverter();

		/// <summary>
		/// Collects the IDs of rows whose ISO label OnCheckRow replaced during client verification;
		/// PostImport deletes these rows from tz_Currency.
		/// </summary>
		List<int> convertedIDs = new List<int>();

		#region Values

		private TzImportHashtable hash_ProfitAccount;
		private TzImportHashtable hash_LossAccount;

		#endregion

		#region Public Methods (Override)
		//************************* Public Methods *******************************
		//************************************************************************

		internal override void Init()
		{
			base.Init();
			// Set after base.Init(), so these flags keep their values whatever the base assigns.
			// The two hashtables are created anew on each Init, which drops earlier mappings.
			bulkInsert = true;
			isRemoveDuplicatedRows = true;
			hash_ProfitAccount = new TzImportHashtable();
			hash_LossAccount = new TzImportHashtable();
		}

		//************************************************************************

		internal override TzCommandError Import()
		{
			if ((parent.IsNewClient) || (parent.isClientVerify))
			{
				// The default row is used only when the input table is null or empty; with any
				// rows, the normal base import runs.
				if ((dt == null) || (dt.Rows.Count == 0))
				{
					return ImportRow(DefaultRow, false);
				}
			}
			return base.Import();
		}

		///<summary>Checks the current row's ISO label, rates and GL account fields and calls the method OnCheckRow of the base class</summary>
		///<param name="row">Current data row, that is going to be checked and included in the import table</param>
		///<returns>any error, that has been returned by the method OnCheckRow of the base class</returns>
		internal override TzCommandError OnCheckRow(TzDataRow row)
		{
			if (parent.controlMDISO)
			{
				// Upper-casing comes before the lookup because the comparison with the
				// recommendation below is case-sensitive, so a difference in case alone would
				// still count as a mismatch.
				row[TzCurrencyFilter.tz_CurrencyISOLabel].Value = row[TzCurrencyFilter.tz_CurrencyISOLabel].StringValue.ToUpper();
				TzCommandError error = TzCommandError.tzcmd_NoError;

				string recommendISO = converter.GetISOValue(row[TzCurrencyFilter.tz_CurrencyISOLabel].StringValue);

				if (recommendISO == null)
				{
					// An unknown label only adds a warning and the row goes on; the check stops
					// only if AddError itself returns an error.
					error = AddError(new TzWarningItem(TzCommandError.tzCurrencyWarning__WrokingUnknown, row));
					if (error != TzCommandError.tzcmd_NoError)
						return error;

				}
				else if (recommendISO != row[TzCurrencyFilter.tz_CurrencyISOLabel].StringValue)
				{

					//Sets Names for Error-report
					row[TzCurrencyFrnFilter.tz_CurrencyPrimeID].Value = row[TzCurrencyFilter.tz_CurrencyISOLabel].Value;

					// The original label was saved in tz_CurrencyPrimeID just above, so the
					// warning row built from this row carries both the old and the recommended
					// label.
					row[TzCurrencyFilter.tz_CurrencyISOLabel].Value = recommendISO;
					error = AddError(new TzWarningItem(TzCommandError.tzCurrencyWarning__WrokingKnown, new TzDataRow(row, false )));
					if (error != TzCommandError.tzcmd_NoError)
						return error;
					if (parent.isClientVerify)
					{
						convertedIDs.Add(row.ID);
					}
				}
			}

			// Only an exact zero is replaced, so a base rate of 0 becomes 1 while any other value,
			// negative ones included, passes through unchanged.
			if (row[TzCurrencyFilter.tz_CurrencyBaseRate].DecimalValue == decimal.Zero)
			{
				row[TzCurrencyFilter.tz_CurrencyBaseRate].Value = 1;
			}

			if (row[TzCurrencyFilter.tz_CurrencyCurrentRate].DecimalValue == decimal.Zero)
			{
				row[TzCurrencyFilter.tz_CurrencyCurrentRate].Value = 1;
			}

			// When local, each set GL account value (not -1) is mapped to its database ID right
			// away, and an unresolved value stops the row with tzcur_NotFoundGLAccountGUID.
			if (parent.IsLocal)
			{
				//** CurPrflYearID
				int profitAccountFID = row[TzCurrencyFilter.tz_CurrencyProfitGLAccountFID].IntValue;
				int curPrflGLAccountID = -1;

				if (profitAccountFID != -1)
				{
					if (parent.FindID(TzTable.tz_GLAccount, profitAccountFID, ref curPrflGLAccountID))
					{
						row[TzCurrencyFilter.tz_CurrencyProfitGLAccountFID].Value = curPrflGLAccountID;
					}
					else
					{
						return TzCommandError.tzcur_NotFoundGLAccountGUID;
					}
				}
				//***************

				//****** CurLossYearID
				int lossAccountFID = row[TzCurrencyFilter.tz_CurrencyLossGLAccountFID].IntValue;
				int curLossGLAccountID = -1;

				if (lossAccountFID != -1)
				{
					if (parent.FindID(TzTable.tz_GLAccount, lossAccountFID, ref curLossGLAccountID))
					{
						row[TzCurrencyFilter.tz_CurrencyLossGLAccountFID].Value = curLossGLAccountID;
					}
					else
					{
						return TzCommandError.tzcur_NotFoundGLAccountGUID;
					}
				}
				//****** CurLossYearID

			}
			else
			{
				//*********** If GLAccounts are not set
				if ((row[TzCurrencyFrnFilter.tz_CurrencyCodePlan].IntValue != -1) &&
					(row[TzCurrencyFilter.tz_CurrencyProfitGLAccountFID].IntValue == -1) &&
					(row[TzCurrencyFilter.tz_CurrencyLossGLAccountFID].IntValue == -1))
				{
					// The code plan value fills both accounts only when both are unset. For
					// example, code plan 3200 with profit and loss both -1 gives profit = loss =
					// 3200.
					row[TzCurrencyFilter.tz_CurrencyProfitGLAccountFID].Value = row[TzCurrencyFrnFilter.tz_CurrencyCodePlan].IntValue;
					row[TzCurrencyFilter.tz_CurrencyLossGLAccountFID].Value = row[TzCurrencyFrnFilter.tz_CurrencyCodePlan].IntValue;
				}
				//********** If GLAccounts are not set
				int profit = row[TzCurrencyFilter.tz_CurrencyProfitGLAccountFID].IntValue;
				int loss = row[TzCurrencyFilter.tz_CurrencyLossGLAccountFID].IntValue;
				// Only positive values are queued. Profit 3200 and loss -1 queue one tag; profit 0
				// and loss -1 queue none.
				if ((profit > 0) || (loss > 0))
				{
					AddFixTag(row, new FixTag { intData1 = profit, intData2 = loss });
				}
				// Both fields are stored as -1, so the account values survive only in the fix tag
				// that OnFixRow receives.
				row[TzCurrencyFilter.tz_CurrencyProfitGLAccountFID].Value = -1;
				row[TzCurrencyFilter.tz_CurrencyLossGLAccountFID].Value = -1;
			}

			return base.OnCheckRow(row);
		}
		//************************************************************************




		internal override void OnFixRow(FixTag tag)
		{
			// Each positive account value is keyed to the tag's dbID, which is the row's database
			// ID.
			if (tag.intData1 > 0)
			{
				hash_ProfitAccount.Add(tag.intData1, tag.dbID);
			}
			if (tag.intData2 > 0)
			{
				hash_LossAccount.Add(tag.intData2, tag.dbID);
			}
		}



		internal override TzCommandError PostImport()
		{
			TzCommandError error = TzCommandError.tzcmd_NoError;
			if (parent.IsNewClient || parent.isUpdateDefaults)
			{
				if (parent.defCurrencyFID == -1)
				{
					// When no default is set, the first value that enumeration of hashIDs yields
					// is taken; if hashIDs is empty, -1 stays and is written.
					foreach (int id in hashIDs.Values)
					{
						parent.defCurrencyFID = id;
						break;
					}
				}
				else
				{
					int id = -1;
					// The result of FindID is ignored, so id keeps whatever the call leaves in it,
					// -1 included, and that value replaces the default.
					parent.FindID(TzTable.tz_Currency, parent.defCurrencyFID, ref id, true);
					parent.defCurrencyFID = id;
				}
				// Writes the chosen default currency into the client's defaults row.
				dbm.Table = TzTable.IsDefault;
				dbm.DataRow[TzIsDefaultFilter.IsDefaultCurrencyFID].Value = parent.defCurrencyFID;
				dbm.UpdFlt = dbm.UpdFlt.Empty | TzIsDefaultFilter.IsDefaultCurrencyFID;
				dbm.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.tzEqual, parent.clientID, true);
				error = dbm.dbUpdate();
				if (error != TzCommandError.tzcmd_NoError)
				{
					return error;
				}
			}
			// The delete uses one IN-set criterion over all collected IDs and returns its result
			// directly.
			if ((convertedIDs.Count > 0) && (parent.isClientVerify))
			{
				dbm.Table = TzTable.tz_Currency;
				dbm.Criteria.Add(TzCurrencyFilter.CurrencyID, TzSQLOperator.tzInSet, convertedIDs, true);
				error = dbm.dbDelete();
				return error;
			}
			return error;
		}

		internal override TzCommandError Export()
		{
			if (parent.clientID == -1)
			{
				DS_OUT.Tables.Add(DefaultRow.ExportPrimaryToDataTable());
				return TzCommandError.tzcmd_NoError;
			}
			return base.Export();
		}
		//************************************************************************
		#endregion Public Methods (Override)
	}//TzCurrencyManager : TzTableManager
}
