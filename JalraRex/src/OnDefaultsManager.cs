/*
 * Reads, saves and copies one client's default settings. GetDefaults selects the client's defaults
 * row and gathers its fourteen account IDs for OnAT.GetAccountTable. It then loads payment types
 * with the caller's language as parameter and adds payment types, defaults and the account table
 * to the response. SaveDefaults validates the input and updates the stored row for the caller's
 * client. CopyDefaults fills a data set from a source client's defaults, imports the non-empty
 * tables as a clone into the caller's client, and finishes by calling GetDefaults so the response
 * holds the copied result.
 */
using System;
using System.Collections.Generic;
using System.Data;

using IxtaVik;

namespace JalraRex
{
	public static class OnDefaultsManager
	{
		internal static IxtaVik.TzCommandError GetDefaults(TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError tzCommandError = IxtaVik.TzCommandError.Ok;

			IxtaVik.TzDBManager TZ_DBM = new TzDBManager(TZ_CI, false);

			IxtaVik.TzDataTable dtDefault = null;

			TZ_DBM.Table = IxtaVik.TzTable.IsDefault;

			TZ_DBM.SelFlt = TZ_DBM.SelFlt.All;

			TZ_DBM.Criteria.Add(IxtaVik.TzIsDefaultFilter.ClientGUID, IxtaVik.TzSQLOperator.Equal, TZ_CI.ClientID, true);

			tzCommandError = TZ_DBM.dbSelect(out dtDefault);
			if(tzCommandError != IxtaVik.TzCommandError.Ok)
			{
				return tzCommandError;
			}

			// One-column table of account IDs, one row per account field of the defaults, in fixed
			// order; only row 0 of dtDefault is read.
			DataTable dtAccount = new DataTable();
			dtAccount.Columns.Add("accountFID", typeof(System.Int32));

			DataRow TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.PurchaseAccFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.CashAccFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.CountfolioDeferredAccFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.CountfolioIncomingSlipAccFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.ClearingAccFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.BankAccFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.CounterPostingAccFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.VATAccFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.PartialPaymentAccFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.SalesAccFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.Acc2NonDeductibleVAT1InputFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.Acc2NonDeductibleVAT2InputFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.Acc2AdditionalExpenseVAT1InputFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			TZ_NewRow = dtAccount.NewRow();
			TZ_NewRow["accountFID"] = (dtDefault.Rows[0][IxtaVik.TzIsDefaultFilter.Acc2AdditionalExpenseVAT2InputFID]).IntValue;
			dtAccount.Rows.Add(TZ_NewRow);

			DataTable dtTextAccount = null;
			// dtTextAccount is passed by ref, and whatever it holds afterwards is added to the
			// response at the end.
			tzCommandError = OnAT.GetAccountTable( TZ_CI, dtAccount, false, ref dtTextAccount);
			if (tzCommandError != IxtaVik.TzCommandError.Ok)
			{
				return tzCommandError;
			}

			DataTable dtPaymentType = null;

			// The same manager is reused for payment types by switching table and filters; the
			// only foreign filter is the localised language, whose parameter is the caller's
			// LocLanguageID.
			TZ_DBM.Table = IxtaVik.TzTable.PaymentType;

			TZ_DBM.SelFlt = TZ_DBM.SelFlt.All; // gesamte Tabelle

			TZ_DBM.FrnFlt = TZ_DBM.FrnFlt.Empty | IxtaVik.TzPayTypeFrnFilter.LocLanguageID;

			TZ_DBM.SetParam(TzFieldParam.LanguageID, TZ_CI.LocLanguageID);

			tzCommandError = TZ_DBM.dbSelect(out dtPaymentType);
			if(tzCommandError != IxtaVik.TzCommandError.Ok)
			{
				return tzCommandError;
			}

			TZ_CI.AddOutTable(dtPaymentType,null,true);

			TZ_CI.AddOutTable(dtDefault);

			TZ_CI.AddOutTable(dtTextAccount,null,true);
			return tzCommandError;
		}

