/*
 * Writes transactions and their postings into an accounting database through three AlibabaMandant
 * sessions on a background thread. The constructor copies the Transaction and Posting tables, and
 * Start builds per-table TableParseInfo logs and starts an STA worker that runs Process and then
 * Export. Export groups postings under their transactions, books each posting onto an AlibabaBeleg
 * document, ties open-item postings to an invoice and writes the document. When the write returns
 * 4, it asks AccountInfoNeeded for the missing accounts, creates them with their structure path
 * and retries. Failures go to AddToLog, successes are tallied in ds_Parsing, and every run ends
 * with DataExported or BreakExport.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Data;

using System.Runtime.InteropServices;

using IxtaVik;
using TelbeNix;

namespace ATM
{
	public class TzSesamExportParser : IDisposable
	{
		#region parser events
		/// <summary>
		/// Both are raised from Process on the worker thread; DataExported also fires when Export
		/// stops early after logging that the main session is not open or is read-only.
		/// </summary>
		public event NullEventHandler DataExported;
		public event ParserExceptionEventHandler BreakExport;
		/// <summary>
		/// Raised once for each missing account, with its posting number; the handler fills the
		/// AccountInfoArgs tables used to create the account.
		/// </summary>
		public event AccountInfoNeededHandler AccountInfoNeeded;
		#endregion

		#region privat members
		/// <summary>
		/// Maps each TzTable of the default table filter to a TableParseInfo that here serves only
		/// to collect error messages through AddToLog.
		/// </summary>
		private Hashtable hashTables;
		private string errMessage;

		private Thread exportThread;
		/// <summary>
		/// Set by Process so that Start can return once the worker is running.
		/// </summary>
		private AutoResetEvent threadSync;
		
		/// <summary>
		/// Sessions on the same database with read-write, credit and debit access; Login opens all
		/// three and Logout closes them.
		/// </summary>
		private AlibabaMandant mandant;
		private AlibabaMandant mandantCredit;
		private AlibabaMandant mandantDebit;

		/// <summary>
		/// Own copies of the caller's tables, disposed by Done.
		/// </summary>
		private DataTable dtTransaction;
		private DataTable dtPosting;
		/// <summary>
		/// Success tally: one column-less table per TzTable name, with one empty row for each
		/// posting, transaction, account or structure node written.
		/// </summary>
		public System.Data.DataSet ds_Parsing;

		/// <summary>
		/// Maps each transaction row to its postings in posting-table order; cleared and refilled
		/// by every Export.
		/// </summary>
		Dictionary<TzTransactionDataRow, List<TzPostingDataRow>> ht_Transaction = new Dictionary<TzTransactionDataRow, List<TzPostingDataRow>>();
		#endregion

		#region Properties

		/// <summary>
		/// Taken from exportSettings.IsVATConvert and passed to the VAT converter with every code.
		/// </summary>
		private bool toAskUserForVATConversion = false;

		public Hashtable Data
		{
			get { return hashTables; }
		}

		public bool Success
		{
			get { return (string.IsNullOrEmpty(errMessage)); }
		}

		#endregion

		private TzVATConverter _vatConverter;

		/// <summary>
		/// Requires tables named Transaction and Posting in ds. DataTable.Copy gives independent
		/// tables, so Done can dispose them without touching the caller's DataSet. The VAT
		/// converter gets the export settings' conversion kind and path.
		/// </summary>
		public TzSesamExportParser(DataSet ds, string databaseName, TzExportSettings exportSettings)
		{
			this._vatConverter = new TzVATConverter(exportSettings.ExportVatConversionKind, exportSettings.VatConvertPath, null);
			this.toAskUserForVATConversion = exportSettings.IsVATConvert;
			this.dtTransaction = ds.Tables["Transaction"].Copy();
			this.dtPosting = ds.Tables["Posting"].Copy();

			this.databaseName = databaseName; ;
		}
		#region Main Methods

		/// <summary>
		/// Database name that Login uses for all three sessions.
		/// </summary>
		private string databaseName = "";

		/// <summary>
		/// Worker body. It sets threadSync first so that Start returns, then runs Export. A thread
		/// abort or a TzParserUserException is reported as cancelled by the user, and any other
		/// exception by its message, each through BreakExport.
		/// </summary>
		private void Process()
		{
			Exception ex = null;
			errMessage = string.Empty;
			bool byUser = false;
			threadSync.Set();
			try
			{
				this.Export();
			}
			catch (ThreadAbortException)
			{
				byUser = true;
				errMessage = TzLocalization.CreateText(156503, "Parsing cancelled by user");
				System.Threading.Thread.ResetAbort();
			}
			catch (TzParserUserException)
			{
				byUser = true;
				errMessage = TzLocalization.CreateText(156503, "Parsing cancelled by user");
			}
			catch (Exception exc)
			{
				errMessage = exc.Message;
				ex = exc;
			}
			if (string.IsNullOrEmpty(errMessage))
			{
				OnDataExported();
			}
			else
			{
				OnBreakExport(errMessage, byUser, ex);
			}
		}

		/// <summary>
		/// The TableParseInfo entries here carry only the primary filter and an empty validation
		/// filter; they must exist before Export runs, because AddToLog reads them.
		/// </summary>
		public virtual void Start()
		{
			this.hashTables = new Hashtable();

			foreach (TzTable enumTable in TzTypesSettings.DefaultTableFilter)
			{
				TzTableInfo tableInfo = TzTableProvider.Instance[enumTable];
				TzFilter filter = new TzFilter(tableInfo.FilterPrimary);
				hashTables.Add(enumTable, new TableParseInfo(enumTable, filter, TzFilter.EmptyFilter, tableInfo.TableName, 0));
			}

			threadSync = new AutoResetEvent(false);
			exportThread = new Thread(this.Process);
			exportThread.SetApartmentState(ApartmentState.STA);
			exportThread.IsBackground = true;
			exportThread.Start();
			// Blocks only until the worker starts, not until the export ends.
			threadSync.WaitOne();
		}

		/// <summary>
		/// Proxy setup comes first when the engine uses one, matched by DoneProxy in Logout. If a
		/// login throws, Export's finally still calls Logout, which copes with sessions left null.
		/// </summary>
		private void Login()
		{
			if (AlibabaEngine.UseProxy)
				AlibabaMandant.InitProxy();

			// Mandanten
			mandant = new AlibabaMandant();
			mandant.Login(databaseName, AccessType.atReadWrite, "");
			mandantCredit = new AlibabaMandant();
			mandantCredit.Login(databaseName, AccessType.atCredit, "");
			mandantDebit = new AlibabaMandant();
			mandantDebit.Login(databaseName, AccessType.atDebit, "");
		}

		/// <summary>
		/// Logs out only sessions that report Opened, and clears each field so that later calls
		/// skip it.
		/// </summary>
		private void Logout()
		{
			if (mandant != null)
			{
				if (mandant.Opened)
					mandant.Logout();
				mandant = null;
			}
			if (mandantCredit != null)
			{
				if (mandantCredit.Opened)
					mandantCredit.Logout();
				mandantCredit = null;
			}
			if (mandantDebit != null)
			{
				if (mandantDebit.Opened)
					mandantDebit.Logout();
				mandantDebit = null;
			}

			if (AlibabaEngine.UseProxy)
				AlibabaMandant.DoneProxy();
		}

		/// <summary>
		/// Grouping happens before the try. A duplicate transaction Guid makes Dictionary.Add
		/// throw, and a posting whose link Guid matches no transaction throws KeyNotFoundException,
		/// both before any session is opened; Process reports either one as an error.
		/// </summary>
		public void Export()
		{
			ht_Transaction.Clear();
			Dictionary<Guid, TzTransactionDataRow> ht_TransactionGuid = new Dictionary<Guid, TzTransactionDataRow>();
			foreach (DataRow dataRow in dtTransaction.Rows)
			{
				TzTransactionDataRow transactionRow = new TzTransactionDataRow();
				transactionRow.Import(dataRow);
				ht_Transaction.Add(transactionRow, new List<TzPostingDataRow>());
				ht_TransactionGuid.Add(transactionRow.Guid, transactionRow);
			}

			foreach (DataRow dataRow in dtPosting.Rows)
			{
				TzPostingDataRow postingRow = new TzPostingDataRow();
				postingRow.Import(dataRow);
				TzTransactionDataRow transactionRow = ht_TransactionGuid[postingRow[TzPostingFilter.enumLink].GuidValue];
				ht_Transaction[transactionRow].Add(postingRow);
			}

			try
			{
				Login();
                this.ds_Parsing = new System.Data.DataSet();
                // An unopened or read-only main session ends the export with one log entry and no
                // exception, so Process still reports success; the finally block logs the sessions
                // out.
                if (!mandant.IstOffen())
				{
					AddToLog(TzTable.TableTransaction, "Mandant is not open");
					return;
				}
				if (mandant.IstNurLesbar)
				{
					AddToLog(TzTable.TableTransaction, "Mandant readOnly");
					return;
				}
				AlibabaBeleg beleg = mandant.GetBeleg();
				int result;

				#region for each transactions
				foreach (TzTransactionDataRow transactionRow in ht_Transaction.Keys)
				{
					int belegNr = transactionRow[TzTransactionFilter.enumCounter].IntValue;
					DateTime date = transactionRow[TzTransactionFilter.enumBelegDatum].DateTimeValue;
					int groupCode = 0;
					// A group that is not a whole number, including an empty one, becomes 0.
					if (!int.TryParse(transactionRow[TzTransactionFilter.enumGroup].StringTrimValue, out groupCode))
						groupCode = 0;

					TzTransactionType transactionType = (TzTransactionType)transactionRow[TzTransactionFilter.enumTransactionType].IntValue;
					// Transactions of Unknown type are logged and skipped, and nothing is written
					// for them.
					if (transactionType == TzTransactionType.Unknown)
					{
						AddToLog(TzTable.TableTransaction, "Transaction " + belegNr + " has invalid transactionType");
						continue;
					}

					// Default that holds until an open-item posting sets it from the person role.
					bool IsDebitTransaction = true;

					result = beleg.Lesen(belegNr, mandant);
					beleg.Leeren();

					// Once false, no further posting of this transaction is booked and the
					// transaction is not written; it is not reset inside the posting loop.
					bool success = true;
					#region For each postings
					List<TzPostingDataRow> postingsList = ht_Transaction[transactionRow];
					// Session the document is written to: the read-write one, unless an open-item
					// link below picks the debit or credit session, in which case the last linked
					// posting decides.
					AlibabaMandant mandantToPersist = mandant;
					foreach (TzPostingDataRow row in postingsList)
					{
						decimal valueForeign = row[TzPostingFilter.enumFrnPostingValue].DecimalValue;
						decimal quote = row[TzPostingFilter.enumPostingQuote].DecimalValue;
						decimal curQuote = row[TzPostingFilter.enumFrnPostingQuote].DecimalValue;
						string docNr = row[TzPostingFilter.enumDocumentNr].StringTrimValue;
						bool isDebitAccount = row[TzPostingFilter.enumIsDebitAccount].BooleanValue;
						bool hasForeign = row[TzPostingFrnFilter.enumHasForeign].BooleanValue;
						string vatCode = row[TzPostingFrnFilter.enumVATCode].StringTrimValue;
						string account = row[TzPostingFrnFilter.enumPostingAccount].StringTrimValue;
						string accountToForeign = row[TzPostingFrnFilter.enumAccountToForeign].StringTrimValue;
						bool IsParity = row[TzPostingFilter.enumIsParity].BooleanValue;
						int postingNr = row[TzPostingFilter.enumPosition].IntValue;
						TzPostingType postingType = (TzPostingType)row[TzPostingFilter.enumPostingType].IntValue;
						TzPersonRole role = (TzPersonRole)row[TzPostingFrnFilter.enumPersonRole].IntValue;

						// For a posting with a foreign amount, the quote passed to the booking is
						// 0.
						if (hasForeign)
							quote = 0;


						object vatObject = null;
						bool isVatByCode = false;

						// A non-empty VAT code is converted by _vatConverter for the transaction
						// date, then loaded on the read-write session. A load failure is logged
						// and stops the transaction, although the posting is still marked as
						// booked by code.
						if (vatCode != string.Empty)
						{
							vatCode = this._vatConverter.GetVATConvertedExport(vatCode, this.toAskUserForVATConversion, date);

							AlibabaSteuer steuer = mandant.GetSteuer();
							result = steuer.LoadBySteuerID(vatCode);
							if (result != 0)
							{
								AddToLog(TzTable.TableVAT, "Error result steuer.LoadBySteuerID, steuer " + vatCode + ", result " + result);
								success = false;
							}
							vatObject = steuer;
							isVatByCode = true;
						}
						if (postingType == TzPostingType.OPDebit || postingType == TzPostingType.OPCredit)
						{
							// Since && binds tighter than ||, this holds for posting 1 of an
							// OPDebitCollection or for any posting of an OPCreditCollection.
							// Example: posting 2 of a debit collection fails the test, while
							// posting 2 of a credit collection passes it.
							if ((postingNr == 1) && (transactionType == TzTransactionType.OPDebitCollection) || (transactionType == TzTransactionType.OPCreditCollection))
							{
								// OP Buchung
								if ((postingNr == 1) && (transactionType == TzTransactionType.OPDebitCollection) || (transactionType == TzTransactionType.OPCreditCollection))
								{
									// A buyer selects the debit session, and any other role
									// selects the credit session.
									IsDebitTransaction = (role == TzPersonRole.Buyer);
								}

								string invoiceNr = row[TzPostingFrnFilter.enumDocPrmKey].StringTrimValue;
								// Without an invoice number no open-item link is made, and the
								// posting is booked normally.
								if (invoiceNr != string.Empty)
								{
									object currentMandant = IsDebitTransaction ? mandantDebit : mandantCredit;
									mandantToPersist = IsDebitTransaction ? mandantDebit : mandantCredit;
									// The first try uses the session chosen by role; on a nonzero
									// result the other session is tried, and only when both fail
									// is the transaction marked failed. The last argument tells
									// whether this is a debit collection.
									result = beleg.BuchungAufOP(currentMandant, invoiceNr, transactionType == TzTransactionType.OPDebitCollection);
									if (result != 0)
									{
										currentMandant = IsDebitTransaction ? mandantCredit : mandantDebit;
										mandantToPersist = IsDebitTransaction ? mandantCredit : mandantDebit;
										result = beleg.BuchungAufOP(currentMandant, invoiceNr, transactionType == TzTransactionType.OPDebitCollection);
										if (result != 0)
										{
											AddToLog(TzTable.TableOpenPostingDC, "Error result beleg.BuchnugAufOP, transaction " + belegNr + ",invoice# " + invoiceNr + ", result " + result);
											success = false;
										}
									}
								}
							}
						}
						if (success == true)
						{
							// Postings with a VAT code are booked with the loaded tax object and
							// the others without it; both calls get the negated debit-account
							// flag.
							if (isVatByCode)
								result = beleg.BuchenSt(date, !isDebitAccount, account, accountToForeign, docNr, 
													valueForeign, quote, curQuote, vatObject);
							else
								result = beleg.Buchen2(date, !isDebitAccount, account, accountToForeign, docNr, 
													valueForeign, quote);

							// A failed booking is only logged; success stays true, so the
							// transaction is still written.
							if (result != 0)
							{
								AddToLog(TzTable.TablePosting, "Error result beleg.BuchenSt, transaction " + belegNr + ", result " + result);
							}
							else
							{
								AddToParse(TzTable.TablePosting);
							}

						}
					}

					#endregion

					if (success == true)
					{
                        // The document takes the transaction's number and group code and is
                        // written to mandantToPersist.
                        beleg.SetBelegNr(belegNr);
                        beleg.SetGrpCode(groupCode);
                        result = beleg.Ersetzen(mandantToPersist);
                        if (result != 0)
                        {
                            // Result 4 is handled as a link to accounts missing in
                            // mandantToPersist. Each posting number whose account GetKonto cannot
                            // find is collected once, and the account creation below runs once per
                            // posting number.
                            if (result == 4)
                            {
                                Dictionary<int, string> htCodeNotFound = new Dictionary<int, string>();
                                foreach (var item in postingsList)
                                {
                                    TzDataRow dataRow = item;
                                    string account = dataRow[TzPostingFrnFilter.enumPostingAccount].StringTrimValue;
                                    int postingNr = dataRow[TzPostingFilter.enumPostingNr].IntValue;
                                    if ((mandantToPersist.GetKonto(account) == null) && (!htCodeNotFound.ContainsKey(postingNr)))
                                        htCodeNotFound.Add(postingNr, account);
                                }

                                // Stays true only if every missing account and its structure path
                                // were created, in which case the write is retried.
                                bool createNotFoundAccounts = (htCodeNotFound.Count > 0);
                                foreach (int posNr in htCodeNotFound.Keys)
                                {
                                    AccountInfoArgs args = new AccountInfoArgs();
                                    if (AccountInfoNeeded != null)
                                        AccountInfoNeeded(posNr, args);

                                    if ((args.dtAccount != null) && (args.dtCoaTreeView != null))
                                    {
                                        TzAccountTypeEnum eAccountType = (TzAccountTypeEnum)Convert.ToInt32((args.dtAccount.Rows[0]["accTypeFID"]));

                                        // Tree rows are used with index 0 as the account's own
                                        // names and higher indices as ever higher structure
                                        // levels. The search below climbs from index 1 until it
                                        // finds a key id that already exists, then inserts the
                                        // levels beneath it.
                                        List<TzCOATreeViewDataRow> listRows = new List<TzCOATreeViewDataRow>();
                                        foreach (DataRow accRow in args.dtCoaTreeView.Rows)
                                        {
                                            string sCode = Convert.ToString(accRow["code"]).Trim();
                                            TzCOATreeViewDataRow row = new TzCOATreeViewDataRow(accRow);
                                            listRows.Add(row);
                                        }
                                        int indexer = 0;
                                        var curNr = htCodeNotFound[posNr];
                                        int type;
                                        // Maps the account kind to the numeric type given to
                                        // AddNewKonto: liability 2, result 1, assets 0, inventory
                                        // 3, and anything else -1.
                                        switch (eAccountType)
                                        {
                                            case TzAccountTypeEnum.ATLiability: type = 2; break;
                                            case TzAccountTypeEnum.ATResult: type = 1; break;
                                            case TzAccountTypeEnum.ATAssets: type = 0; break;
                                            case TzAccountTypeEnum.ATInventory: type = 3; break;
                                            default: type = -1; break;
                                        }
                                        string Bez1 = listRows[indexer][TzCOATreeViewFilter.enumDesc1].StringTrimValue;
                                        string Bez2 = listRows[indexer][TzCOATreeViewFilter.enumDesc2].StringTrimValue;
                                        // The account is added through the read-write session,
                                        // whatever session the document is written to.
                                        result = mandant.AddNewKonto(curNr, Bez1, Bez2, type);

                                        if (result == 0)
                                        {
                                            AddToParse(TzTable.TableAccount);
                                            AlibabaStruktur struktur = mandantToPersist.GetStruktur();

                                            // With fewer than two tree rows, keyId is null and no
                                            // structure is searched, so the account counts as
                                            // failed.
                                            string keyId = (listRows.Count > indexer + 1) ? listRows[indexer + 1][TzCOATreeViewFilter.enumKeyId].StringTrimValue : null;
                                            bool structFound = (keyId != null) && (struktur.LoadByKeyId(keyId, 0) == 0);
                                            int keyNr = structFound ? struktur.KeyNr : -1;
                                            // Example with four rows: if row 1's key id is not
                                            // found, indexer becomes 1 and row 2 is tried, then
                                            // indexer becomes 2 and row 3 is tried. If row 3
                                            // exists, keyNr is its node and the loop stops; if no
                                            // row up to the last is found, the account fails with
                                            // result 1.
                                            while (!structFound && (indexer + 2 < listRows.Count))
                                            {
                                                indexer += 1;
                                                keyId = listRows[indexer + 1][TzCOATreeViewFilter.enumKeyId].StringTrimValue;
                                                structFound = (struktur.LoadByKeyId(keyId, 0) == 0);
                                                if (structFound)
                                                    keyNr = struktur.KeyNr;
                                            }

                                            if (structFound)
                                            {
                                                // Creates the missing levels from the found one
                                                // downwards. With indexer 2, row 2 is inserted under
                                                // row 3's node and reloaded to get its KeyNr, then
                                                // row 1 is inserted under row 2. Any insert or
                                                // reload failure stops the loop and fails the
                                                // account.
                                                for (; indexer > 0; indexer -= 1)
                                                {
                                                    keyId = listRows[indexer][TzCOATreeViewFilter.enumKeyId].StringTrimValue;
                                                    struktur.Bezeichnung = listRows[indexer][TzCOATreeViewFilter.enumDesc1].StringTrimValue;
                                                    struktur.Bezeichnung2 = listRows[indexer][TzCOATreeViewFilter.enumDesc2].StringTrimValue;
                                                    struktur.Typ = 0;
                                                    struktur.WurzelTyp = 0;
                                                    struktur.KeyId = keyId;
                                                    result = struktur.Einfugen(mandantToPersist, keyNr, 1);
                                                    if ((result != 0) || (struktur.LoadByKeyId(keyId, 0) != 0))
                                                    {
                                                        structFound = false;
                                                        break;
                                                    }
                                                    keyNr = struktur.KeyNr;
                                                }
                                            }
                                            else
                                                result = 1;

                                            if (structFound)
                                            {
                                                // Last, the account itself is added as a type 3 node
                                                // keyed by its number, under the lowest level
                                                // created or found.
                                                struktur.Typ = 3;
                                                struktur.KeyId = curNr;
                                                struktur.Bezeichnung = "";
                                                struktur.Bezeichnung2 = "";
                                                result = struktur.Einfugen(mandantToPersist, keyNr, 1);
                                                if (result == 0)
                                                    AddToParse(TzTable.TableStruct);
                                            }
                                            else
                                                result = 1;
                                        }
                                    }
                                    // Without data from the handler, result keeps the value left
                                    // by the earlier step; a nonzero value logs the account as not
                                    // exportable and blocks the retry.
                                    if (result != 0)
                                    {
                                        AddToLog(TzTable.TableAccount, TzLocalization.CreateText(160170, "Account {0} cannot be exported", htCodeNotFound[posNr]));
                                        createNotFoundAccounts = false;
                                    }
                                }

                                if (createNotFoundAccounts)
                                    result = beleg.Ersetzen(mandantToPersist);

                                // A retry that still returns 4 is logged as a link to a
                                // non-existing account.
                                if (result == 4)
                                {
                                    AddToLog(TzTable.TableTransaction, TzLocalization.CreateText(160169, "Transaction doc# {0} has link to non existing account", belegNr));
                                }
                            }


                            // 0 and 4 need no more logging here. Any other value is logged as an
                            // Ersetzen error, including 1 from a failed account step when no retry
                            // ran. Only a success on the first write counts the transaction.
                            switch (result)
                            {
                                case 0:
                                case 4:
                                    break;
                                default:
                                    AddToLog(TzTable.TableTransaction, "Error result beleg.Ersetzen, transaction " + belegNr + ", result " + result);
                                    break;
                            }
                        }
                        else
                        {
                            AddToParse(TzTable.TableTransaction);
                        }
					}
				}
				#endregion

			}
			finally
			{
				// Also runs when Export returns early, throws or is aborted, since a
				// ThreadAbortException still runs finally blocks.
				Logout();
			}
		}


		#endregion

		/// <summary>
		/// Counts one success for the table: on first use the table is created by name without
		/// columns, and each call adds one empty row.
		/// </summary>
		private void AddToParse(TzTable table)
		{
            string tableName = TzTableProvider.Instance.GetTableName(table);

            if (!ds_Parsing.Tables.Contains(tableName))
                ds_Parsing.Tables.Add(tableName);

            ds_Parsing.Tables[tableName].Rows.Add();
        }

        /// <summary>
        /// Adds the message to the table's TableParseInfo error log; the table must be one that
        /// Start put in hashTables.
        /// </summary>
        private void AddToLog(TzTable table, string message)
		{
			((TableParseInfo)hashTables[table]).AddError(message);
		}

		/// <summary>
		/// Process catches the abort and reports a cancel by the user; Export's finally still logs
		/// the sessions out.
		/// </summary>
		public void Abort()
		{
			if (exportThread != null)
				if (exportThread.IsAlive)
					exportThread.Abort();
		}



		#region EventRaising
		private void OnDataExported()
		{
			if (DataExported != null)
				DataExported();
		}

		private void OnBreakExport(string message, bool byUser, Exception ex)
		{
			if (BreakExport != null)
				BreakExport(message, byUser, ex);
		}
		#endregion

		#region CleanUp

		/// <summary>
		/// Stops a live worker before releasing threadSync and the copied tables; the sessions are
		/// not touched here, because Logout runs at the end of Export.
		/// </summary>
		protected virtual void Done()
		{
			if (exportThread != null)
			{
				if (exportThread.IsAlive)
					Abort();
				exportThread = null;
			}
			if (threadSync != null)
			{
				threadSync.Close();
				threadSync = null;
			}
			
			if (dtTransaction != null)
			{
				dtTransaction.Dispose();
				dtTransaction = null;
			}
			if (dtPosting != null)
			{
				dtPosting.Dispose();
				dtPosting = null;
			}

		}

		#endregion

		#region IDisposable Members

		public virtual void Dispose()
		{
			Done();
			GC.SuppressFinalize(this);
		}

		#endregion

	}
}
