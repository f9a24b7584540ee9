using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using IxtaVik;


namespace JalraRex
{
	/// <summary>
	/// TzReportCalculator è una classe per l'elaborazione dei dati restituiti dalla stored procedure dedicata a list&label
	///     - l'utilizzo di questa classe è stato implementato per la stampa report sbilancio e Iva su liquidazione dove si necessita solo dei totali avere/dare dei conti e/o condizioni iva
	///     - associa la label Movimenti dare e i relativi campi ai movimenti di Addebito
	///     - associa la label Movimenti avere e i relativi campi ai movimenti di Accredito
	///     - tutto cio restituito su un DataTable con test CF
	/// </summary>
	internal static class TzReportCalculator
	{
		#region Internal Methods

		#region CalculateRecap Methods

		/// <summary>
		/// Calcolo dei totali DARE/AVERE :
		/// - di ogni conto (account recap)
		/// - di ogni aliquota iva (vat recap)
		/// - di ogni valuta (currency recap)
		/// </summary>
		/// <param name="TZ_CI">interfaccia di connessione verso il server</param>
		/// <param name="relID">ID associato al record elaborato **mettere a *</param>
		/// <param name="dtPositng">tabella input di TzPosting.List</param>
		/// <param name="dtAccountRecap">tabella in uscita con i dati account recap</param>
		/// <param name="dtCurrencyRecap">tabella in uscita con i dati currency recap</param>
		/// <param name="dtVATRecap">tabella in uscita con i dati vat recap</param>
		/// <returns>TzCommandError.NO_ERROR se tutto ok altrimente un tuo valore dell'enum TzCommandError</returns>
		internal static TzCommandError CalculateRecapitualtion(TzNetClient TZ_CI,
															   object relID,
															   DataTable dtPositng,
															   out DataTable dtAccountRecap,
															   out DataTable dtCurrencyRecap,
															   out DataTable dtVATRecap)
		{
			TzCommandError err = TzCommandError.NO_ERROR;

			// Account Recap
			DataTable dt = new DataTable("AccountRecap");
			dt.Columns.Add("accountID", typeof(int));
			dt.Columns.Add("relID", relID.GetType());
			dt.Columns.Add("accountCode", typeof(string));
			dt.Columns.Add("accountName", typeof(string));
			dt.Columns.Add("currencyCode", typeof(string));
			dt.Columns.Add("accountType", typeof(int));
			dt.Columns.Add("debitAmount", typeof(decimal));
			dt.Columns.Add("debitAmountFC", typeof(decimal));
			dt.Columns.Add("debitCount", typeof(int));
			dt.Columns.Add("creditAmount", typeof(decimal));
			dt.Columns.Add("creditAmountFC", typeof(decimal));
			dt.Columns.Add("creditCount", typeof(int));
			dtAccountRecap = dt.Clone();

			// Vat Recap
			DataTable dtVAT = new DataTable("VATRecap");
			dtVAT.Columns.Add("vatID", typeof(int));
			dtVAT.Columns.Add("relID", relID.GetType());
			dtVAT.Columns.Add("vatCode", typeof(string));
			dtVAT.Columns.Add("netAmount", typeof(decimal));
			dtVAT.Columns.Add("vatAmount", typeof(decimal));
			dtVAT.Columns.Add("grossAmount", typeof(decimal));
			dtVATRecap = dtVAT.Clone();

			// Currency Recap
			DataTable dtCurr = new DataTable("CurrencyRecap");
			dtCurr.Columns.Add("currencyID", typeof(int));
			dtCurr.Columns.Add("relID", relID.GetType());
			dtCurr.Columns.Add("currencyCode", typeof(string));
			dtCurr.Columns.Add("debitAmount", typeof(decimal));
			dtCurr.Columns.Add("debitAmountFC", typeof(decimal));
			dtCurr.Columns.Add("creditAmount", typeof(decimal));
			dtCurr.Columns.Add("creditAmountFC", typeof(decimal));
			dtCurrencyRecap = dtCurr.Clone();

			Hashtable htAccount = new Hashtable();
			Hashtable htVAT = new Hashtable();

			foreach (DataRow posting in dtPositng.Rows)
			{
				// Write-off postings are left out of every recap, both account and VAT.
				if ((int)posting["postingTypeFID"] != (int)TzPostingType.Write_Off)
				{
					DataRow rowAcc;

					// Account
					rowAcc = GetAccountRow(relID, htAccount, dt, (int)posting["accountFID"]);
					if (rowAcc != null)
					{
						if ((bool)posting["isDebit"])
						{
							rowAcc["debitAmount"] = (decimal)rowAcc["debitAmount"] + (decimal)posting["amount"];
							rowAcc["debitAmountFC"] = (decimal)rowAcc["debitAmountFC"] + (decimal)posting["fcAmount"];
							rowAcc["debitCount"] = (int)rowAcc["debitCount"] + 1;
						}
						else
						{
							rowAcc["creditAmount"] = (decimal)rowAcc["creditAmount"] + (decimal)posting["amount"];
							rowAcc["creditAmountFC"] = (decimal)rowAcc["creditAmountFC"] + (decimal)posting["fcAmount"];
							rowAcc["creditCount"] = (int)rowAcc["creditCount"] + 1;
						}
					}

					// Vat
					rowAcc = GetAccountRow(relID, htAccount, dt, (int)posting["vatAccountFID"]);
					if (rowAcc != null)
					{
						if ((bool)posting["isDebit"])
						{
							rowAcc["debitAmount"] = (decimal)rowAcc["debitAmount"] + (decimal)posting["vatAmount"];
							rowAcc["debitAmountFC"] = (decimal)rowAcc["debitAmountFC"] + (decimal)posting["vatFcAmount"];
							rowAcc["debitCount"] = (int)rowAcc["debitCount"] + 1;
						}
						else
						{
							rowAcc["creditAmount"] = (decimal)rowAcc["creditAmount"] + (decimal)posting["vatAmount"];
							rowAcc["creditAmountFC"] = (decimal)rowAcc["creditAmountFC"] + (decimal)posting["vatFcAmount"];
							rowAcc["creditCount"] = (int)rowAcc["creditCount"] + 1;
						}
					}

					// VAT
					if ((int)posting["vatFID"] != -1)
					{
						DataRow rowVAT = null;

						if (htVAT.Contains((int)posting["vatFID"]))
						{
							rowVAT = htVAT[(int)posting["vatFID"]] as DataRow;
						}
						else
						{
							rowVAT = dtVAT.NewRow();
							dtVAT.Rows.Add(rowVAT);

							htVAT.Add((int)posting["vatFID"], rowVAT);
							rowVAT["vatID"] = posting["vatFID"];
							rowVAT["relID"] = relID;
							rowVAT["vatCode"] = posting["vatCode"];
							rowVAT["netAmount"] = 0;
							rowVAT["vatAmount"] = 0;
							rowVAT["grossAmount"] = 0;
						}
						decimal netAmount = (decimal)posting["amount"];
						decimal vatAmount = (decimal)posting["vatAmount"];
						decimal grossAmount = netAmount + vatAmount;
						// When the net and VAT amounts sit on the same account, the gross figure
						// is taken as the VAT amount alone rather than net plus VAT.
						if ((int)posting["accountFID"] == (int)posting["vatAccountFID"])
						{
							grossAmount = vatAmount;
						}
						// A negative invoice amount, such as a credit note, flips the sign of net,
						// VAT and gross. For example, net 100 and VAT 22 are recorded as -100, -22
						// and -122.
						if (!Convert.IsDBNull(posting["invoiceAmount"]))
						{
							if ((decimal)posting["invoiceAmount"] < 0)
							{
								netAmount = -netAmount;
								vatAmount = -vatAmount;
								grossAmount = -grossAmount;
							}
						}
						rowVAT["netAmount"] = (decimal)rowVAT["netAmount"] + netAmount;
						rowVAT["vatAmount"] = (decimal)rowVAT["vatAmount"] + vatAmount;
						rowVAT["grossAmount"] = (decimal)rowVAT["grossAmount"] + grossAmount;
					}
				}
			}

			if (dt.Rows.Count > 0)
			{
				// Update account
				Hashtable htCurrInTable = new Hashtable();
				DataTable resTable = null;
				TzDBManager manager = new TzDBManager(TZ_CI, false);
				manager.Table = TzTable.Account;
				manager.SelFlt = manager.SelFlt.Empty | TzAccountFilter.ID | TzAccountFilter.Name | TzAccountFilter.AccTypeID;
				manager.FrnFlt = manager.FrnFlt.Empty | TzAccountFrnFilter.Code | TzAccountFrnFilter.CurrencyCode | TzAccountFrnFilter.CurrencyID;
				manager.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.IN, SQLTransaction.TableColumnToArray(dt, "accountID"));

				err = manager.dbSelect(out resTable);
				if (err != TzCommandError.NO_ERROR)
				{
					return err;
				}

				foreach (DataRow row in resTable.Rows)
				{
					DataRow currRow = null;
					// The select used the ids collected in htAccount, so every row that comes back
					// has an entry there.
					DataRow rowAcc = htAccount[(int)row["accountID"]] as DataRow;
					rowAcc["accountCode"] = row["code"];
					rowAcc["currencyCode"] = row["currencyCode"];
					rowAcc["accountName"] = row["name"];
					rowAcc["accountType"] = row["accTypeFID"];

					// The currency recap is built from the finished account totals, so this must
					// run after the posting loop. Accounts that share a currency are added
					// together.
					if (htCurrInTable.Contains((int)row["currencyFID"]))
					{
						currRow = htCurrInTable[(int)row["currencyFID"]] as DataRow;
					}
					else
					{
						currRow = dtCurr.NewRow();
						dtCurr.Rows.Add(currRow);
						currRow["currencyCode"] = row["currencyCode"];
						currRow["currencyID"] = row["currencyFID"];
						currRow["relID"] = relID;
						currRow["debitAmount"] = 0;
						currRow["debitAmountFC"] = 0;
						currRow["creditAmount"] = 0;
						currRow["creditAmountFC"] = 0;
						htCurrInTable.Add((int)row["currencyFID"], currRow);
					}

					currRow["debitAmount"] = (decimal)currRow["debitAmount"] + (decimal)rowAcc["debitAmount"];
					currRow["debitAmountFC"] = (decimal)currRow["debitAmountFC"] + (decimal)rowAcc["debitAmountFC"];
					currRow["creditAmount"] = (decimal)currRow["creditAmount"] + (decimal)rowAcc["creditAmount"];
					currRow["creditAmountFC"] = (decimal)currRow["creditAmountFC"] + (decimal)rowAcc["creditAmountFC"];
				}
			}