		internal static IxtaVik.TzCommandError SaveDefaults(TzNetClient TZ_CI)
		{
			// The checked columns are every defaults column except ClientGUID, which comes from
			// the caller rather than from the input.
			IxtaVik.TzCommandError TZ_CE = TzDataManager.CheckInputValues(TZ_CI, TzTable.IsDefault, 1, new TzFilter(typeof(TzIsDefaultFilter)).All ^ TzIsDefaultFilter.ClientGUID);
			if(TZ_CE != TzCommandError.Ok)
			{
				return TZ_CE;
			}

			DataTable TZ_Table = TZ_CI.GetDataTableIn(TzTable.IsDefault);

			IxtaVik.TzDBManager TZ_DBM = new TzDBManager(TZ_CI, false);
			TZ_DBM.Table = TzTable.IsDefault;
			TZ_DBM.UpdFlt = TZ_DBM.UpdFlt.All;
			// ClientGUID and ExcludedSettings are left out of the update, so their stored values
			// stay as they are.
			TZ_DBM.UpdFlt = TZ_DBM.UpdFlt ^ TzIsDefaultFilter.ClientGUID ^ TzIsDefaultFilter.ExcludedSettings;
			// Only the first input row is imported, and the update targets the caller's client
			// row.
			TZ_DBM.DataRow.Import(TZ_Table.Rows[0]);
			TZ_DBM.Criteria.Add(
				TzIsDefaultFilter.ClientGUID,
				TzSQLOperator.Equal,
				TZ_CI.ClientID,
				true
			);


			TZ_CE = TZ_DBM.dbUpdate();
			if(TZ_CE != TzCommandError.Ok)
			{
				return TZ_CE;
			}

			return TzCommandError.Ok;
		}

		internal static IxtaVik.TzCommandError CopyDefaults(TzNetClient TZ_CI)
		{
			IxtaVik.TzCommandError tzCommandError = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "DefaultsSettings", 1, new object[] { "sourceClientGuid", "System.Guid" });

			if (tzCommandError != IxtaVik.TzCommandError.Ok)
			{
				return tzCommandError;
			}

			// Only the first row's source GUID is used; the target of the copy is the caller's
			// ClientGUID.
			Guid sourceClientID = (Guid)TZ_CI.ds_in.Tables["DefaultsSettings"].Rows[0]["sourceClientGuid"];

			using (DataSet ds = new DataSet())
			{
				var manager = new TzDefaultsManager(TZ_CI);

				tzCommandError = manager.PrepareDefaults(sourceClientID, TZ_CI.ClientGUID, ds);
				if (tzCommandError != TzCommandError.Ok)
				{
					return tzCommandError;
				}

				var tables = TzFilter.EmptyFilter;
				var importedTables = new List<string>();
				// Tables that PrepareDefaults left empty are skipped; each available table whose
				// name matches a non-empty data set table adds its flag to the import set.
				// Example: if ds holds table A with 5 rows and table B with 0 rows, only A's flag
				// is set.
				foreach (DataTable dataTable in ds.Tables)
				{
					if (dataTable.Rows.Count > 0)
						importedTables.Add(dataTable.TableName);
				}
				foreach (TzTable table in TzDataManager.AvaliableTableFilter)
				{
					if (importedTables.Contains(TzTableProvider.Instance.GetTableName(table)))
						tables |= table;
				}
				
				// The import runs without validation and without user data, and writes into the
				// caller's client.
				var tzDataManager = new TzDataManager(TZ_CI, false)
				{
					withValidation = false,
					withUserData = false,
					clientID = TZ_CI.ClientID
				};
				tzCommandError = tzDataManager.Import(TzImportKind.Clone, tables, ds, false);
				if (tzCommandError != TzCommandError.Ok)
				{
					return tzCommandError;
				}
			}

			// After a successful import the response is built by GetDefaults, which reads the
			// caller's defaults as they now stand.
			return GetDefaults(TZ_CI);
		}
	}
}
