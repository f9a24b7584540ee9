using System;
using System.Data;
using IxtaVik;

namespace JalraRex
{
  partial class OnAT : JalraRex.TransactionCommon
  {
		#region bllOnSaveTemplate

		/// <summary>
		/// BLL speichert ein Template
		/// </summary>
		/// <param name="TZ_CI">client data</param>
		/// <returns>state code</returns>
		internal static TzCommandError bllOnSaveTemplate(TzNetClient TZ_CI)
		{
			TzCommandError aError = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Template", 1,
				"templateID", "System.Guid",
				"transactionTypeFID", "System.Int32",
				"code", "System.String", 22,
				"description", "System.String", 128);
			if (aError != TzCommandError.Ok) return aError;
			aError = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "TemplateRecord", -1,
				"sessionIndex", "System.Int32",
				"orderID", "System.Int32",
				"controlID", "System.Int32",
				"controlValue", "System.String", 128,
				"actionID", "System.Int32");
			if (aError != TzCommandError.Ok) return aError;
			string aTableName = TzTableProvider.Instance.GetTableName(TzTable.Template);
			TzDataRow aTemplate = new TzDataRow(TZ_CI.ds_in.Tables[aTableName].Rows[0]);

			aTemplate[TzTemplateFilter.Fkey_Client].Value = TZ_CI.ClientID;