			//Per bindsource
			foreach (DataRow row in dt.Select("", "accountCode"))
			{
				dtAccountRecap.ImportRow(row);
			}

			foreach (DataRow row in dtCurr.Select("", "currencyCode"))
			{
				dtCurrencyRecap.ImportRow(row);
			}

			foreach (DataRow row in dtVAT.Select("", "vatCode"))
			{
				dtVATRecap.ImportRow(row);
			}

			return TzCommandError.NO_ERROR;
		}

		private static DataRow GetAccountRow(object relID, Hashtable htAccount, DataTable dtAccount, int accountID)
		{
			// -1 means no account, so the posting side is skipped. A new row is created on first
			// sight, and the hashtable keeps exactly one row per account.
			if (accountID == -1) return null;

			if (htAccount.Contains((int)accountID))
			{
				return htAccount[accountID] as DataRow;
			}
			else
			{
				DataRow dr = dtAccount.NewRow();

				dr["accountID"] = accountID;
				dr["relID"] = relID;
				dr["debitAmount"] = 0;
				dr["debitAmountFC"] = 0;
				dr["debitCount"] = 0;
				dr["creditAmount"] = 0;
				dr["creditAmountFC"] = 0;
				dr["creditCount"] = 0;

				htAccount.Add(accountID, dr);
				dtAccount.Rows.Add(dr);

				return dr;
			}
		}

		#endregion CalculateRecap Methods

		#region CalculateBalance Methods

		/// <summary>
		/// Calcola il saldo dei conti indicati per l'esercizio del periodo passato
		/// </summary>
		/// <param name="TZ_CI">interfaccia di connessione verso il server</param>
		/// <param name="accIDList">ArrayList con gli ID dei conti da elaborare</param>
		/// <param name="dateFrom">data iniziale</param>
		/// <param name="dateUntil">data finale</param>
		/// <param name="isBalanceOrNominal">true se conto patrimoniale, false se economico</param>
		/// <param name="dtAccount">table con i risultati</param>
		/// <returns>TzCommandError.NO_ERROR se tutto ok altrimente un tuo valore dell'enum TzCommandError</returns>
		internal static TzCommandError GetAccountsBalance(TzNetClient TZ_CI,
														  IList accIDList,
														  DateTime dateFrom,
														  DateTime dateUntil,
														  bool isBalanceOrNominal,
														  ref DataTable dtAccount)
		{
			// This wrapper uses the connection's client and honours the current view's filters.
			return GetAccountsBalance(TZ_CI, TZ_CI.ClientID, accIDList, dateFrom, dateUntil, isBalanceOrNominal, false, true, ref dtAccount);
		}


		/// <summary>
		/// Calcola il saldo dei conti indicati per l'esercizio del periodo passato
		/// </summary>
		/// <param name="TZ_CI">interfaccia di connessione verso il server</param>
		/// <param name="accIDList">ArrayList con gli ID dei conti da elaborare</param>
		/// <param name="dateFrom">data iniziale</param>
		/// <param name="dateUntil">data finale</param>
		/// <param name="isBalanceOrNominal">true se conto patrimoniale, false se economico</param>
		/// <param name="calculateNominalCF">true se conto economico e devi calcolare le colonne <seealso cref="BalanceSheetStatus.BalanceCF"/> e <seealso cref="BalanceSheetStatus.BalanceCFFC"/></param>
		/// <param name="dtAccount">table con i risultati</param>
		/// <returns>TzCommandError.NO_ERROR se tutto ok altrimente un tuo valore dell'enum TzCommandError</returns>
		internal static TzCommandError GetAccountsBalance(TzNetClient TZ_CI,
														  IList accIDList,
														  DateTime dateFrom,
														  DateTime dateUntil,
														  bool isBalanceOrNominal,
														  bool calculateNominalCF,
														  ref DataTable dtAccount)
		{
			return GetAccountsBalance(TZ_CI, TZ_CI.ClientID, accIDList, dateFrom, dateUntil, isBalanceOrNominal, calculateNominalCF, true, ref dtAccount);
		}


		/// <summary>
		/// Calcola il saldo dei conti indicati per l'esercizio del periodo passato
		/// </summary>
		/// <param name="TZ_CI">interfaccia di connessione verso il server</param>
		/// <param name="accIDList">ArrayList con gli ID dei conti da elaborare</param>
		/// <param name="dateFrom">data iniziale</param>
		/// <param name="dateUntil">data finale</param>
		/// <param name="isBalanceOrNominal">true se conto patrimoniale, false se economico</param>
		/// <param name="calculateNominalCF">true se conto economico e devi calcolare le colonne <seealso cref="BalanceSheetStatus.BalanceCF"/> e <seealso cref="BalanceSheetStatus.BalanceCFFC"/></param>
		/// <param name="useDataViewDef">specifica l'uso del filtro sulle registrazioni escluse dalla vista corrente</param>
		/// <param name="dtAccount">table con i risultati</param>
		/// <returns>TzCommandError.NO_ERROR se tutto ok altrimente un tuo valore dell'enum TzCommandError</returns>
		internal static TzCommandError GetAccountsBalance(TzNetClient TZ_CI,
														  int clientFID,
														  IList accIDList,
														  DateTime dateFrom,
														  DateTime dateUntil,
														  bool isBalanceOrNominal,
														  bool calculateNominalCF,
														  bool useDataViewDef,
														  ref DataTable dtAccount)
		{
			TzCommandError err = TzCommandError.NO_ERROR;
			TzDBManager manager = new TzDBManager(TZ_CI, false);
			TzDataRow rowCurrByDate = null;
			TzDataRow rowPrevByDate = null;

			// Time parts are dropped so the comparisons with fiscal year boundaries and with
			// posting dates work on whole days.
			dateFrom = dateFrom.Date;
			dateUntil = dateUntil.Date;
			// This keeps the requested start date. dateFrom may later be moved back to the start
			// of the fiscal year, and postings before beforeDateFrom then count as carried
			// forward.
			DateTime beforeDateFrom = dateFrom;

			// Esercizio contenente il periodo selezionato
			TzDataTable resTable = null;
			manager.Table = TzTable.FiscalYear;
			manager.SelFlt = manager.SelFlt.Empty | TzFiscalYearFilter.ID | TzFiscalYearFilter.BeginDate | TzFiscalYearFilter.EndDate;
			manager.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.E, clientFID);
			// The fiscal years are sorted by begin date. The last one is the year that contains
			// dateFrom, and the one before it is the previous year. If there is no earlier year,
			// rowCurrByDate stays null and only opening balances are used.
			manager.Criteria.Add(TzFiscalYearFilter.BeginDate, TzSQLOperator.LTE, dateFrom);
			manager.Order.Add(TzFiscalYearFilter.BeginDate);

			err = manager.dbSelect(out resTable);
			if (err != TzCommandError.NO_ERROR) return err;

			if (resTable.Rows.Count > 0)
			{
				rowCurrByDate = resTable.Rows[resTable.Rows.Count - 1];
				if (resTable.Rows.Count > 1)
				{
					rowPrevByDate = resTable.Rows[resTable.Rows.Count - 2];
				}
			}

