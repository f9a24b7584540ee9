/*
 * Saves and deletes accounting transactions for a client request, reading the input tables from
 * the client's ds_in and writing results back through the same client object. bllSaveTransaction
 * reads the single transaction row and works out a user fiscal-year field from the transaction
 * type. For invoice and payment transactions it also prepares the matching Invoice, Payment or
 * PaymentRun rows. It imports them together with the transaction and postings in one ImportAdd
 * call, then reloads the saved rows for the output. bllDeleteTransaction checks access, collects
 * the requested IDs and any linked back-postings, and deletes them one by one in fiscal-period and
 * date order, stopping at the first error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using IxtaVik;

namespace JalraRex
{
	internal partial class OnAT : TransactionCommon
	{
		#region bllSaveTransaction
		/// <summary>
		/// Reads the Transaction and Posting tables from ds_in and returns the first error met, or
		/// NoError after the saved transaction, its postings, a UserSettings row, the number range
		/// and the fiscal-year defaults are added to the output.
		/// </summary>
		internal static TzCommandError bllSaveTransaction(TzNetClient TZ_CI)
		{
			TzCommandError lasterror;
			// Checks the request's Transaction table for the TransactionID, TransactionTypeFID and
			// NumberRangeFID fields before any row is read; later steps use only row 0.
			lasterror = TzDataManager.CheckInputValues((INetClient)TZ_CI, (Enum)TzTable.Transaction, 1, TzFilter.EmptyFilter | 
																				(Enum)TzTransactionFilter.TransactionID | 
																				(Enum)TzTransactionFilter.TransactionTypeFID |
																				(Enum)TzTransactionFilter.NumberRangeFID);
			if (lasterror != TzCommandError.NoError) { return lasterror; }

			DataSet dsIn = TZ_CI.ds_in;
			DataSet dsOut = TZ_CI.ds_out;
			TzDBManager TZ_DM = new TzDBManager((IDBInfo)TZ_CI, false);

			TzDataTable dtTransaction = new TzDataTable(dsIn.Tables["Transaction"]);
			TzDataTable dtPosting = new TzDataTable(dsIn.Tables["Posting"]);
			// Only the first transaction row is saved; any further rows in the input table are
			// ignored.
			TzDataRow drTransaction = dtTransaction.Rows[0];


			TzTransactionType transactionType = (TzTransactionType)drTransaction[(Enum)TzTransactionFilter.TransactionTypeFID].IntValue;
			Enum userFiscalYearField = null;
			// The incoming ID is kept before the save so it can be returned as
			// previousTransactionFID next to the ID the save produced.
			Guid guidTransaction = drTransaction.Guid;
			TzTransactionManager transManager;
			DataSet dsSave = new DataSet();

			// Chooses the user fiscal-year field passed to TransactionRowProcessing and, for
			// invoices and payments, fills dsSave with the extra rows to import; any other type
			// adds nothing here and leaves the field null.
			switch (transactionType)
			{
				case TzTransactionType.GlAccount:
					{
						userFiscalYearField = (Enum)TzUserFiscalYearFilter.TransactionGlAccount;
					} break;
				case TzTransactionType.BankAccount:
					{
						userFiscalYearField = (Enum)TzUserFiscalYearFilter.TransactionBankAccount;
					} break;
				case TzTransactionType.Invoice:
					{
						// The invoice shares the transaction's primary key, so it is looked up by
						// the transaction GUID.
						TZ_DM.Table = (Enum)TzTable.Invoice;
						TZ_DM.SelFlt = TZ_DM.SelFlt.All;
						TZ_DM.Criteria.Add((Enum)TzInvoiceFilter.InvoiceID, TzSQLOperator.Equal, drTransaction.PKey.GuidValue, true);

						DataTable dtInvoice = null;
						lasterror = TZ_DM.dbSelect(out dtInvoice);
						if (lasterror != TzCommandError.NoError) { return lasterror; }

						if (dtInvoice.Rows.Count > 0)
						{
							TzDataRow drInvoice = new TzDataRow(dtInvoice.Rows[0]);

							// Only Debitor and Creditor invoices set a fiscal-year field; any
							// other role leaves it null.
							switch ((TzPersonRole)(drInvoice[(Enum)TzInvoiceFilter.PersonRoleID].IntValue))
							{
								case TzPersonRole.Debitor:
									userFiscalYearField = (Enum)TzUserFiscalYearFilter.TransactionDebitor;
									break;
								case TzPersonRole.Creditor:
									userFiscalYearField = (Enum)TzUserFiscalYearFilter.TransactionCreditor;
									break;
							}
						}
						if (dtInvoice.Rows.Count > 0)
						{
							DataTable dtPostingTb = dsIn.Tables["Posting"];
							if (dtPostingTb != null && dtPostingTb.Rows.Count != 0)
							{
								DataRow[] drPostings = dtPostingTb.Select("", "postingIndex ASC");
								// The invoice total comes from the posting with the lowest
								// postingIndex only, as net amount plus VAT in both local and
								// foreign currency.
								decimal mnyTotalAmount = (decimal)drPostings[0]["amount"] + (decimal)drPostings[0]["vatAmount"];
								decimal mnyTotalAmountFC = (decimal)drPostings[0]["fcAmount"] + (decimal)drPostings[0]["vatFcAmount"];
								decimal curExchangeRate = (decimal)drPostings[0]["exchangeRate"];
								// The sign is flipped when the first posting's side does not match
								// the party role, for example a debit posting on a Creditor
								// invoice with amount 100 and VAT 20 gives a totalAmount of -120.
								if ((((bool)drPostings[0]["isDebit"] && (int)dtInvoice.Rows[0]["personRoleFID"] == (int)TzPersonRole.Creditor)) ||
									(!((bool)drPostings[0]["isDebit"]) && (int)dtInvoice.Rows[0]["personRoleFID"] == (int)TzPersonRole.Debitor))
								{
									mnyTotalAmount = -mnyTotalAmount;
									mnyTotalAmountFC = -mnyTotalAmountFC;
								}
								dtInvoice.Rows[0]["totalAmount"] = mnyTotalAmount;
								dtInvoice.Rows[0]["totalAmountFC"] = mnyTotalAmountFC;
								dtInvoice.Rows[0]["exchangeRate"] = curExchangeRate;
							}
						}

						// The invoice table is queued for import even when the lookup returned no
						// rows.
						dsSave.Tables.Add(dtInvoice);
					}
					break;
				case TzTransactionType.Payment:
					{
						decimal mnyCashAmount = 0, mnyBankAmount = 0, curExchangeRate = 1;
						int postingIndex = -1;
						string text = string.Empty;
						Hashtable htAccount = new Hashtable();
						ArrayList arInvoices = new ArrayList();
						TzPersonRole payPersonRole = TzPersonRole.NoAccess;
						TzPaymentTransactionType paymTransactionType = TzPaymentTransactionType.Standard;
						int partyFID = -1, bankAccountFID = -1;

						// An existing transaction is compared with its stored, unlocked copy in
						// the current fiscal year to see whether its fiscal period was changed.
						if (drTransaction.Guid != Guid.Empty)
						{
							TZ_DM = new TzDBManager((IDBInfo)TZ_CI, false);
							TZ_DM.Table = (Enum)TzTable.Transaction;
							TZ_DM.SelFlt = TZ_DM.SelFlt.Empty | (Enum)TzTransactionFilter.FiscalPeriodFID;
							TZ_DM.Criteria.Add((Enum)TzTransactionFilter.FiscalYearFID, TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
							TZ_DM.Criteria.Add((Enum)TzTransactionFilter.TransactionID, TzSQLOperator.Equal, drTransaction.Guid, true);
							TZ_DM.Criteria.Add((Enum)TzTransactionFilter.IsLocked, TzSQLOperator.Equal, 0, true);

							TzDataTable dtTrans = null;
							lasterror = TZ_DM.dbSelect(out dtTrans);
							if (lasterror != TzCommandError.NoError) { return lasterror; }

							if (dtTrans.Rows.Count > 0 &&
								dtTrans.Rows[0][(Enum)TzTransactionFilter.FiscalPeriodFID].IntValue != drTransaction[(Enum)TzTransactionFilter.FiscalPeriodFID].IntValue)
							{
								// A move to another period needs ECR access on transactions,
								// because the stored transaction is deleted first and then saved
								// again by the import below.
								if (!TZ_CI.Access(TzAccessArea.LMNTTransaction, TzAccessMethod.ECR))
								{
									return TzCommandError.NoPermission;
								}
								lasterror = DeleteTransactionByID(TZ_CI, TZ_CI.ClientID, drTransaction.Guid, false);
								if (lasterror != TzCommandError.NoError) { return lasterror; }
							}
						}


						// Postings are walked in postingIndex order, so the account chosen for the
						// payment depends on which non-invoice posting comes first.
						DataRow[] drPostings = dsIn.Tables["Posting"].Select("", "postingIndex ASC");
						decimal mnyTotalAmount = 0, mnyTotalAmountFC = 0;
						foreach (DataRow drPosting in drPostings)
						{
							// Postings that point at an invoice add to the payment totals, debits
							// plus and credits minus; for example a debit of 100 plus 8 VAT and a
							// credit of 30 give 78.
							if ((Guid)drPosting["invoiceFID"] != Guid.Empty)
							{
								if ((bool)drPosting["isDebit"])
								{
									mnyTotalAmount += (decimal)drPosting["amount"] + (decimal)drPosting["vatAmount"];
									mnyTotalAmountFC += (decimal)drPosting["fcAmount"] + (decimal)drPosting["vatFcAmount"];
								}
								else
								{
									mnyTotalAmount -= (decimal)drPosting["amount"] + (decimal)drPosting["vatAmount"];
									mnyTotalAmountFC -= (decimal)drPosting["fcAmount"] + (decimal)drPosting["vatFcAmount"];
								}
								arInvoices.Add((Guid)drPosting["invoiceFID"]);

							}
							else if ((postingIndex == -1) || ((postingIndex != -1) && !((bool)((DataRow)htAccount[postingIndex])["isMoneyAcc"])))
							{
								// Each account row is fetched once and cached by accountFID; a
								// posting whose account is already cached changes neither
								// postingIndex nor text.
								if (!htAccount.Contains((int)drPosting["accountFID"]))
								{
									DataTable dtAccountTb = null;
									TZ_DM.Table = (Enum)TzTable.Account;
									TZ_DM.SelFlt = TZ_DM.SelFlt.All;
									TZ_DM.FrnFlt = TZ_DM.FrnFlt.Empty | (Enum)TzAccountFrnFilter.BankAccountFID | (Enum)TzAccountFrnFilter.BankAccountLabel;
									TZ_DM.Criteria.Add((Enum)TzAccountFilter.AccountID, TzSQLOperator.Equal, (int)drPosting["accountFID"], true);

									lasterror = TZ_DM.dbSelect(out dtAccountTb);
									if (lasterror != TzCommandError.NoError) { return lasterror; }
									if (dtAccountTb.Rows.Count > 0)
									{
										htAccount.Add((int)drPosting["accountFID"], dtAccountTb.Rows[0]);
										// postingIndex holds an account ID, not a posting index,
										// and is later written as the payment's BankAccountFID.
										postingIndex = (int)drPosting["accountFID"];
										text = (string)drPosting["text"];
									}
								}
							}
						}

						if (arInvoices.Count == 0)
						{
							// no invoice postings - bank account transaction
							drTransaction[(Enum)TzTransactionFilter.TransactionTypeFID].Value = TzTransactionType.BankAccount;

							// Without invoice postings the transaction is retyped, and any Payment
							// and PaymentRun rows stored for it are deleted so that no payment
							// data is left behind.
							TZ_DM.Table = (Enum)TzTable.Payment;
							TZ_DM.Criteria.Add((Enum)TzPaymentFilter.TransactionFID, TzSQLOperator.Equal, drTransaction.PKey.GuidValue, true);

							lasterror = TZ_DM.dbDelete();
							if (lasterror != TzCommandError.NoError) { return lasterror; }

							TZ_DM.Table = (Enum)TzTable.PaymentRun;
							TZ_DM.Criteria.Add((Enum)TzPaymentRunFilter.TransactionFID, TzSQLOperator.Equal, drTransaction.PKey.GuidValue, true);
							lasterror = TZ_DM.dbDelete();
							if (lasterror != TzCommandError.NoError) { return lasterror; }
						}

						if (arInvoices.Count != 0)
						{
							if (mnyTotalAmount == 0 && mnyTotalAmountFC == 0)
							{
								// zero total - no money account
								postingIndex = -1;
							}

							DataTable dtTable = null;
							TZ_DM.Table = (Enum)TzTable.Invoice;
							TZ_DM.SelFlt = TZ_DM.SelFlt.Empty | (Enum)TzInvoiceFilter.PersonRoleID | (Enum)TzInvoiceFilter.PartyFID;
							TZ_DM.FrnFlt = TZ_DM.FrnFlt.Empty | (Enum)TzInvoiceFrnFilter.BankAccountFID;
							// All referenced invoices are read in one query to find the paying
							// party, its role and a bank account.
							TZ_DM.Criteria.Add((Enum)TzInvoiceFilter.InvoiceID, TzSQLOperator.InList, arInvoices, true);

							lasterror = TZ_DM.dbSelect(out dtTable);
							if (lasterror != TzCommandError.NoError) { return lasterror; }


							foreach (DataRow rInvoice in dtTable.Rows)
							{
								// The first invoice sets party and role; any invoice for another
								// party clears partyFID to -1 and marks the payment as Multiple,
								// which then stays set for the rest of the loop.
								if (partyFID == -1 && payPersonRole == TzPersonRole.NoAccess)
								{
									partyFID = (int)rInvoice["partyFID"];
									payPersonRole = (TzPersonRole)(int)rInvoice["personRoleFID"];
								}
								else
								{
									if (partyFID != (int)rInvoice["partyFID"])
									{
										partyFID = -1;
										paymTransactionType = TzPaymentTransactionType.Multiple;
									}
								}
								// The bank account comes from the first invoice whose
								// bankAccountFID is not -1 and is used only for a new payment run.
								if (bankAccountFID == -1)
								{
									bankAccountFID = (int)rInvoice["bankAccountFID"];
								}
							}
							// A Payment row is built only when at least one invoice was found,
							// because only then is the role set.
							if (payPersonRole != TzPersonRole.NoAccess)
							{
								if (postingIndex != -1)
								{
									// The exchange rate starts from the money account's
									// currencyRate and is recalculated from the two totals and the
									// account's currencyUnit only when a foreign-currency total
									// exists.
									curExchangeRate = (decimal)((DataRow)htAccount[postingIndex])["currencyRate"];
									if (mnyTotalAmountFC != 0)
									{
										TzFormat.CalcRate(mnyTotalAmount, mnyTotalAmountFC, (decimal)((DataRow)htAccount[postingIndex])["currencyUnit"], ref curExchangeRate);
									}

									// Debitor payments store the totals with the opposite sign;
									// with no money account chosen, neither the rate nor the signs
									// change.
									if (payPersonRole == TzPersonRole.Debitor)
									{
										mnyTotalAmount *= -1;
										mnyTotalAmountFC *= -1;
									}
								}

								DataTable dtPayment = null;

								// A transaction that already has a key may have a stored payment
								// whose text and type are reused below.
								if (drTransaction.PKey.GuidValue != Guid.Empty)
								{
									TZ_DM.Table = (Enum)TzTable.Payment;
									TZ_DM.SelFlt = TZ_DM.SelFlt.All;
									TZ_DM.Criteria.Add((Enum)TzPaymentFilter.TransactionFID, TzSQLOperator.Equal, drTransaction.PKey.GuidValue, true);

									lasterror = TZ_DM.dbSelect(out dtPayment);
									if (lasterror != TzCommandError.NoError) { return lasterror; }
								}

								if (dtPayment != null && dtPayment.Rows.Count > 0)
								{
									// The stored text fills in only when no posting text was
									// picked up.
									if (text.Trim() == string.Empty)
									{
										text = (string)dtPayment.Rows[0]["text"];
									}
									// A Multiple type found from the invoices wins; otherwise the
									// stored payment's type is kept, and it can turn on the
									// payment-run branch below.
									if (paymTransactionType == TzPaymentTransactionType.Standard)
									{
										paymTransactionType = (TzPaymentTransactionType)(int)dtPayment.Rows[0]["paymentTransactionTypeFID"];
									}
								}

								// The payment is rebuilt in full from the computed values and
								// queued for import alongside the transaction.
								TzDataRow drPayment = new TzDataRow(TzTable.Payment);
								drPayment[(Enum)TzPaymentFilter.BankAccountFID].Value = postingIndex;
								drPayment[(Enum)TzPaymentFilter.Amount].Value = mnyTotalAmount;
								drPayment[(Enum)TzPaymentFilter.FCAmount].Value = mnyTotalAmountFC;
								drPayment[(Enum)TzPaymentFilter.PartyFID].Value = partyFID;
								drPayment[(Enum)TzPaymentFilter.TransactionFID].Value = drTransaction.PKey.GuidValue;

								drPayment[(Enum)TzPaymentFilter.CurrencyRate].Value = curExchangeRate;
								drPayment[(Enum)TzPaymentFilter.PaymentTransactionTypeFID].Value = (int)paymTransactionType;
								drPayment[(Enum)TzPaymentFilter.PersonRoleFID].Value = payPersonRole;
								drPayment[(Enum)TzPaymentFilter.Text].Value = text;

								dsSave.Tables.Add(drPayment.ExportToDataTable());

								if (paymTransactionType != TzPaymentTransactionType.Standard)
								{
									DataTable dtPaymRun = null;
									if (drTransaction.PKey.GuidValue != Guid.Empty)
									{
										TZ_DM.Table = (Enum)TzTable.PaymentRun;
										TZ_DM.SelFlt = TZ_DM.SelFlt.All;
										TZ_DM.Criteria.Add((Enum)TzPaymentRunFilter.TransactionFID, TzSQLOperator.Equal, drTransaction.PKey.GuidValue, true);

										lasterror = TZ_DM.dbSelect(out dtPaymRun);
										if (lasterror != TzCommandError.NoError) { return lasterror; }
									}

									TzDataRow drPaymRun = new TzDataRow(TzTable.PaymentRun);
									// An existing payment run is imported as it is; otherwise a
									// new one is built from the invoice bank account, the
									// transaction key and its number range.
									if (dtPaymRun != null && dtPaymRun.Rows.Count > 0)
									{
										drPaymRun.Import(dtPaymRun.Rows[0]);
									}
									else
									{
										drPaymRun[(Enum)TzPaymentRunFilter.BankAccountFID].Value = bankAccountFID;
										drPaymRun[(Enum)TzPaymentRunFilter.IsDispatched].Value = false;
										drPaymRun[(Enum)TzPaymentRunFilter.IsCancled].Value = false;
										drPaymRun[(Enum)TzPaymentRunFilter.IsDispatched].Value = false;
										drPaymRun[(Enum)TzPaymentRunFilter.TransactionFID].Value = drTransaction.PKey.GuidValue;
										drPaymRun[(Enum)TzPaymentRunFilter.NumberRangeFID].Value = drTransaction[(Enum)TzTransactionFilter.NumberRangeFID].Value;
									}

									// A payment run is saved only when it has a bank account, so
									// invoices without one give a payment and no run.
									if (drPaymRun[(Enum)TzPaymentRunFilter.BankAccountFID].IntValue != -1)
									{
										dsSave.Tables.Add(drPaymRun.ExportToDataTable());
									}
								}
							}
						}
					}
					break;
			}


			// Gets the user fiscal-year field chosen above; it is null for payments, even for
			// those retyped as bank-account transactions.
			lasterror = TransactionRowProcessing(TZ_CI, drTransaction, userFiscalYearField, null);
			if (lasterror != TzCommandError.NoError) { return lasterror; }

			// The number range ID is read from the processed row now, because drTransaction is not
			// used again after the import.
			int numRange = drTransaction[(Enum)TzTransactionFrnFilter.NumberRangeID].IntValue;

			dsSave.Tables.Add(dtTransaction.Export());
			dsSave.Tables.Add(dtPosting.Export());

			TzDataManager dmManager = new TzDataManager(TZ_CI, true);

			// Any invoice, payment or payment-run table is imported in one ImportAdd call together
			// with the transaction and posting tables.
			lasterror = dmManager.Import(TzImportKind.ImportAdd,
												TzFilter.EmptyFilter | (Enum)TzTable.Transaction, dsSave, false);
			if (lasterror != TzCommandError.NoError) { return lasterror; }

			dsSave.Dispose();
			dsSave = null;

			// The transaction manager created by the import provides the saved ID, whether the
			// save was an insert, and any new currency rate.
			transManager = (dmManager.GetManager(TzTable.Transaction) as TzTransactionManager);

			TZ_DM.Table = (Enum)TzTable.Transaction;
			TZ_DM.SelFlt = TZ_DM.SelFlt.All;
			TZ_DM.FrnFlt = TZ_DM.FrnFlt.Empty;
			// The transaction and postings are read back by the saved ID, so the output shows what
			// was stored rather than the request.
			TZ_DM.Criteria.Add((Enum)TzTransactionFilter.TransactionID, TzSQLOperator.Equal, transManager.lastTransactionID, true);

			dtTransaction = null;
			lasterror = TZ_DM.dbSelect(out dtTransaction);
			if (lasterror != TzCommandError.NoError) { return lasterror; }


			TZ_DM.Table = (Enum)TzTable.Posting;
			TZ_DM.SelFlt = TZ_DM.SelFlt.Empty |
			(Enum)TzPostingFilter.PostingID |
			(Enum)TzPostingFilter.AccountFID |
			(Enum)TzPostingFilter.PartyFID |
			(Enum)TzPostingFilter.InvoiceFID |
			(Enum)TzPostingFilter.LodgementFID |
			(Enum)TzPostingFilter.Text |
			(Enum)TzPostingFilter.ProductFID |
			(Enum)TzPostingFilter.Quantity |
			(Enum)TzPostingFilter.UomFID |
			(Enum)TzPostingFilter.DiscountRate |
			(Enum)TzPostingFilter.TaxGroupFID |
			(Enum)TzPostingFilter.IsDebit |
			(Enum)TzPostingFilter.Amount |
			(Enum)TzPostingFilter.TransactionFID |
			(Enum)TzPostingFilter.VatRate |
			(Enum)TzPostingFilter.VatAmount |
			(Enum)TzPostingFilter.FCAmount |
			(Enum)TzPostingFilter.VatFCAmount |
			(Enum)TzPostingFilter.CostCenterFID |
			(Enum)TzPostingFilter.PostingIndex;
			TZ_DM.FrnFlt = TZ_DM.FrnFlt.Empty |
			(Enum)TzPostingFrnFilter.FiscalPeriodIndex |
			(Enum)TzPostingFrnFilter.PostingTypeID |
			(Enum)TzPostingFrnFilter.IsMoneyAmount |
			(Enum)TzPostingFrnFilter.CurrencyFID |
			(Enum)TzPostingFrnFilter.AccountKey |
			(Enum)TzPostingFrnFilter.SortedIndex|
			(Enum)TzPostingFrnFilter.PartyKey|
			(Enum)TzPostingFrnFilter.InvoiceNumber;

			TZ_DM.Criteria.Add((Enum)TzPostingFilter.TransactionFID, TzSQLOperator.Equal, transManager.lastTransactionID, true);
			// Postings are returned in postingIndex order, the same order used when building the
			// payment.
			TZ_DM.Order.Add((Enum)TzPostingFilter.PostingIndex);

			dtPosting = null;

			lasterror = TZ_DM.dbSelect(out dtPosting);
			if (lasterror != TzCommandError.NoError) { return lasterror; }

			TZ_DM.Table = (Enum)TzTable.NumberRange;
			TZ_DM.SelFlt = TZ_DM.SelFlt.All;
			// The number range is limited to the calling client so the output carries only that
			// client's row.
			TZ_DM.Criteria.Add((Enum)TzNumRangeFilter.NumberRangeID, TzSQLOperator.Equal, numRange, true);
			TZ_DM.Criteria.Add((Enum)TzNumRangeFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);

			DataTable dtNumRange = null;

			lasterror = TZ_DM.dbSelect(out dtNumRange);
			if (lasterror != TzCommandError.NoError) { return lasterror; }

			lasterror = GetFiscalYearDefaults(TZ_CI, TZ_CI.ds_out);
			if (lasterror != TzCommandError.NoError) { return lasterror; }

			// Builds a one-row table that tells the caller the new and previous transaction IDs
			// and whether the save was an insert.
			DataTable dtUserSettings = new DataTable("UserSettings");
			dtUserSettings.Rows.Add(dtUserSettings.NewRow());
			dtUserSettings.Columns.Add("previousTransactionFID", typeof(Guid));
			dtUserSettings.Columns.Add("lastTransactionFID", typeof(Guid));
			dtUserSettings.Columns.Add("isLastInsert", typeof(bool));
			dtUserSettings.Rows[0]["lastTransactionFID"] = transManager.lastTransactionID;
			dtUserSettings.Rows[0]["previousTransactionFID"] = guidTransaction;
			dtUserSettings.Rows[0]["isLastInsert"] = transManager.isLastInsert;

			// The currency rate table is returned only when the import produced one.
			if (transManager.lastCurrencyRate != null)
			{
				TZ_CI.AddOutTable(transManager.lastCurrencyRate);
			}

			TZ_CI.AddOutTable(dtTransaction);
			TZ_CI.AddOutTable(dtPosting);
			TZ_CI.AddOutTable(dtUserSettings, null, true);
			TZ_CI.AddOutTable(dtNumRange, null, true);

			return lasterror;

		}
		#endregion

		#region bllDeleteTransaction
		/// <summary>
		/// Deletes every transaction listed in the request's Transaction table and returns the
		/// first error met, or NoError with a copy of the input table in ds_out.
		/// </summary>
		internal static TzCommandError bllDeleteTransaction(TzNetClient TZ_CI)
		{
			TzCommandError lasterror = TzCommandError.NoError;

			DataSet dsIn = TZ_CI.ds_in;
			DataSet dsOut = TZ_CI.ds_out;

			// Each input row must provide a Guid transactionID column.
			lasterror = SQLTransaction.CheckInputValues(dsIn,
														"Transaction",
														-1,
														new TzParameter("transactionID", typeof(Guid)));
			if (lasterror != TzCommandError.NoError) { return lasterror; }



			DataTable dtStg = dsIn.Tables["Settings"];
			bool isMoneyMode = false;

			// isMoneyMode is read only when the Settings table passes the check for a Boolean
			// isMoneyMode column; otherwise normal transaction access is required.
			if (SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Settings", 1, "isMoneyMode", "System.Boolean") == TzCommandError.NoError)
			{
				isMoneyMode = Convert.ToBoolean(dtStg.Rows[0]["isMoneyMode"]);
			}

			if (isMoneyMode)
			{
				if (!TZ_CI.Access(TzAccessArea.LMNTMoneyTransaction, TzAccessMethod.ECR))
				{
					return TzCommandError.NoPermission;
				}
			}
			else
			{
				if (!TZ_CI.Access(TzAccessArea.LMNTTransaction, TzAccessMethod.ECR))
				{
					return TzCommandError.NoPermission;
				}
			}



			TzDBManager TZ_DM = new TzDBManager((IxtaVik.IDBInfo)TZ_CI, false);
			DataTable dtTransactions = dsIn.Tables["Transaction"];

			DataTable dtSettings = TZ_CI.ds_in.Tables["Settings"];
			// delBackPosting defaults to false when there is no Settings table or no such column,
			// so linked back-postings then block the delete.
			bool isDeleteBackPosting = (dtSettings != null &&
									dtSettings.Columns.Contains("delBackPosting"))
									? (bool)dtSettings.Rows[0]["delBackPosting"]
									: false;

			List<Guid> lsTransactions = new List<Guid>(dtTransactions.Rows.Count);

			// Empty IDs and duplicates are dropped so each transaction is handled once.
			foreach (DataRow drTransaction in dtTransactions.Rows)
			{
				Guid guidTransaction = (Guid)drTransaction["transactionID"];
				if (guidTransaction != Guid.Empty && !lsTransactions.Contains(guidTransaction))
				{
					lsTransactions.Add(guidTransaction);
				}
			}

			DataTable dtBackTransactionLinks = null;
			TZ_DM.Table = (Enum)TzTable.TransactionLink;
			TZ_DM.SelFlt = TZ_DM.SelFlt.Empty | (Enum)TzTransactionLinkFilter.LinkedTransactionFID;
			TZ_DM.Criteria.Add((Enum)TzTransactionLinkFilter.TransactionFID, TzSQLOperator.InList, lsTransactions, true);
			lasterror = TZ_DM.dbSelect(out dtBackTransactionLinks);
			if (lasterror != TzCommandError.NoError) { return lasterror; }

			// Any linked transaction found with delBackPosting off stops the whole request before
			// anything is deleted.
			foreach (DataRow drBackTransactionLink in dtBackTransactionLinks.Rows)
			{
				Guid fidBackLink = (Guid)drBackTransactionLink["linkedTransactionFID"];
				if (!isDeleteBackPosting)
				{
					return TzCommandError.ExistBackPostingTransaction;
				}
				if (fidBackLink != Guid.Empty && !lsTransactions.Contains(fidBackLink))
				{
					// Linked transactions are put at the front of the list; the select below
					// orders deletion by fiscal period and date, latest first, so a reversal
					// (dated after its booking) is deleted before the booking its link starts from.
					lsTransactions.Insert(0, fidBackLink);
				}
			}


			TZ_DM.Table = (Enum)TzTable.Transaction;
			TZ_DM.SelFlt = TZ_DM.SelFlt.Empty |
			(Enum)TzTransactionFilter.TransactionTypeFID |
			(Enum)TzTransactionFilter.FiscalPeriodFID |
			(Enum)TzTransactionFilter.TransactionID |
			(Enum)TzTransactionFilter.NumberRangeFID |
			(Enum)TzTransactionFilter.NumberSuffix |
			(Enum)TzTransactionFilter.IsLocked;
			TZ_DM.Criteria.Add((Enum)TzTransactionFilter.TransactionID, TzSQLOperator.InList, lsTransactions, true);
			// Deletion order comes from this sort, not from the list order: latest fiscal period
			// first, then latest document date.
			TZ_DM.Order.Add((Enum)TzTransactionFilter.FiscalPeriodFID, SortOrder.Descending);
			TZ_DM.Order.Add((Enum)TzTransactionFilter.DocDate, SortOrder.Descending);

			TzDataTable dtTrans = null;
			lasterror = TZ_DM.dbSelect(out dtTrans);
			if (lasterror != TzCommandError.NoError) { return lasterror; }


			// The loop returns at the first failure, and transactions handled before it have
			// already been passed to DeleteTransactionByID.
			foreach (TzDataRow drTrans in dtTrans.Rows)
			{
				Guid guidDelTrans = drTrans.Guid;
				TzTransactionType tranType = (TzTransactionType)drTrans[(Enum)TzTransactionFilter.TransactionTypeFID].IntValue;

				// A locked transaction stops the request at that point.
				if (drTrans[(Enum)TzTransactionFilter.IsLocked].BooleanValue)
				{
					return TzCommandError.DelTransactionIsLocked;
				}
				switch (tranType)
				{
          case TzTransactionType.Invoice:
            // An invoice transaction that still has an invoice row with its ID gets
            // DeleteWithInvoice, which the check after the switch returns.
            int countStock = 0;
            TZ_DM.Table = (Enum)TzTable.Invoice;
            TZ_DM.SelFlt = TZ_DM.SelFlt.All;
            TZ_DM.Criteria.Add((Enum)TzInvoiceFilter.InvoiceID, TzSQLOperator.Equal, guidDelTrans, true);
            lasterror = TZ_DM.dbCount(out countStock);
            if (lasterror != TzCommandError.NoError) { return lasterror; }
            if (countStock > 0)
            {
              lasterror = TzCommandError.DeleteWithInvoice;
            }
            break;
					case TzTransactionType.Payment:
						TzDataTable dtPayment = null;
						TZ_DM.Table = (Enum)TzTable.Payment;
						TZ_DM.SelFlt = TZ_DM.SelFlt.Empty |
						(Enum)TzPaymentFilter.PaymentTransactionTypeFID |
						(Enum)TzPaymentFilter.Amount;
						TZ_DM.Criteria.Add((Enum)TzPaymentFilter.TransactionFID, TzSQLOperator.Equal, guidDelTrans, true);
						lasterror = TZ_DM.dbSelect(out dtPayment);
						if (lasterror != TzCommandError.NoError) { return lasterror; }

						if (dtPayment.Rows.Count > 0)
						{
							// Only the first payment row's type is checked; Advance and Multiple
							// payments cannot be deleted here, while other types have their
							// payment removed before the transaction.
							TzPaymentTransactionType payTransType = (TzPaymentTransactionType)dtPayment.Rows[0][(Enum)TzPaymentFilter.PaymentTransactionTypeFID].IntValue;

							switch (payTransType)
							{
								case TzPaymentTransactionType.Advance:
									return TzCommandError.DeleteWithAdvancePay;
								case TzPaymentTransactionType.Multiple:
									return TzCommandError.DeleteWithMultiplePay;
							}
						}
						lasterror = OnPayment.DeletePaymentByID(TZ_CI, guidDelTrans, false);
						break;
				}
				// Catches the invoice and payment results before the transaction row itself is
				// deleted.
				if (lasterror != TzCommandError.NoError) { return lasterror; }

				lasterror = DeleteTransactionByID(TZ_CI, TZ_CI.ClientID, guidDelTrans, false);
				if (lasterror != TzCommandError.NoError) { return lasterror; }
			}

			// The caller gets its own request rows back, not the expanded list that includes
			// linked transactions.
			TZ_CI.ds_out.Tables.Add(dtTransactions.Copy());

			return lasterror;
		}
		#endregion
	}
}