			DataTable aDataTable = null;
			TzDBManager aDBManager = new TzDBManager(TZ_CI, aTemplate);
			aDBManager.SelFlt = aDBManager.SelFlt.All;
			//Create or alter
			if (aTemplate.PKey.GuidValue == Guid.Empty)
			{
				if (!TZ_CI.Access(TzAccessArea.Template, TzAccessMethod.Insert))
					return TzCommandError.NoAccess;
				aError = aDBManager.dbInsert(out aDataTable);
				if (aError != TzCommandError.Ok) return aError;
			}
			else
			{
				if (!TZ_CI.Access(TzAccessArea.Template, TzAccessMethod.Alter))
					return TzCommandError.NoAccess;
				aDBManager.UpdFlt = aDBManager.UpdFlt.Empty | TzTemplateFilter.description | TzTemplateFilter.transactionTypeFID;
				aDBManager.Criteria.Add(TzTemplateFilter.templateID, TzSQLOperator.Equal, aTemplate.PKey.GuidValue, true);
				aError = aDBManager.dbUpdate(out aDataTable);
				if (aError != TzCommandError.Ok) return aError;
				//delete...
				aDBManager.Table = TzTable.TemplateRecord;
				aDBManager.Criteria.Add(TzTemplateRecordFilter.Fkey_Template, TzSQLOperator.Equal, aTemplate.PKey.GuidValue, true);
				aError = aDBManager.dbDelete();
				if (aError != TzCommandError.Ok) return aError;
			}
			DataTable aRecordTable = TZ_CI.ds_in.Tables["TemplateRecord"];
			foreach (DataRow aRow in aRecordTable.Rows)
			{
				DataTable aResult = null;
				TzDataRow aInfo = new TzDataRow(TzTable.TemplateRecord);
				aInfo.Import(aRow);
				aInfo[TzTemplateRecordFilter.Fkey_Template].Value = aTemplate.PKey.GuidValue;
				aDBManager.Table = TzTable.TemplateRecord;
				aDBManager.DataRow = aInfo;
				aError = aDBManager.dbInsert(out aResult);
				if (aError != TzCommandError.Ok) return aError;
			}
			//Sätze lesen und an Client schicken
			aDBManager.Table = TzTable.TemplateRecord;
			aDBManager.SelFlt = aDBManager.SelFlt.All;
			aDBManager.Criteria.Add(TzTemplateRecordFilter.Fkey_Template, TzSQLOperator.Equal,
				aTemplate.PKey.GuidValue, true);
			aError = aDBManager.dbSelect(out aRecordTable);
			if (aError != TzCommandError.Ok) return aError;
			//Zusammenschnüren
			TZ_CI.AddOutTable(aRecordTable);
			TZ_CI.AddOutTable(aDataTable);
			//Versenden
			aError = TZ_CI.SendTemplates();
			return aError;
		}

		#endregion

		#region bllOnDeleteTemplate

		/// <summary>
		/// BLL löscht ein Template
		/// </summary>
		/// <param name="TZ_CI">client data</param>
		/// <returns>state code</returns>
		internal static TzCommandError bllOnDeleteTemplate(TzNetClient TZ_CI)
		{
			TzCommandError aError = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Template", 1,
				"templateID", "System.Guid");
			if (aError != TzCommandError.Ok) return aError;
			if (!TZ_CI.Access(TzAccessArea.Template, TzAccessMethod.Delete))
				return TzCommandError.NoAccess;

			string aTableName = TzTableProvider.Instance.GetTableName(TzTable.Template);
			DataTable aDataTable = TZ_CI.ds_in.Tables[aTableName];
			TzDataRow aTemplate = new TzDataRow(aDataTable.Rows[0]);

			TzDBManager aDBManager = new TzDBManager(TZ_CI, aTemplate);

			aDBManager.Criteria.Add(TzTemplateFilter.templateID, TzSQLOperator.Equal, aTemplate.PKey.GuidValue, true);
			aError = aDBManager.dbDelete();
			if (aError != TzCommandError.Ok) return aError;
			aDBManager.Table = TzTable.TemplateRecord;
			aDBManager.Criteria.Add(TzTemplateRecordFilter.Fkey_Template, TzSQLOperator.Equal, aTemplate.PKey.GuidValue, true);
			aError = aDBManager.dbDelete();
			if (aError != TzCommandError.Ok) return aError;
			//Template für den XML-Update verschicken...
			TZ_CI.AddOutTable(aDataTable.Copy());
			aError = TZ_CI.SendTemplates();
			return aError;
		}

		#endregion

		#region bllReverseTransaction
		/// <summary>
		/// BLL erzeugt die Gegenbuchung zur gegebenen Buchung und zu den optional gegebenen Filterwerten
		/// </summary>
		/// <param name="TZ_CI">client data</param>
		/// <returns>state code</returns>
		internal static TzCommandError bllReverseTransaction(TzNetClient TZ_CI)
		{
			TzCommandError aError = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Transaction", -1,
				"transactionID", "System.Guid");
			if (aError != TzCommandError.Ok) return aError;
			aError = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "ReverseFilter", 1,
				"swapDebit", "System.Boolean",
				"useCustomText", "System.Boolean",
				"customText", "System.String", -1,
				"docGroup", "System.String", -1);
			if (aError != TzCommandError.Ok) return aError;

			TzDBManager aDBManager = new TzDBManager(TZ_CI, false);
			DataTable aTransactionTable = TZ_CI.ds_in.Tables["Transaction"];
			DataRow aFilterRow = TZ_CI.ds_in.Tables["ReverseFilter"].Rows[0];

			bool aSwapDebit = (bool)aFilterRow["swapDebit"];
			bool aUseCustomText = (bool)aFilterRow["useCustomText"];
			string aCustomText = (string)aFilterRow["customText"];
			string aDocGroup = (string)aFilterRow["docGroup"];

			DataTable aVATConvertionTable = null;
			if (SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "VATConvertion", -1,
				"originalID", "System.Int32",
				"convertionID", "System.Int32") == TzCommandError.Ok)
			{
				aVATConvertionTable = TZ_CI.ds_in.Tables["VATConvertion"];
			}

			DataTable aTransactionResultTable = null;
			aDBManager.Table = TzTable.Transaction;
			aDBManager.SelFlt = aDBManager.SelFlt.All;
			aDBManager.FrnFlt = aDBManager.FrnFlt.Empty | TzTransactionFrnFilter.isConfirmed;
			aDBManager.Criteria.Add(TzTransactionFilter.transactionID, TzSQLOperator.InList, SQLTransaction.TableColumnToArray(aTransactionTable,
				"transactionID"), true);
			aDBManager.Criteria.Add(TzTransactionFilter.Fkey_FiscalYear, TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
			aError = aDBManager.dbSelect(out aTransactionResultTable);
			if (aError != TzCommandError.Ok) return aError;
			aTransactionResultTable.Columns.Add("warningDocDate", typeof(bool));

			DataTable aPostingResultTable = null;
			aDBManager.Table = TzTable.Posting;
			aDBManager.SelFlt = aDBManager.SelFlt.All;
			aDBManager.Criteria.Add(TzPostingFilter.Fkey_Transaction, TzSQLOperator.InList,
				SQLTransaction.TableColumnToArray(aTransactionResultTable, "transactionID"), true);
			aError = aDBManager.dbSelect(out aPostingResultTable);
			if (aError != TzCommandError.Ok) return aError;

			TzTransactionDataRow aTransaction = new TzTransactionDataRow();
			TzPostingDataRow aPosting = new TzPostingDataRow();
			DataTable aClonedPostingTable = aPostingResultTable.Clone();
			DataTable aClonedTransactionTable = aTransactionResultTable.Clone();
			TzDataTable aTransactionLinkTable = new TzDataTable(TzTable.TransactionLink);
			TzDataTable aFiscalYearTable = null;
			aDBManager.Table = TzTable.FiscalYear;
			aDBManager.SelFlt = aDBManager.SelFlt.Empty | TzFiscalYearFilter.WorkingYear;
			aDBManager.Criteria.Add(TzFiscalYearFilter.Fkey_Client, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			aDBManager.Order.Add(TzFiscalYearFilter.WorkingYear, System.Windows.Forms.SortOrder.Descending);
			aError = aDBManager.dbSelect(out aFiscalYearTable);
			if (aError != TzCommandError.Ok) return aError;

			System.Collections.Hashtable aTransactionsByGuid = new System.Collections.Hashtable();
			foreach (DataRow aRow in aTransactionTable.Rows)
			{
				TzDataRow aRow2 = new TzDataRow(aRow);
				aTransactionsByGuid.Add(aRow2.Guid, aRow2);
			}

			DateTime aFirstDate = DateTime.MinValue;
			foreach (DataRow aRow in aTransactionResultTable.Rows)
			{
				TzDataRow aRow2 = new TzDataRow(aRow);
				if (aFirstDate == DateTime.MinValue) aFirstDate = (DateTime)aRow["docDate"];
				if (aFirstDate != (DateTime)aRow["docDate"])
					return TzCommandError.MixFailed;
			}
			//ein neuer SaveTransaction-Vorgang
			TzErrorProtocol aErrorProtocol = new TzErrorProtocol(TzTable.Transaction);
			TzDataManager aDataManager = new TzDataManager(TZ_CI, true);
			foreach (DataRow aRow in aTransactionResultTable.Rows)
			{
				aTransaction.Import(aRow);
				TzDataRow aTransRef = new TzTransactionLinkDataRow();
				aTransRef[TzTransactionLinkFilter.Fkey_Transaction].Value = aTransaction.Guid;

				if (aTransaction[TzTransactionFilter.Fkey_DebitAccount].IntValue != 2 && aTransaction[TzTransactionFilter.Fkey_DebitAccount].IntValue != 1)
				{
					aErrorProtocol.Add(new TzErrorItem(TzCommandError.ReverseFirstDebitAccount, aTransaction));
					return TzCommandError.ReverseFirstDebitAccount;
				}

				TzDataRow aRow2 = (TzDataRow)aTransactionsByGuid[aTransaction.Guid];
				aTransaction.Guid = System.Guid.NewGuid();
				aTransaction[TzTransactionFilter.docDate].Value = aTransaction[TzTransactionFilter.docDate].DateValue.AddDays(1);
				aTransaction[TzTransactionFilter.enumGroup].Value = aDocGroup;
				aTransaction[TzTransactionFilter.Fkey_ReversedTransaction].Value = aRow2[TzTransactionFilter.Fkey_ReversedTransaction].IntValue;
				aTransaction[TzTransactionFrnFilter.isConfirmed].Value = aRow2[TzTransactionFrnFilter.isConfirmed].IntValue;
				aRow["warningDocDate"] = aTransaction[TzTransactionFrnFilter.isReported].Value = aRow2[TzTransactionFrnFilter.isReported].Value;

				//Dialogdaten sind nun vollständig, und können geprüft werden.
				aError = TransactionRowProcessing(TZ_CI, aTransaction, null, null);
				if (aError != TzCommandError.Ok) return aError;

				//Sätze lesen
				foreach (DataRow aRow1 in aPostingResultTable.Select("transactionFID = '" + aRow2.Guid + "'"))
				{
					if ((bool)aRow1["isInvisible"])
					{
						aErrorProtocol.Add(new TzErrorItem(TzCommandError.TransactionRecordInvalid, aTransaction));
						return TzCommandError.TransactionRecordInvalid;
					}

					aPosting.Import(aRow1);
					aPosting[TzPostingFilter.Fkey_Transaction].Value = aTransaction.PKey.Value;
					aPosting[TzPostingFilter.reversedDebit].Value = true;
					//Die Eingaben an der Dialogmaske drehen!
					if (aSwapDebit)
					{
						//Soll und Haben drehen sich um
						aPosting[TzPostingFilter.isDebit].Value = !aPosting[TzPostingFilter.isDebit].BooleanValue;
					}
					else
					{
						//Quantity
						aPosting[TzPostingFilter.quantity].Value = -aPosting[TzPostingFilter.quantity].DecimalValue;
						//Netto von Sollbetrag von quantity des Satzes (posting)
						aPosting[TzPostingFilter.sourceNetCurrencyAmount].Value = -aPosting[TzPostingFilter.sourceNetCurrencyAmount].DecimalValue;
						//Hauswährung
						aPosting[TzPostingFilter.localNetAmount].Value = -aPosting[TzPostingFilter.localNetAmount].DecimalValue;
						//Mehrwert
						aPosting[TzPostingFilter.localGrossAmount].Value = -aPosting[TzPostingFilter.localGrossAmount].DecimalValue;
					}
					//Buchungstext
					if (aUseCustomText)
					{
						aPosting[TzPostingFilter.customText].Value = aCustomText;
					}

					//Mehrwertsteuerart abhängig von pairedVAT austauschen.
					aDBManager.Table = TzTable.Posting;
					aDBManager.UpdFlt = aDBManager.UpdFlt.Empty | TzPostingFilter.reversedDebit;
					aDBManager.DataRow[TzPostingFilter.reversedDebit].Value = true;
					aDBManager.Criteria.Add(TzPostingFilter.ID, TzSQLOperator.Equal, aPosting.PKey.IntValue, true);
					aError = aDBManager.dbUpdate();
					if (aError != TzCommandError.Ok) return aError;

					if (aVATConvertionTable != null && aPosting[TzPostingFilter.Fkey_VAT].IntValue != -1)
					{
						DataRow[] aRowArray = aVATConvertionTable.Select(string.Format("originalID = {0}", aPosting[TzPostingFilter.Fkey_VAT].IntValue));
						if (aRowArray.Length > 0)
						{
							aPosting[TzPostingFilter.Fkey_VAT].Value = aRowArray[0]["convertionID"];
						}
					}

					aPosting.ExportToDataRow(aRow1);
					aClonedPostingTable.ImportRow(aRow1);
				}

				//TransactionLink einfügen.***********************************************
				aTransRef[TzTransactionLinkFilter.ReversedTransaction].Value = aTransaction.Guid;
				aTransactionLinkTable.Rows.Add(aTransRef);

				//Liste vervollständigen
				aTransaction.ExportToDataRow(aRow);
				aClonedTransactionTable.ImportRow(aRow);
			}

			if (aErrorProtocol.Count > 0)
			{
				TZ_CI.ds_out.Tables.Add(aErrorProtocol.ToDataTable());
				return TzCommandError.TransactionReverseWarning;
			}

			DataSet aImportDataSet = new DataSet();
			aImportDataSet.Tables.Add(aClonedTransactionTable);
			aImportDataSet.Tables.Add(aClonedPostingTable);
			aImportDataSet.Tables.Add(aTransactionLinkTable.Export());

			aError = aDataManager.Import(TzImportKind.Book, TzFilter.EmptyFilter | TzTable.Transaction, aImportDataSet, false);
			if (aError != TzCommandError.Ok) return aError;

			aImportDataSet.Dispose();
			aImportDataSet = null;
			return TzCommandError.Ok;
		}

		/// <summary>
		/// BLL liest die reversen Buchungen ab dem Vorjahr aus
		/// </summary>
		/// <param name="TZ_CI">client data</param>
		/// <returns>state code</returns>
		internal static TzCommandError bllGetReversedTransaction(TzNetClient TZ_CI)
		{
			TzCommandError aError = TzCommandError.Program;
			//Daten vom Server holen
			TzDBDataViewManager aDataViewManager = null;
			aError = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.NotReversed, ref aDataViewManager);
			if (aError != TzCommandError.Ok) return aError;

			//accountTo in mehrere Abfragen aufteilen, da sonst enorm viele Datensätze nachgelesen werden.
			TzDBManager aDBManager = new TzDBManager(TZ_CI, TzTable.Posting);
			aError = aDataViewManager.FillDBManager(aDBManager, false);
			if (aError != TzCommandError.Ok) return aError;
			aDBManager.Criteria.Add(TzPostingFrnFilter.Fkey_FiscalYear, TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
			aDBManager.Criteria.GroupOperator(TzSQLGroupOperator.And);
			aDBManager.Criteria.BeginGroup();
			aDBManager.Criteria.Add(TzPostingFrnFilter.accountTo, TzSQLOperator.Equal, 2, true);
			aDBManager.Criteria.GroupOperator(TzSQLGroupOperator.Or);
			aDBManager.Criteria.Add(TzPostingFrnFilter.accountTo, TzSQLOperator.Equal, 1, true);
			aDBManager.Criteria.EndGroup();
			aDBManager.Criteria.GroupOperator(TzSQLGroupOperator.And);
			aDBManager.Criteria.Add(TzPostingFilter.reversedDebit, TzSQLOperator.Equal, 0, true);
			aDBManager.Criteria.Add(TzPostingFrnFilter.isExportCostCtr, TzSQLOperator.Equal, false, true);

			DataTable aResult = null;
			aDBManager.SelFlt = aDBManager.SelFlt.Empty | TzPostingFilter.Fkey_Transaction;
			aDBManager.FrnFlt = aDBManager.FrnFlt.Empty;
			//Reset
			aDBManager.Order.Reset();
			//Select
			aError = aDBManager.dbSelectDistinct(out aResult);
			if (aError != TzCommandError.Ok)
				return aError;

			//Ergebnis in ReferenceInfo abstellen.
			DataTable aRefInfoTable = TZ_CI.ds_out.Tables.Add("ReferenceInfo");
			aRefInfoTable.Columns.Add("selectionResult", typeof(int));
			aRefInfoTable.Columns.Add("reverseSelectionCount", typeof(int));
			DataRow aRefInfoRow = aRefInfoTable.NewRow();
			aRefInfoTable.Rows.Add(aRefInfoRow);
			aRefInfoRow["selectionResult"] = aResult.Rows.Count;
			aRefInfoRow["reverseSelectionCount"] = TzServer.Settings.ReverseSelectionCount;

			//TransactionID's für den Buchungen, welche reversiert werden.
			//Auswahl auf die ersten Row einschränken
			System.Collections.ArrayList aArrayList = new System.Collections.ArrayList();
			for (int i = 0; i < TzServer.Settings.ReverseSelectionCount && i < aResult.Rows.Count; i++)
			{
				aArrayList.Add(aResult.Rows[i]["transactionFID"]);
			}
			if (aArrayList.Count == 0)
				aArrayList.Add(Guid.Empty);

			aError = aDataViewManager.FillDBManager(aDBManager, false);
			if (aError != TzCommandError.Ok) return aError;
			aDBManager.Criteria.Reset();
			aDBManager.Criteria.Add(TzPostingFilter.Fkey_Transaction, TzSQLOperator.InList, aArrayList, true);
			aError = aDBManager.dbSelect(out aResult);
			if (aError != TzCommandError.Ok) return aError;

			//Prüfen ob alle Docdate gleich sind
			DateTime aFirstDate = DateTime.MinValue;
			foreach (DataRow aRow in aResult.Rows)
			{
				if (aFirstDate == DateTime.MinValue) aFirstDate = (DateTime)aRow["docDate"];
				if (aFirstDate != (DateTime)aRow["docDate"])
					return TzCommandError.MixFailed;
			}

			//Testen ob die Mwst-Periode geöffnet ist
			DateTime aFirstMonth = System.DateTime.Now;
			DateTime aLastMonth = System.DateTime.Now;
			aError = SQLTransaction.GetDates(TZ_CI, ref aFirstMonth, ref aLastMonth);
			if (aError != TzCommandError.Ok) return aError;

			DataTable aNumRangeResultTable = null;
			if (aLastMonth.Date == aFirstDate.Date)
			{//letzte Mwst-Periode ist gleich dem Vorjahr
				//can Next year be selected?
				if (TZ_CI.NextFiscalYearID != -1 && TZ_CI.NextFiscalYearID != TZ_CI.FiscalYearID)
				{
					aDBManager.Table = TzTable.NumRange;
					aDBManager.SelFlt = aDBManager.SelFlt.All;
					aDBManager.FrnFlt = aDBManager.FrnFlt.Empty | TzNumRangeFrnFilter.isLocked;
					aDBManager.Criteria.Add(TzNumRangeFilter.Fkey_FiscalYear, TzSQLOperator.Equal, TZ_CI.NextFiscalYearID, true);
					aError = aDBManager.dbSelect(out aNumRangeResultTable);
					if (aError != TzCommandError.Ok) return aError;
				}
				else
					return TzCommandError.DenyVATLockedPeriod;
			}
			else
			{
				//VATNextPeriod senden
				aDBManager.Table = TzTable.NumRange;
				aDBManager.SelFlt = aDBManager.SelFlt.All;
				aDBManager.FrnFlt = aDBManager.FrnFlt.Empty | TzNumRangeFrnFilter.isLocked;
				aDBManager.Criteria.Add(TzNumRangeFilter.Fkey_FiscalYear, TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
				aError = aDBManager.dbSelect(out aNumRangeResultTable);
				if (aError != TzCommandError.Ok) return aError;
			}

			//ReportDaten holen
			DataTable aReportResultTable = null;
			aError = TzReportsManager.SelectReportList(true, aDBManager, TzReportGroup.Transaction,
				new TzReportType[] { TzReportType.ReverseTransaction },
				TZ_CI.ClientID, TZ_CI.FiscalYearID, TZ_CI.VatPeriodID, TZ_CI.RepLanguageID,
				TzReportHelper.GetNotAllowedGroups(TZ_CI), TzReportHelper.GetNotAllowedTypes(TZ_CI),
				ref aReportResultTable);
			if (aError != TzCommandError.Ok) return aError;
			//Letzte Periode holen
			TzDataTable aLastVATPeriodTable = null;
			aDBManager.Table = TzTable.VATPeriod;
			aDBManager.SelFlt = aDBManager.SelFlt.Empty | TzVATPeriodFilter.ID;
			aDBManager.Criteria.Add(TzVATPeriodFilter.startDate, TzSQLOperator.Equal, aFirstDate.AddDays(1).Date, true);
			aDBManager.Criteria.Add(TzVATPeriodFilter.Fkey_Client, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			aError = aDBManager.dbSelect(out aLastVATPeriodTable);
			if (aError != TzCommandError.Ok) return aError;
			if (aLastVATPeriodTable.Rows.Count > 0)
			{
				DataTable aVATNextPeriodResultTable = null;
				aDBManager.Table = TzTable.VAT;
				aDBManager.SelFlt = aDBManager.SelFlt.Empty | TzVATFilter.accountCostCtr | TzVATFilter.accountTransaction | TzVATFilter.accountVAT;
				aDBManager.Criteria.Add(TzVATFrnFilter.Fkey_VATPeriod, TzSQLOperator.Equal, aLastVATPeriodTable.Rows[0].ID, true);
				aError = aDBManager.dbSelect(out aVATNextPeriodResultTable);
				if (aError != TzCommandError.Ok) return aError;
				aVATNextPeriodResultTable.TableName = "VATNextPeriod";
				TZ_CI.AddOutTable(aVATNextPeriodResultTable);
			}

			//Übernahme in Results, um an den Client zu senden.
			TZ_CI.AddOutTable(aReportResultTable);
			TZ_CI.AddOutTable(aResult);
			TZ_CI.AddOutTable(aNumRangeResultTable);

			return aError;
		}
		#endregion

	}
}