			// Conti
			dtAccount = null;
			manager.Table = TzTable.Account;
			manager.SelFlt = manager.SelFlt.All;
			manager.FrnFlt = manager.FrnFlt.Empty | TzAccountFrnFilter.Code | TzAccountFrnFilter.CurrencyCode | TzAccountFrnFilter.CurrencyID | TzAccountFrnFilter.AccTypeCode | TzAccountFrnFilter.AccTypeDesc | TzAccountFrnFilter.CostTypeFlag;
			manager.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.IN, accIDList);
			manager.Order.Add(TzAccountFrnFilter.Code);

			err = manager.dbSelect(out dtAccount);
			if (err != TzCommandError.NO_ERROR) return err;

			// Colonne da aggiungere 
			dtAccount.Columns.Add("da", typeof(decimal));
			dtAccount.Columns.Add("ca", typeof(decimal));
			dtAccount.Columns.Add("dafc", typeof(decimal));
			dtAccount.Columns.Add("cafc", typeof(decimal));
			dtAccount.Columns.Add("balance", typeof(decimal));
			dtAccount.Columns.Add("debitAmount", typeof(decimal));
			dtAccount.Columns.Add("creditAmount", typeof(decimal));
			dtAccount.Columns.Add("currDebitAmount", typeof(decimal));
			dtAccount.Columns.Add("currCreditAmount", typeof(decimal));
			dtAccount.Columns.Add("balanceFC", typeof(decimal));
			dtAccount.Columns.Add("debitAmountFC", typeof(decimal));
			dtAccount.Columns.Add("creditAmountFC", typeof(decimal));
			dtAccount.Columns.Add("balanceCF", typeof(decimal));
			dtAccount.Columns.Add("balanceCFFC", typeof(decimal));
			dtAccount.Columns.Add("postingsCount", typeof(int));
			dtAccount.Columns.Add("debitPostingsCount", typeof(int));
			dtAccount.Columns.Add("creditPostingsCount", typeof(int));

			// These defaults fill new or imported rows. They are also copied into null cells in
			// the branch where no fiscal year was found.
			dtAccount.Columns["balance"].DefaultValue = 0m;
			dtAccount.Columns["debitAmount"].DefaultValue = 0m;
			dtAccount.Columns["creditAmount"].DefaultValue = 0m;
			dtAccount.Columns["currDebitAmount"].DefaultValue = 0m;
			dtAccount.Columns["currCreditAmount"].DefaultValue = 0m;
			dtAccount.Columns["balanceFC"].DefaultValue = 0m;
			dtAccount.Columns["debitAmountFC"].DefaultValue = 0m;
			dtAccount.Columns["creditAmountFC"].DefaultValue = 0m;
			dtAccount.Columns["balanceCF"].DefaultValue = 0m;
			dtAccount.Columns["balanceCFFC"].DefaultValue = 0m;
			dtAccount.Columns["postingsCount"].DefaultValue = 0;
			dtAccount.Columns["debitPostingsCount"].DefaultValue = 0;
			dtAccount.Columns["creditPostingsCount"].DefaultValue = 0;


			// Saldi riportati, in caso di errore ottengo un valido null
			if (rowCurrByDate != null)
			{
				// The current view's filters apply only when requested, when the view is the
				// balance-check posting view, and when it is neither new nor modified.
				bool useDefDataView = useDataViewDef &&
										TZ_CI.CurrentView != null &&
										TZ_CI.CurrentView.DataViewEnum == TzDataViewEnum.Posting_SbilanciVerifica &&
										TZ_CI.CurrentView.State != TzDataViewState.Modified &&
										TZ_CI.CurrentView.State != TzDataViewState.New;

				// Balance-sheet accounts, and nominal accounts when a carried-forward figure is
				// wanted, are computed from the start of the fiscal year. Postings before the
				// requested start then make up balanceCF.
				if (isBalanceOrNominal || calculateNominalCF)
				{
					dateFrom = rowCurrByDate[TzFiscalYearFilter.BeginDate].DateValue;
				}

				// Nominale - Se devo calcolare le colonne di riporto devo prendere anche il riporto precedente per poterle calcolare
				if (useDefDataView ||
					beforeDateFrom != rowCurrByDate[TzFiscalYearFilter.BeginDate].DateValue ||
					dateUntil != rowCurrByDate[TzFiscalYearFilter.EndDate].DateValue)
				{
					DataTable dtResCurr, dtResPrev;

					// Rptrati --> Riparto risultato in base ai conti selezionati
					IList accTypeList = new ArrayList();
					foreach (DataRow row in dtAccount.Rows)
					{
						TzDataRow dataRow = new TzDataRow(row);
						if (dataRow[TzAccountFilter.AccTypeID].IntValue == (int)TzAccountType.Assets ||
							dataRow[TzAccountFilter.AccTypeID].IntValue == (int)TzAccountType.Liabilities)
						{
							accTypeList.Add(dataRow.PKey.IntValue);
						}
					}

					dtResCurr = null;
					dtResPrev = null;

					// Patrimoniali
					if (accTypeList.Count > 0 && dateFrom == rowCurrByDate[TzFiscalYearFilter.BeginDate].DateValue)
					{
						// Esercizio Corrente
						if (rowCurrByDate != null)
						{
							manager.Table = TzTable.ResultCarriedForward;
							manager.SelFlt = manager.SelFlt.Empty | TzBalanceFilter.ResultCFDebitAmount | TzBalanceFilter.ResultCFCreditAmount |
											 TzBalanceFilter.AccountFID | TzBalanceFilter.AmountDebit | TzBalanceFilter.AmountCredit |
											 TzBalanceFilter.AmountDebitFC | TzBalanceFilter.AmountCreditFC |
											 TzBalanceFilter.NumDebit | TzBalanceFilter.NumCredit;
							manager.FrnFlt = manager.FrnFlt.Empty;
							manager.Criteria.Add(TzBalanceFilter.AccountFID, TzSQLOperator.IN, accTypeList);
							manager.Criteria.Add(TzBalanceFilter.FiscalYearFID, TzSQLOperator.E, rowCurrByDate.PKey.IntValue);

							err = manager.dbSelect(out dtResCurr);
							if (err != TzCommandError.NO_ERROR) return err;
						}

						// Esercizio Precedente
						if (rowPrevByDate != null)
						{
							manager.Table = TzTable.ResultCarriedForward;
							manager.SelFlt = manager.SelFlt.Empty | TzBalanceFilter.ResultCFDebitAmount | TzBalanceFilter.ResultCFCreditAmount |
											 TzBalanceFilter.AccountFID | TzBalanceFilter.AmountDebit | TzBalanceFilter.AmountCredit |
											 TzBalanceFilter.AmountDebitFC | TzBalanceFilter.AmountCreditFC |
											 TzBalanceFilter.NumDebit | TzBalanceFilter.NumCredit;
							manager.FrnFlt = manager.FrnFlt.Empty;
							manager.Criteria.Add(TzBalanceFilter.AccountFID, TzSQLOperator.IN, accTypeList);
							manager.Criteria.Add(TzBalanceFilter.FiscalYearFID, TzSQLOperator.E, rowPrevByDate.PKey.IntValue);

							err = manager.dbSelect(out dtResPrev);
							if (err != TzCommandError.NO_ERROR) return err;
						}
					}


					// Per ogni conto effettuo il calcolo
					manager.Table = TzTable.Posting;
					manager.SelFlt = manager.SelFlt.Empty | TzPostingFilter.Amount | TzPostingFilter.IsDebit |
									 TzPostingFilter.AccountFID | TzPostingFilter.VatAccountFID | TzPostingFilter.VatAmount |
									 TzPostingFilter.VatFcAmount | TzPostingFilter.FcAmount;

					manager.FrnFlt = manager.FrnFlt.Empty | TzPostingFrnFilter.DocRegDate;
					manager.Criteria.BeginGroup();
					// An empty account list still needs a valid IN group, so the group uses -1,
					// which matches no posting.
					if (accIDList.Count > 0)
					{
						manager.Criteria.Add(TzPostingFilter.AccountFID, TzSQLOperator.IN, accIDList, true);
					}
					else
					{
						//Non deve restituire nulla
						manager.Criteria.Add(TzPostingFilter.AccountFID, TzSQLOperator.E, -1, true);
					}
					manager.Criteria.GroupOperator(TzSQLGroupOperator.OR);
					if (accIDList.Count > 0)
					{
						manager.Criteria.Add(TzPostingFilter.VatAccountFID, TzSQLOperator.IN, accIDList, true);
					}
					else
					{
						//Non deve restituire nulla
						manager.Criteria.Add(TzPostingFilter.VatAccountFID, TzSQLOperator.E, -1, true);
					}
					manager.Criteria.EndGroup();
					manager.Criteria.GroupOperator(TzSQLGroupOperator.AND);
					manager.Criteria.Add(TzPostingFrnFilter.DocRegDate, TzSQLOperator.GTE, dateFrom);
					manager.Criteria.Add(TzPostingFrnFilter.DocRegDate, TzSQLOperator.LTE, dateUntil);
					manager.Criteria.Add(TzPostingFrnFilter.IsRegistered, TzSQLOperator.E, true);
					manager.Criteria.Add(TzPostingFrnFilter.IsVisible, TzSQLOperator.E, false);
					// A deleted transaction (kept marked, its balances taken back) counts no more.
					manager.Criteria.Add(TzPostingFrnFilter.IsDeleted, TzSQLOperator.E, false);

					// Verifica se dalla vista corrente viene forzato il CC
					// NOTA : se la vista corrente è quella in uso dagli sbilanci occorre usare anche gli eventuali filtri impostati
					bool useExcludeReasons = true;
					if (useDefDataView)
					{
						TzDBDataViewManager dataViewManager = null;

						err = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.Posting_SbilanciVerifica, false, Guid.Empty, ref dataViewManager);
						if (err != TzCommandError.NO_ERROR) return err;

						dataViewManager.FillDBManagerCriteria(manager);
						TzPostingDVManager postDVManager = dataViewManager as TzPostingDVManager;
						useExcludeReasons = !postDVManager.UseCCFilter;
					}

					if (useExcludeReasons)
					{
						// This exclusion reason is applied unless the current view forces its own
						// cost-centre filter.
						manager.Criteria.Add(TzPostingFilter.IsExcluded, TzSQLOperator.NE, (int)TzPExcludeReason.Visibility2, true);
					}

					DataTable dtResPost;
					err = manager.dbSelect(out dtResPost);
					if (err != TzCommandError.NO_ERROR) return err;

					Hashtable htAccountFound = new Hashtable();
					// -1 is pre-seeded so that postings without a VAT account count as found for
					// the removal check below.
					htAccountFound.Add(-1, -1);
					foreach (DataRow rowAccount in dtAccount.Rows)
					{
						rowAccount["debitAmount"] = 0;
						rowAccount["creditAmount"] = 0;
						rowAccount["debitAmountFC"] = 0;
						rowAccount["creditAmountFC"] = 0;
						rowAccount["currDebitAmount"] = 0;
						rowAccount["currCreditAmount"] = 0;

						if ((int)rowAccount["accTypeFID"] == (int)TzAccountType.Assets ||
							(int)rowAccount["accTypeFID"] == (int)TzAccountType.Liabilities)
						{
							if (rowCurrByDate == null ||
								dateFrom == rowCurrByDate[TzFiscalYearFilter.BeginDate].DateValue)
							{
								// A positive asset or a negative liability opening balance opens
								// on the debit side. Any other opening balance opens on the credit
								// side, taken as an absolute value.
								if (((int)rowAccount["accTypeFID"] == (int)TzAccountType.Assets && (decimal)rowAccount["startingBalance"] > 0) ||
									((int)rowAccount["accTypeFID"] == (int)TzAccountType.Liabilities && (decimal)rowAccount["startingBalance"] < 0))
								{
									rowAccount["debitAmount"] = Math.Abs((decimal)rowAccount["startingBalance"]);
									rowAccount["debitAmountFC"] = Math.Abs((decimal)rowAccount["startingBalanceFC"]);
								}
								else
								{
									rowAccount["creditAmount"] = Math.Abs((decimal)rowAccount["startingBalance"]);
									rowAccount["creditAmountFC"] = Math.Abs((decimal)rowAccount["startingBalanceFC"]);
								}

								// Rptrati
								if (dtResCurr != null)
								{
									// A row is assumed to exist for every account in accTypeList.
									// rowsUsr[0] is read without a check.
									DataRow[] rowsUsr = dtResCurr.Select("accountFID = " + (int)rowAccount["accountID"]);
									rowAccount["debitAmount"] = (decimal)rowAccount["debitAmount"] + (decimal)rowsUsr[0]["resultCFDebitAmount"];
									rowAccount["creditAmount"] = (decimal)rowAccount["creditAmount"] + (decimal)rowsUsr[0]["resultCFCreditAmount"];
									rowAccount["debitAmountFC"] = (decimal)rowAccount["debitAmountFC"] + (decimal)rowsUsr[0]["resultCFDebitAmount"];
									rowAccount["creditAmountFC"] = (decimal)rowAccount["creditAmountFC"] + (decimal)rowsUsr[0]["resultCFCreditAmount"];
								}

								// Rptrati precedente
								if (dtResPrev != null)
								{
									DataRow[] rowsPrev = dtResPrev.Select("accountFID = " + (int)rowAccount["accountID"]);
									rowAccount["debitAmount"] = (decimal)rowAccount["debitAmount"] + (decimal)rowsPrev[0]["amountDebit"];
									rowAccount["creditAmount"] = (decimal)rowAccount["creditAmount"] + (decimal)rowsPrev[0]["amountCredit"];
									rowAccount["debitAmountFC"] = (decimal)rowAccount["debitAmountFC"] + (decimal)rowsPrev[0]["amountDebitFC"];
									rowAccount["creditAmountFC"] = (decimal)rowAccount["creditAmountFC"] + (decimal)rowsPrev[0]["amountCreditFC"];
								}
							}
						}


						rowAccount["balance"] = (decimal)rowAccount["debitAmount"] - (decimal)rowAccount["creditAmount"];

						rowAccount["balanceFC"] = (decimal)rowAccount["debitAmountFC"] - (decimal)rowAccount["creditAmountFC"];

						// balanceCF starts from the opening figures. Postings dated before
						// beforeDateFrom are then added to it, and later postings go to the
						// current-period columns.
						rowAccount["balanceCF"] = rowAccount["balance"];
						rowAccount["balanceCFFC"] = rowAccount["balanceFC"];


						htAccountFound.Add((int)rowAccount["accountID"], (int)rowAccount["accountID"]);

						DataRow[] rows = dtResPost.Select("accountFID = " + rowAccount["accountID"].ToString() + "OR vatAccountFID = " + rowAccount["accountID"].ToString());

						rowAccount["postingsCount"] = rows.Length;
						rowAccount["debitPostingsCount"] = 0;
						rowAccount["creditPostingsCount"] = 0;

						foreach (DataRow row in rows)
						{
							decimal amount = (decimal)row["amount"];
							decimal fcAmount = (decimal)row["fcAmount"];

							// When this account is the posting's VAT account, the VAT amounts are
							// used instead of the net amounts.
							if ((int)row["vatAccountFID"] == (int)rowAccount["accountID"])
							{
								amount = (decimal)row["vatAmount"];
								fcAmount = (decimal)row["vatFcAmount"];
							}

							if ((bool)row["isDebit"])
							{
								rowAccount["balance"] = (decimal)rowAccount["balance"] + amount;
								rowAccount["debitAmount"] = (decimal)rowAccount["debitAmount"] + amount;
								rowAccount["debitPostingsCount"] = (int)rowAccount["debitPostingsCount"] + 1;

								if ((DateTime)row["docDate"] >= beforeDateFrom)
								{
									rowAccount["currDebitAmount"] = (decimal)rowAccount["currDebitAmount"] + amount;
								}
								else
								{
									rowAccount["balanceCF"] = (decimal)rowAccount["balanceCF"] + amount;
									rowAccount["balanceCFFC"] = (decimal)rowAccount["balanceCFFC"] + fcAmount;
								}

								rowAccount["balanceFC"] = (decimal)rowAccount["balanceFC"] + fcAmount;
								rowAccount["debitAmountFC"] = (decimal)rowAccount["debitAmountFC"] + fcAmount;
							}
							else
							{
								rowAccount["balance"] = (decimal)rowAccount["balance"] - amount;
								rowAccount["creditAmount"] = (decimal)rowAccount["creditAmount"] + amount;
								rowAccount["creditPostingsCount"] = (int)rowAccount["creditPostingsCount"] + 1;

								if ((DateTime)row["docDate"] >= beforeDateFrom)
								{
									rowAccount["currCreditAmount"] = (decimal)rowAccount["currCreditAmount"] + amount;
								}
								else
								{
									rowAccount["balanceCF"] = (decimal)rowAccount["balanceCF"] - amount;
									rowAccount["balanceCFFC"] = (decimal)rowAccount["balanceCFFC"] - fcAmount;
								}

								rowAccount["balanceFC"] = (decimal)rowAccount["balanceFC"] - fcAmount;
								rowAccount["creditAmountFC"] = (decimal)rowAccount["creditAmountFC"] + fcAmount;
							}

							// Elimino le registrazioni a cavallo che hanno sia il conto + vat conto nel filtro
							// Questo perchè sommo il dare/avere + iva quando le registrazioni hanno il vat conto 
							// La rimozione della riga va fatta anche quando accountFID è == vatAccountFID
							if (htAccountFound.Contains((int)row["accountFID"]) && htAccountFound.Contains((int)row["vatAccountFID"]))
							{
								dtResPost.Rows.Remove(row);
							}
						}


						// Rinomino colonne x report
						rowAccount["da"] = (decimal)rowAccount["debitAmount"];
						rowAccount["ca"] = (decimal)rowAccount["creditAmount"];
						// DataRow column lookup falls back to case-insensitive matching, so
						// "debitAmountfc" reads the debitAmountFC column.
						rowAccount["dafc"] = (decimal)rowAccount["debitAmountfc"];
						rowAccount["cafc"] = (decimal)rowAccount["creditAmountfc"];

						rowAccount["debitAmount"] = (decimal)rowAccount["currDebitAmount"];
						rowAccount["creditAmount"] = (decimal)rowAccount["currCreditAmount"];
					}
				}
				else
				{
					DataTable resTableCurr = null;
					DataTable resTablePrev = null;


					if (rowCurrByDate != null)
					{
						manager.Table = TzTable.ResultCarriedForward;
						manager.SelFlt = manager.SelFlt.Empty | TzBalanceFilter.ResultCFDebitAmount | TzBalanceFilter.ResultCFCreditAmount |
										 TzBalanceFilter.AccountFID | TzBalanceFilter.AmountDebit | TzBalanceFilter.AmountCredit |
										 TzBalanceFilter.AmountDebitFC | TzBalanceFilter.AmountCreditFC |
										 TzBalanceFilter.NumDebit | TzBalanceFilter.NumCredit;
						manager.FrnFlt = manager.FrnFlt.Empty;
						manager.Criteria.Add(TzBalanceFilter.AccountFID, TzSQLOperator.IN, accIDList);
						manager.Criteria.Add(TzBalanceFilter.FiscalYearFID, TzSQLOperator.E, rowCurrByDate.PKey.IntValue);

						err = manager.dbSelect(out resTableCurr);
						if (err != TzCommandError.NO_ERROR) return err;
					}

					if (rowPrevByDate != null)
					{
						manager.Table = TzTable.ResultCarriedForward;
						manager.SelFlt = manager.SelFlt.Empty | TzBalanceFilter.ResultCFDebitAmount | TzBalanceFilter.ResultCFCreditAmount |
										 TzBalanceFilter.AccountFID | TzBalanceFilter.AmountDebit | TzBalanceFilter.AmountCredit |
										 TzBalanceFilter.AmountDebitFC | TzBalanceFilter.AmountCreditFC |
										 TzBalanceFilter.NumDebit | TzBalanceFilter.NumCredit;
						manager.FrnFlt = manager.FrnFlt.Empty;
						manager.Criteria.Add(TzBalanceFilter.AccountFID, TzSQLOperator.IN, accIDList);
						manager.Criteria.Add(TzBalanceFilter.FiscalYearFID, TzSQLOperator.E, rowPrevByDate.PKey.IntValue);

						err = manager.dbSelect(out resTablePrev);
						if (err != TzCommandError.NO_ERROR) return err;
					}


					foreach (DataRow rowAccount in dtAccount.Rows)
					{
						rowAccount["debitAmount"] = 0;
						rowAccount["creditAmount"] = 0;
						rowAccount["debitAmountFC"] = 0;
						rowAccount["creditAmountFC"] = 0;
						// In the full-year path, balanceCF starts from the signed opening balance.
						// Assets keep their sign and liabilities are negated.
						rowAccount["balanceCF"] = 0;
						rowAccount["balanceCFFC"] = 0;

						if ((int)rowAccount["accTypeFID"] == (int)TzAccountType.Assets ||
							(int)rowAccount["accTypeFID"] == (int)TzAccountType.Liabilities)
						{

							if ((int)rowAccount["accTypeFID"] == (int)TzAccountType.Assets)
							{
								rowAccount["balanceCF"] = (decimal)rowAccount["startingBalance"];
								rowAccount["balanceCFFC"] = (decimal)rowAccount["startingBalanceFC"];
							}
							else
							{
								rowAccount["balanceCF"] = -(decimal)rowAccount["startingBalance"];
								rowAccount["balanceCFFC"] = -(decimal)rowAccount["startingBalanceFC"];
							}

							if (((int)rowAccount["accTypeFID"] == (int)TzAccountType.Assets && (decimal)rowAccount["startingBalance"] > 0) ||
								((int)rowAccount["accTypeFID"] == (int)TzAccountType.Liabilities && (decimal)rowAccount["startingBalance"] < 0))
							{
								rowAccount["debitAmount"] = Math.Abs((decimal)rowAccount["startingBalance"]);
								rowAccount["debitAmountFC"] = Math.Abs((decimal)rowAccount["startingBalanceFC"]);
							}
							else
							{
								rowAccount["creditAmount"] = Math.Abs((decimal)rowAccount["startingBalance"]);
								rowAccount["creditAmountFC"] = Math.Abs((decimal)rowAccount["startingBalanceFC"]);
							}
						}

						int numDebit = 0;
						int numCredit = 0;
						int numPostings = 0;
						if (resTableCurr != null)
						{
							DataRow[] rows = resTableCurr.Select("accountFID = " + (int)rowAccount["accountID"]);

							// The current-year row holds cumulative amounts plus the result
							// carried forward. A matching row is assumed to exist for every
							// account.
							rowAccount["debitAmount"] = (decimal)rowAccount["debitAmount"] + (decimal)rows[0]["amountDebit"] + (decimal)rows[0]["resultCFDebitAmount"];
							rowAccount["creditAmount"] = (decimal)rowAccount["creditAmount"] + (decimal)rows[0]["amountCredit"] + (decimal)rows[0]["resultCFCreditAmount"];
							rowAccount["debitAmountFC"] = (decimal)rowAccount["debitAmountFC"] + (decimal)rows[0]["amountDebitFC"] + (decimal)rows[0]["resultCFDebitAmount"];
							rowAccount["creditAmountFC"] = (decimal)rowAccount["creditAmountFC"] + (decimal)rows[0]["amountCreditFC"] + (decimal)rows[0]["resultCFCreditAmount"];

							rowAccount["currDebitAmount"] = (decimal)rows[0]["amountDebit"];
							rowAccount["currCreditAmount"] = (decimal)rows[0]["amountCredit"];

							// Postings
							numPostings = (int)rows[0]["numDebit"] + (int)rows[0]["numCredit"];
							numDebit = (int)rows[0]["numDebit"];
							numCredit = (int)rows[0]["numCredit"];

							if ((int)rowAccount["accTypeFID"] == (int)TzAccountType.Assets ||
								(int)rowAccount["accTypeFID"] == (int)TzAccountType.Liabilities)
							{

								// Calcolo importi di riporto utili
								if (resTablePrev != null)
								{
									DataRow[] rowsPrev = resTablePrev.Select("accountFID = " + (int)rowAccount["accountID"]);

									// For balance-sheet accounts, the previous-year figures are
									// subtracted from the counts and from the current-period
									// movements. For example, 50 debits in total minus 20 from the
									// previous year leaves 30.
									numPostings -= (int)rowsPrev[0]["numDebit"] + (int)rowsPrev[0]["numCredit"];
									numDebit -= (int)rowsPrev[0]["numDebit"];
									numCredit -= (int)rowsPrev[0]["numCredit"];


									rowAccount["currDebitAmount"] = (decimal)rows[0]["amountDebit"] - (decimal)rowsPrev[0]["amountDebit"];
									rowAccount["currCreditAmount"] = (decimal)rows[0]["amountCredit"] - (decimal)rowsPrev[0]["amountCredit"];


									// The carried-forward balance adds the previous-year net
									// movement and the current-year result carried forward.
									rowAccount["balanceCF"] = (decimal)rowAccount["balanceCF"] + (decimal)rowsPrev[0]["amountDebit"] - (decimal)rowsPrev[0]["amountCredit"] +
																(decimal)rows[0]["resultCFDebitAmount"] - (decimal)rows[0]["resultCFCreditAmount"];

									rowAccount["balanceCFFC"] = (decimal)rowAccount["balanceCFFC"] + (decimal)rowsPrev[0]["amountDebitFC"] - (decimal)rowsPrev[0]["amountCreditFC"] +
																(decimal)rows[0]["resultCFDebitAmount"] - (decimal)rows[0]["resultCFCreditAmount"];
								}
							}
						}
						rowAccount["balance"] = (decimal)rowAccount["debitAmount"] - (decimal)rowAccount["creditAmount"];
						rowAccount["balanceFC"] = (decimal)rowAccount["debitAmountFC"] - (decimal)rowAccount["creditAmountFC"];

						// Rinomino colonne x report
						rowAccount["da"] = (decimal)rowAccount["debitAmount"];
						rowAccount["ca"] = (decimal)rowAccount["creditAmount"];
						rowAccount["dafc"] = (decimal)rowAccount["debitAmountfc"];
						rowAccount["cafc"] = (decimal)rowAccount["creditAmountfc"];

						rowAccount["debitAmount"] = (decimal)rowAccount["currDebitAmount"];
						rowAccount["creditAmount"] = (decimal)rowAccount["currCreditAmount"];
						rowAccount["postingsCount"] = numPostings;
						rowAccount["debitPostingsCount"] = numDebit;
						rowAccount["creditPostingsCount"] = numCredit;
					}
				}
			}
			else
			{
				foreach (DataRow row in dtAccount.Rows)
				{
					foreach (DataColumn column in dtAccount.Columns)
					{
						// Null cells are set to the column defaults so that the casts below and
						// the check that follows see numbers.
						if (Convert.IsDBNull(row[column]) && !Convert.IsDBNull(column.DefaultValue))
						{
							row[column] = column.DefaultValue;
						}
					}

					// Se non riesco ad ottenere il TzFiscalYear attuale, utilizzo i saldi di apertura
					if ((int)row["accTypeFID"] == (int)TzAccountType.Assets ||
						 (int)row["accTypeFID"] == (int)TzAccountType.Cost)
					{
						row["balance"] = row["startingBalance"];
						row["balanceFC"] = row["startingBalanceFC"];
					}

					if ((int)row["accTypeFID"] == (int)TzAccountType.Liabilities ||
						 (int)row["accTypeFID"] == (int)TzAccountType.Revenue)
					{
						row["balance"] = -(decimal)row["startingBalance"];
						row["balanceFC"] = -(decimal)row["startingBalanceFC"];
					}

					row["balanceCF"] = row["balance"];
					row["balanceCFFC"] = row["balanceFC"];
				}
			}

			// This is called on every path, including the one where no fiscal year was found.
			OnAT.CheckAccountBalance(TZ_CI, dtAccount);

			return TzCommandError.NO_ERROR;
		}


		/// <summary>
		/// Calcola il saldo dei conti indicati per l'esercizio del periodo passato
		/// </summary>
		/// <param name="TZ_CI">interfaccia di connessione verso il server</param>
		/// <param name="accIDList">ArrayList con gli ID dei conti da elaborare</param>
		/// <param name="fixAccountSign">se true i Passivi e i Ricavi vengono visualizzati con il segno invertito</param>
		/// <param name="dateFrom">data iniziale</param>
		/// <param name="dateUntil">data finale</param>
		/// <param name="dtAccount">table con i risultati</param>
		/// <returns>TzCommandError.NO_ERROR se tutto ok altrimente un tuo valore dell'enum TzCommandError</returns>
		internal static TzCommandError GetAccountsBalance(TzNetClient TZ_CI,
														  bool fixAccountSign,
														  IList accIDList,
														  DateTime dateFrom,
														  DateTime dateUntil,
														  ref DataTable dtAccount)
		{
			// This wrapper uses the connection's client and applies the view filters by default.
			return GetAccountsBalance(TZ_CI, TZ_CI.ClientID, fixAccountSign, accIDList, dateFrom, dateUntil, true, ref dtAccount);
		}


		/// <summary>
		/// Calcola il saldo dei conti indicati per l'esercizio del periodo passato
		/// </summary>
		/// <param name="TZ_CI">interfaccia di connessione verso il server</param>
		/// <param name="accIDList">ArrayList con gli ID dei conti da elaborare</param>
		/// <param name="dateFrom">data iniziale</param>
		/// <param name="dateUntil">data finale</param>
		/// <param name="dtAccount">table con i risultati</param>
		/// <returns>TzCommandError.NO_ERROR se tutto ok altrimente un tuo valore dell'enum TzCommandError</returns>
		internal static TzCommandError GetAccountsBalance(TzNetClient TZ_CI,
														  IList accIDList,
														  DateTime dateFrom,
														  DateTime dateUntil,
														  ref DataTable dtAccount)
		{

			return GetAccountsBalance(TZ_CI, TZ_CI.ClientID, false, accIDList, dateFrom, dateUntil, true, ref dtAccount);
		}

		/// <summary>
		/// Calcola il saldo dei conti indicati per l'esercizio del periodo passato
		/// </summary>
		/// <param name="TZ_CI">interfaccia di connessione verso il server</param>
		/// <param name="accIDList">ArrayList con gli ID dei conti da elaborare</param>
		/// <param name="dateFrom">data iniziale</param>
		/// <param name="dateUntil">data finale</param>
		/// <param name="useDefDataView">Se true gli importi sono calcolati anche in base ai filtri della vista corrente</param>
		/// <param name="dtAccount">table con i risultati</param>
		/// <returns>TzCommandError.NO_ERROR se tutto ok altrimente un tuo valore dell'enum TzCommandError</returns>
		internal static TzCommandError GetAccountsBalance(TzNetClient TZ_CI,
														  IList accIDList,
														  DateTime dateFrom,
														  DateTime dateUntil,
														  ref DataTable dtAccount,
														  bool useDefDataView)
		{

			return GetAccountsBalance(TZ_CI, TZ_CI.ClientID, false, accIDList, dateFrom, dateUntil, useDefDataView, ref dtAccount);
		}


		/// <summary>
		/// Calcola il saldo dei conti indicati per un qualsiasi periodo
		/// </summary>
		/// <param name="TZ_CI">interfaccia di connessione verso il server</param>
		/// <param name="fixAccountSign">se true i Passivi e i Ricavi vengono visualizzati con il segno invertito</param>
		/// <param name="accIDList">ArrayList con gli ID dei conti da elaborare</param>
		/// <param name="dateFrom">data iniziale</param>
		/// <param name="dateUntil">data finale</param>
		/// <param name="dtAccount">table con i risultati</param>
		/// <returns>TzCommandError.NO_ERROR se tutto ok altrimente un tuo valore dell'enum TzCommandError</returns>
		internal static TzCommandError GetAccountsBalance(TzNetClient TZ_CI,
														  int clientFID,
														  bool fixAccountSign,
														  IList accIDList,
														  DateTime dateFrom,
														  DateTime dateUntil,
														  ref DataTable dtAccount)
		{
			return GetAccountsBalance(TZ_CI, clientFID, fixAccountSign, accIDList, dateFrom, dateUntil, true, ref dtAccount);
		}

		/// <summary>
		/// Calcola il saldo dei conti indicati per un qualsiasi periodo
		/// </summary>
		/// <param name="TZ_CI">interfaccia di connessione verso il server</param>
		/// <param name="fixAccountSign">se true i Passivi e i Ricavi vengono visualizzati con il segno invertito</param>
		/// <param name="accIDList">ArrayList con gli ID dei conti da elaborare</param>
		/// <param name="dateFrom">data iniziale</param>
		/// <param name="dateUntil">data finale</param>
		/// <param name="defUseDataView">Se true gli importi sono calcolati anche in base ai filtri della vista corrente</param>
		/// <param name="dtAccount">table con i risultati</param>
		/// <returns>TzCommandError.NO_ERROR se tutto ok altrimente un tuo valore dell'enum TzCommandError</returns>
		internal static TzCommandError GetAccountsBalance(TzNetClient TZ_CI,
														  int clientFID,
														  bool fixAccountSign,
														  IList accIDList,
														  DateTime dateFrom,
														  DateTime dateUntil,
														  bool defUseDataView,
														  ref DataTable dtAccount)
		{
			TzCommandError err = TzCommandError.NO_ERROR;
			TzDBManager manager = new TzDBManager(TZ_CI, false);

			// Cinculo dei conti divisi in base al segno steso
			TzDataTable dtAccounts = null;
			manager.Table = TzTable.Account;
			manager.SelFlt = manager.SelFlt.Empty | TzAccountFilter.ID | TzAccountFilter.AccTypeID;
			manager.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.IN, accIDList);

			err = manager.dbSelect(out dtAccounts);
			if (err != TzCommandError.NO_ERROR) return err;

			DataTable alfa = null;
			DataTable beta = null;

			IList col1 = new ArrayList();
			IList col2 = new ArrayList();

			// Accounts are split because balance-sheet accounts (Assets and Liabilities) and
			// nominal accounts use a different start date in the overload called below.
			foreach (TzDataRow row in dtAccounts.Rows)
			{
				if (row[TzAccountFilter.AccTypeID].IntValue == (int)TzAccountType.Assets ||
					row[TzAccountFilter.AccTypeID].IntValue == (int)TzAccountType.Liabilities)
				{
					col1.Add(row[TzAccountFilter.ID].IntValue);
				}
				else
				{
					col2.Add(row[TzAccountFilter.ID].IntValue);
				}
			}


			err = GetAccountsBalance(TZ_CI, clientFID, col1, dateFrom, dateUntil, true, false, defUseDataView, ref alfa);
			if (err != TzCommandError.NO_ERROR) return err;

			err = GetAccountsBalance(TZ_CI, clientFID, col2, dateFrom, dateUntil, false, false, defUseDataView, ref beta);
			if (err != TzCommandError.NO_ERROR) return err;

			// The two results are merged into one table, with balance-sheet accounts first and
			// then nominal accounts.
			dtAccount = alfa.Copy();
			foreach (DataRow row in beta.Rows)
			{
				dtAccount.ImportRow(row);
			}

			// Inverto il segno, visto che sarà il report a farlo
			if (fixAccountSign)
			{
				foreach (DataRow row in dtAccount.Rows)
				{
					if ((int)row["accTypeFID"] == (int)TzAccountType.Assets ||
						 (int)row["accTypeFID"] == (int)TzAccountType.Cost)
					{

						row["balance"] = row["balance"];
						row["balanceCF"] = row["balanceCF"];
						row["balanceFC"] = row["balanceFC"];
						row["balanceCFFC"] = row["balanceCFFC"];
					}
					else
					{
						row["balance"] = -(decimal)row["balance"];
						row["balanceCF"] = -(decimal)row["balanceCF"];
						row["balanceFC"] = -(decimal)row["balanceFC"];
						row["balanceCFFC"] = -(decimal)row["balanceCFFC"];
					}
				}
			}

			return TzCommandError.NO_ERROR;
		}

		#endregion CalculateBalance Methods

		#region CalculateAnalytical

		/// <summary>
		/// Calcola per i conti indicati la ripartizione dei singoli PDC
		/// </summary>
		/// <param name="TZ_CI"></param>
		/// <param name="accountList"></param>
		/// <param name="ccCodeFrom"></param>
		/// <param name="ccCodeUntil"></param>
		/// <param name="dateFrom"></param>
		/// <param name="dateUntil"></param>
		/// <param name="dtCCResult"></param>
		/// <returns></returns>
		public static TzCommandError GetCostCenterAmount(TzNetClient TZ_CI,
														 IList accountList,
														 string ccCodeFrom,
														 string ccCodeUntil,
														 DateTime dateFrom,
														 DateTime dateUntil,
														 int clientID,
														 ref DataTable dtCCResult)

		{
			TzCommandError err = TzCommandError.NO_ERROR;

			// This holds one result row per account, looked up by account id while the amounts are
			// added up.
			Dictionary<int, DataRow> dic = new Dictionary<int, DataRow>(); // AccountID, DataRow
			TzDBManager manager = new TzDBManager(TZ_CI, false);

			dtCCResult = new DataTable("CC");
			dtCCResult.Columns.Add("accountFID", typeof(int));
			dtCCResult.Columns.Add("code", typeof(string));
			dtCCResult.Columns.Add("amount", typeof(decimal));
			dtCCResult.Columns.Add("fcAmount", typeof(decimal));

			// Centri di costo tree base
			ArrayList costCenterList = new ArrayList();

			DataTable resTable = null;
			manager.Table = TzTable.CostCenter;
			manager.SelFlt = manager.SelFlt.All;
			manager.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.E, clientID, true);
			manager.Criteria.Add(TzCostCenterFrnFilter.IsCover, TzSQLOperator.E, false, true);
			manager.Criteria.Add(TzCostCenterFilter.IsIncome, TzSQLOperator.E, false, true);
			manager.Criteria.Add(TzCostCenterFilter.Code, TzSQLOperator.GTE, ccCodeFrom, !string.IsNullOrEmpty(ccCodeFrom));
			manager.Criteria.Add(TzCostCenterFilter.Code, TzSQLOperator.LTE, ccCodeUntil, !string.IsNullOrEmpty(ccCodeUntil));

			err = manager.dbSelect(out resTable);
			if (err != TzCommandError.NO_ERROR) return err;

			Dictionary<int, string> dicCCName = new Dictionary<int, string>();
			// costCenterList holds the ids of cost centres in range that are neither cover nor
			// income centres. It is also used to tell direct ids from master ids.
			costCenterList = new ArrayList(SQLTransaction.TableColumnToArray(resTable, TzCostCenterFilter.ID));

			manager.Table = TzTable.Account;
			manager.SelFlt = manager.SelFlt.Empty | TzAccountFilter.ID;
			manager.FrnFlt = manager.FrnFlt.Empty | TzAccountFrnFilter.Code;
			manager.Criteria.Add(TzAccountFrnFilter.ClientID, TzSQLOperator.E, clientID, true);
			if (accountList != null)
			{
				manager.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.IN, accountList, true);
			}

			DataTable accountTable;
			err = manager.dbSelect(out accountTable);
			if (err != TzCommandError.NO_ERROR) return err;

			// accountList is rebuilt from the query. A null input means every account of the
			// client.
			accountList = new ArrayList(SQLTransaction.TableColumnToArray(accountTable, TzAccountFilter.ID));

			foreach (DataRow rowTemp in accountTable.Rows)
			{
				dicCCName.Add((int)rowTemp["accountID"], (string)rowTemp["code"]);
			}

			// With no accounts or no cost centres in range, an empty result table with its columns
			// is returned, not an error.
			if (accountList.Count == 0 || costCenterList.Count == 0) return TzCommandError.NO_ERROR;


			// di ogni account creo una riga con account code, amount, fcamount
			foreach (int accountID in accountList)
			{
				if (!dic.ContainsKey(accountID))
				{
					DataRow row = dtCCResult.NewRow();
					dtCCResult.Rows.Add(row);

					row["accountFID"] = accountID;
					row["amount"] = 0;
					row["fcAmount"] = 0;

					dic.Add(accountID, row);
				}
			}


			// Preparo Tabelle Riparto
			//CostCenterMethod
			DataTable allocationTable = null;
			manager.Table = TzTable.CostCenter2;
			manager.SelFlt = manager.SelFlt.Empty | TzCostCenterMethodFilter.MasterID |
								TzCostCenterMethodFilter.ChildID | TzCostCenterMethodFilter.Percentage;
			// The allocation rows are limited to masters inside the selected range. A master
			// outside the range contributes nothing.
			manager.Criteria.Add(TzCostCenterMethodFilter.MasterID, TzSQLOperator.IN, costCenterList, true);

			err = manager.dbSelect(out allocationTable);
			if (err != TzCommandError.NO_ERROR) return err;

			// These are the distinct master ids that have allocation rows.
			ArrayList masterList = new ArrayList();
			foreach (DataRow row in allocationTable.Rows)
			{
				if (!masterList.Contains((int)row["costCenterMasterFID"]))
				{
					masterList.Add((int)row["costCenterMasterFID"]);
				}
			}


			//Calcolo il CC	per i conti indicati
			DataTable postingTable = null;
			manager.Table = TzTable.Posting;
			manager.SelFlt = manager.SelFlt.Empty | TzPostingFilter.Amount | TzPostingFilter.FcAmount | TzPostingFilter.IsDebit | TzPostingFilter.AccountFID | TzPostingFilter.CostCenterFID;
			manager.Criteria.Add(TzPostingFrnFilter.DocRegDate, TzSQLOperator.GTE, dateFrom);
			manager.Criteria.Add(TzPostingFrnFilter.DocRegDate, TzSQLOperator.LTE, dateUntil);
			manager.Criteria.Add(TzPostingFilter.AccountFID, TzSQLOperator.IN, accountList);
			if (masterList.Count > 0)
			{
				manager.Criteria.BeginGroup();
				// Postings are kept if they sit on a cost centre in range, or on a master whose
				// children are distributed, so that master amounts can be reallocated.
				manager.Criteria.Add(TzPostingFilter.CostCenterFID, TzSQLOperator.IN, costCenterList, true);
				manager.Criteria.GroupOperator(TzSQLGroupOperator.OR);
				manager.Criteria.Add(TzPostingFilter.CostCenterFID, TzSQLOperator.IN, masterList, true);
				manager.Criteria.EndGroup();
			}
			else
			{
				manager.Criteria.Add(TzPostingFilter.CostCenterFID, TzSQLOperator.IN, costCenterList, true);
			}
			manager.Criteria.Add(TzPostingFrnFilter.IsVisible, TzSQLOperator.E, false, true);
			// A deleted transaction (kept marked, its balances taken back) counts no more.
			manager.Criteria.Add(TzPostingFrnFilter.IsDeleted, TzSQLOperator.E, false);

			err = manager.dbSelect(out postingTable);
			if (err != TzCommandError.NO_ERROR) return err;

			foreach (int accID in accountList)
			{
				Dictionary<int, Tuple<decimal, decimal>> hashCC = new Dictionary<int, Tuple<decimal, decimal>>();

				foreach (DataRow row in postingTable.Select("accountFID = " + accID))
				{
					int id = (int)row["costCenterFID"];
					// Credits are negated so that each account total is a signed
					// debit-minus-credit figure. For example, debit 300 and credit 100 give 200.
					decimal amount = (bool)row["isDebit"] ? (decimal)row["amount"] : -(decimal)row["amount"];
					decimal fcamount = (bool)row["isDebit"] ? (decimal)row["fcamount"] : -(decimal)row["fcamount"];

					//Se il CC è un child uso quel valore, altrimenti utilizzo la tabella di ripartizione
					if (costCenterList.Contains(id))
					{
						if (!hashCC.ContainsKey(id))
						{
							hashCC.Add(id, new Tuple<decimal, decimal>(0, 0));
						}
						hashCC[id] = new Tuple<decimal, decimal>(hashCC[id].Item1 + amount, hashCC[id].Item2 + fcamount);
					}
					else
					{
						//Se è un CC di Tipo Master allora utilizzo la tabella Ripartizione
						foreach (DataRow row2 in allocationTable.Rows)
						{
							if ((int)row2["costCenterMasterFID"] == id)
							{
								if (!hashCC.ContainsKey((int)row2["costCenterChildFID"]))
								{
									hashCC.Add((int)row2["costCenterChildFID"], new Tuple<decimal, decimal>(0, 0));
								}
								// A posting on a master cost centre is spread over its children by
								// percentage. For example, 1000 on a master with children at 60
								// and 40 adds 600 to one child and 400 to the other. If the
								// percentages do not add up to 100, the account total drifts by
								// the same proportion.
								hashCC[(int)row2["costCenterChildFID"]] = new Tuple<decimal, decimal>(hashCC[(int)row2["costCenterChildFID"]].Item1 + ((decimal)row2["percentage"] * amount) / 100,
																										hashCC[(int)row2["costCenterChildFID"]].Item2 + ((decimal)row2["percentage"] * fcamount) / 100);
							}
						}
					}
				}

				// inizializzo la riga al codice del Centro di Costo
				dic[accID]["code"] = dicCCName[accID];

				// The per-centre split is only an intermediate step. Its values are summed back
				// into a single amount per account.
				foreach (Tuple<decimal, decimal> value in hashCC.Values)
				{
					dic[accID]["amount"] = (decimal)dic[accID]["amount"] + value.Item1;
					dic[accID]["fcAmount"] = (decimal)dic[accID]["fcAmount"] + value.Item2;
				}
			}

			return TzCommandError.NO_ERROR;
		}

		/// <summary>
		/// Calcola i centri di costo con il budget
		/// </summary>
		/// <param name="TZ_CI"></param>
		/// <param name="accountList"></param>
		/// <param name="ccCodeFrom"></param>
		/// <param name="ccCodeUntil"></param>
		/// <param name="budgetFID"></param>
		/// <param name="dateFrom"></param>
		/// <param name="dateUntil"></param>
		/// <param name="dtCCResult"></param>
		/// <returns></returns>
		public static TzCommandError GetCostCenterBudget(TzNetClient TZ_CI,
														 IList accountList,
														 string ccCodeFrom,
														 string ccCodeUntil,
														 int budgetFID,
														 DateTime dateFrom,
														 DateTime dateUntil,
														 int clientID,
														 ref DataTable dtCCResult)

		{
			TzCommandError err = TzCommandError.NO_ERROR;

			Dictionary<int, DataRow> dic = new Dictionary<int, DataRow>(); // AccountID, DataRow
			TzDBManager manager = new TzDBManager(TZ_CI, false);

			dtCCResult = new DataTable("CC");
			dtCCResult.Columns.Add("accountFID", typeof(int));
			dtCCResult.Columns.Add("code", typeof(string));
			dtCCResult.Columns.Add("amount", typeof(decimal));

			// Centri di costo tree base
			ArrayList costCenterList = new ArrayList();

			DataTable resTable = null;
			manager.Table = TzTable.CostCenter;
			manager.SelFlt = manager.SelFlt.All;
			manager.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.E, clientID, true);
			manager.Criteria.Add(TzCostCenterFilter.Code, TzSQLOperator.GTE, ccCodeFrom, !string.IsNullOrEmpty(ccCodeFrom));
			manager.Criteria.Add(TzCostCenterFilter.Code, TzSQLOperator.LTE, ccCodeUntil, !string.IsNullOrEmpty(ccCodeUntil));

			err = manager.dbSelect(out resTable);
			if (err != TzCommandError.NO_ERROR) return err;

			Dictionary<int, string> dicCCName = new Dictionary<int, string>();
			// Unlike the actual-amount version, the budget version does not exclude cover or
			// income centres.
			costCenterList = new ArrayList(SQLTransaction.TableColumnToArray(resTable, TzCostCenterFilter.ID));

			manager.Table = TzTable.Account;
			manager.SelFlt = manager.SelFlt.Empty | TzAccountFilter.ID;
			manager.FrnFlt = manager.FrnFlt.Empty | TzAccountFrnFilter.Code;
			manager.Criteria.Add(TzAccountFrnFilter.ClientID, TzSQLOperator.E, clientID, true);
			if (accountList != null)
			{
				manager.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.IN, accountList, true);
			}

			DataTable accountTable;
			err = manager.dbSelect(out accountTable);
			if (err != TzCommandError.NO_ERROR) return err;

			accountList = new ArrayList(SQLTransaction.TableColumnToArray(accountTable, TzAccountFilter.ID));

			foreach (DataRow rowTemp in accountTable.Rows)
			{
				dicCCName.Add((int)rowTemp["accountID"], (string)rowTemp["code"]);
			}


			// Se non indicato, cerco un budget valido per il periodo
			if (budgetFID == -1)
			{
				TzDataTable budgetTable;
				manager.Table = TzTable.Budget;
				manager.SelFlt = manager.SelFlt.Empty | TzBudgetFilter.ID;
				manager.Criteria.Add(TzBudgetFrnFilter.ClientID, TzSQLOperator.E, clientID, true);
				manager.Criteria.Add(TzBudgetFrnFilter.EffectiveDateFrom, TzSQLOperator.LTE, dateFrom, true);
				manager.Criteria.Add(TzBudgetFrnFilter.EffectiveDateUntil, TzSQLOperator.GTE, dateUntil, true);

				err = manager.dbSelect(out budgetTable);
				if (err != TzCommandError.NO_ERROR) return err;

				if (budgetTable.Rows.Count > 0)
				{
					budgetFID = budgetTable.Rows[0].ID;
				}
			}


			// An empty table is also returned when no budget was given and none covers the whole
			// period from dateFrom to dateUntil.
			if (accountList.Count == 0 || costCenterList.Count == 0 || budgetFID == -1) return TzCommandError.NO_ERROR;


			// di ogni account creo una riga con account code, amount, fcamount
			foreach (int accountID in accountList)
			{
				if (!dic.ContainsKey(accountID))
				{
					DataRow row = dtCCResult.NewRow();
					dtCCResult.Rows.Add(row);

					row["accountFID"] = accountID;
					row["amount"] = 0;

					dic.Add(accountID, row);
				}
			}


			if (budgetFID == -1)
			{
				TzDataTable resTableBudget;
				manager.Table = TzTable.Budget;
				manager.SelFlt = manager.SelFlt.Empty | TzBudgetFilter.ID;
				manager.Criteria.Add(TzBudgetFrnFilter.EffectiveDateFrom, TzSQLOperator.GTE, dateFrom, true);
				manager.Criteria.Add(TzBudgetFrnFilter.EffectiveDateUntil, TzSQLOperator.LTE, dateUntil, true);
				manager.Criteria.Add(TzBudgetFrnFilter.ClientID, TzSQLOperator.E, clientID, true);
				manager.Criteria.Add(TzBudgetFrnFilter.IsReal, TzSQLOperator.E, true);

				err = manager.dbSelect(out resTableBudget);
				if (err != TzCommandError.NO_ERROR) return err;

				if (resTableBudget.Rows.Count > 0)
				{
					budgetFID = resTableBudget.Rows[0].ID;
				}
			}



			// Preparo Tabelle Riparto
			//CostCenterMethod
			DataTable allocationTable = null;
			manager.Table = TzTable.CostCenter2;
			manager.SelFlt = manager.SelFlt.Empty | TzCostCenterMethodFilter.MasterID |
								TzCostCenterMethodFilter.ChildID | TzCostCenterMethodFilter.Percentage;
			manager.Criteria.Add(TzCostCenterMethodFilter.MasterID, TzSQLOperator.IN, costCenterList, true);

			err = manager.dbSelect(out allocationTable);
			if (err != TzCommandError.NO_ERROR) return err;

			ArrayList masterList = new ArrayList();
			foreach (DataRow row in allocationTable.Rows)
			{
				if (!masterList.Contains((int)row["costCenterMasterFID"]))
				{
					masterList.Add((int)row["costCenterMasterFID"]);
				}
			}


			//Calcolo il CC	per i conti indicati
			DataTable budgetPeriodTable = null;
			// Budget lines are limited to the chosen budget and to the dates of the requested
			// period.
			manager.Table = TzTable.BudgetPeriod;
			manager.SelFlt = manager.SelFlt.Empty | TzBudgetPeriodFilter.Amount | TzBudgetPeriodFilter.CostCenterFID | TzBudgetPeriodFilter.AccountFID | TzBudgetPeriodFilter.DocDate;
			manager.Criteria.Add(TzBudgetPeriodFilter.BudgetFID, TzSQLOperator.E, budgetFID);
			manager.Criteria.Add(TzBudgetPeriodFilter.DocDate, TzSQLOperator.GTE, dateFrom);
			manager.Criteria.Add(TzBudgetPeriodFilter.DocDate, TzSQLOperator.LTE, dateUntil);
			manager.Criteria.Add(TzBudgetPeriodFilter.AccountFID, TzSQLOperator.IN, accountList);
			if (masterList.Count > 0)
			{
				manager.Criteria.BeginGroup();
				manager.Criteria.Add(TzBudgetPeriodFilter.CostCenterFID, TzSQLOperator.IN, costCenterList, true);
				manager.Criteria.GroupOperator(TzSQLGroupOperator.OR);
				manager.Criteria.Add(TzBudgetPeriodFilter.CostCenterFID, TzSQLOperator.IN, masterList);
				manager.Criteria.EndGroup();
			}
			else
			{
				manager.Criteria.Add(TzBudgetPeriodFilter.CostCenterFID, TzSQLOperator.IN, costCenterList);
			}

			err = manager.dbSelect(out budgetPeriodTable);
			if (err != TzCommandError.NO_ERROR) return err;


			foreach (int accID in accountList)
			{
				Hashtable hashCC = new Hashtable();

				foreach (DataRow row in budgetPeriodTable.Select("accountFID = " + accID))
				{
					int id = (int)row["costCenterFID"];
					decimal amount = (decimal)row["amount"];

					//Se il CC è un child uso quel valore, altrimenti utilizzo la tabella di ripartizione
					if (costCenterList.Contains(id))
					{
						if (!hashCC.Contains(id))
						{
							hashCC.Add(id, decimal.Zero);
						}
						hashCC[id] = (decimal)hashCC[id] + amount;
					}
					else
					{
						//Se è un CC di Tipo Master allora utilizzo la tabella Ripartizione
						foreach (DataRow row2 in allocationTable.Rows)
						{
							if ((int)row2["costCenterMasterFID"] == id)
							{
								if (!hashCC.Contains((int)row2["costCenterChildFID"]))
								{
									hashCC.Add((int)row2["costCenterChildFID"], decimal.Zero);
								}
								// This is the same percentage split as for actual postings,
								// applied to budget amounts. For example, a budget of 500 with a
								// child at 20 percent adds 100 to that child.
								hashCC[(int)row2["costCenterChildFID"]] = (decimal)hashCC[(int)row2["costCenterChildFID"]] + (((decimal)row2["percentage"] * amount) / 100);
							}
						}
					}
				}

				// inizializzo la riga al codice del Centro di Costo
				dic[accID]["code"] = dicCCName[accID];

				// The per-centre values are added back into the single total for the account.
				foreach (decimal value in hashCC.Values)
				{
					dic[accID]["amount"] = (decimal)dic[accID]["amount"] + value;
				}
			}

			return TzCommandError.NO_ERROR;
		}




		#endregion CalculateAnalytical

		#endregion Internal Methods
	}
}
