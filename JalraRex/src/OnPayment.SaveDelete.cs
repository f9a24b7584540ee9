/*
 * Saves and deletes payment transactions, and flags payment runs as printed, file-created or sent.
 * SavePayment takes the first Payment and Transaction rows of the input set. It picks a joker type
 * and fiscal-year filter from the payment transaction type and person role, and resolves the
 * discount, write-off and fee accounts from input columns or the client's defaults.
 * ParseInvoiceToPosting then builds the postings, and everything is imported as one data set
 * through TzDataManager before the stored rows are reloaded into the output set. Delete checks
 * type, access and validation per payment before removing it; the three Set methods update
 * PaymentRun flags for the listed payment ids.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
	internal partial class OnPayment : SQLTransaction
	{
		/// <summary>
		/// Each step returns its error at once, so ds_out only gains the Transaction, Posting,
		/// Payment and UserSettings rows once every step has succeeded. Only row 0 of the Payment
		/// and Transaction input tables is read, so a second row in either is ignored.
		/// </summary>
		internal static TzCommandError SavePayment(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
		{
			Guid n_CurrentTransactionID;
			// PreparePayment yields the payment run number, with -1 meaning no run (tested before
			// the PaymentRun row is built), and the document date used for that run row.
			TzCommandError error = PreparePayment(ds_in, ds_out, TZ_CI, out int n_PaymentRunNumber, out DateTime t_DocDate);
			if (error != TzCommandError.None)
				return error;
			DataTable dt_Transaction = ds_in.Tables["Transaction"];
			DataTable dt_Payment = ds_in.Tables["Payment"];
			// The payment's accountFID is kept as n_DebitCurrency; it becomes the stored Payment's
			// AccountFID and is also handed to ParseInvoiceToPosting.
			int n_DebitCurrency = (int)dt_Payment.Rows[0]["accountFID"];
			int n_PaymentRole = (int)dt_Payment.Rows[0]["personRoleFID"];
			int n_PaymentPartyComponentID = (int)dt_Payment.Rows[0]["partyFID"];
			bool b_AutoVAT = (bool)dt_Transaction.Rows[0]["vatAutoDefault"];
			int n_PaymentTransactionType = (int)dt_Payment.Rows[0]["paymentTransactionTypeFID"];
			DataTable dt_PaymentDetails = ds_in.Tables["PaymentDetail"];

			// The fee stays 0 unless the input Payment table carries a fee column; the null
			// threshold and the -1 difference are passed unchanged to ParseInvoiceToPosting.
			decimal n_PaymentFee = 0;
			decimal? n_WriteOffThreshold = null;
			decimal n_AutoPaymentDifference = -1;

			// When the fee column is present its value must be a decimal, since a DBNull there
			// makes the cast throw.
			if (dt_Payment.Columns.Contains("fee"))
				n_PaymentFee = (decimal)dt_Payment.Rows[0]["fee"];

			// Validate input values
			error=CheckOnInputValues(ds_in, "Transaction", 1, "transactionID", "System.Guid");
			if (error != TzCommandError.None)
				return error;

			// The same TZ_DB serves every query below; each query sets Table and the select
			// filters again before calling dbSelect.
			TzDBManager TZ_DB = new TzDBManager(TZ_CI);

			DataTable dt_TransIn;
			TzDataRow r_Transaction;

			dt_TransIn = ds_in.Tables["Transaction"];
			r_Transaction = new TzDataRow(dt_TransIn.Rows[0]);

			// Both ids start as the input transaction's Guid; the original is reported at the end
			// as previousTransactionFID, while the reloads use the id the import manager reports.
			n_CurrentTransactionID = r_Transaction.Guid;
			Guid n_OrgTransactionID = r_Transaction.Guid;

			Enum selformat1 = null;

			// Payment always maps to ESR jokers and the debitor payment filter, whatever the role.
			// Inbound and PaymentRun choose the client or supplier filter by role, and other roles
			// leave selformat1 null. Any other transaction type keeps InboundPayment with a null
			// joker type.
			TzJokerType e_JokerType = TzJokerType.InboundPayment;
			Type t_JokerType = null;
			switch (n_PaymentTransactionType)
			{
				case (int)TzPaymentTransactionType.Payment:
					e_JokerType = TzJokerType.ESR;
					t_JokerType = typeof(TzESRJokers);
					selformat1 = TzUserFiscalYearFilter.PaymentsDebitor;
					break;
				case (int)TzPaymentTransactionType.Inbound:
					e_JokerType = TzJokerType.InboundPayment;
					t_JokerType = typeof(TzPaymentJokers);
					switch ((TzPersonRole)n_PaymentRole)
					{
						case TzPersonRole.Debitor:
							selformat1 = TzUserFiscalYearFilter.PaymentsClient;
							break;
						case TzPersonRole.Creditor:
							selformat1 = TzUserFiscalYearFilter.PaymentsSupplier;
							break;
					}
					break;
				case (int)TzPaymentTransactionType.PaymentRun:
					e_JokerType = TzJokerType.OutboundPayment;
					t_JokerType = typeof(TzPaymentRunJokers);
					switch ((TzPersonRole)n_PaymentRole)
					{
						case TzPersonRole.Debitor:
							selformat1 = TzUserFiscalYearFilter.PaymentRunsClient;
							break;
						case TzPersonRole.Creditor:
							selformat1 = TzUserFiscalYearFilter.PaymentRunsSupplier;
							break;
					}
					// For a payment run on an existing transaction, the stored text id is read.
					// When the stored row exists and its text id differs from the input's, the old
					// transaction is deleted before saving. That requires Delete access on the
					// client area for debitors; every other role is checked against the supplier
					// area.
					if (r_Transaction.Guid != Guid.Empty)
					{
						TZ_DB.Table = TzTable.Transaction;
						TZ_DB.SelFlt = TZ_DB.SelFlt.Empty | TzTransactionFilter.TransactionTextID;
						TZ_DB.Criteria.Add(TzTransactionFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
						TZ_DB.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.Equal, r_Transaction.Guid, true);
						TzDataTable dt_TransDB;

						error =TZ_DB.dbSelect(out dt_TransDB);
						if (error != TzCommandError.None)
							return error;

						if (dt_TransDB.Rows.Count > 0 && dt_TransDB.Rows[0][TzTransactionFilter.TransactionTextID].IntValue != r_Transaction[TzTransactionFilter.TransactionTextID].IntValue)
						{
							if ((TzPersonRole)n_PaymentRole == TzPersonRole.Debitor)
							{
								if (TZ_CI.Access(TzAccessArea.PaymentRun_Client, TzAccessMethod.Delete) == false)
									return TzCommandError.Access;
							}
							else
							{
								if (TZ_CI.Access(TzAccessArea.PaymentRun_Supplier, TzAccessMethod.Delete) == false)
									return TzCommandError.Access;
							}
							error = OnAT.DeleteTransactionByID(TZ_CI, TZ_CI.ClientID, r_Transaction.Guid, false);
							if (error != TzCommandError.None)
								return error;
						}
					}
					break;
			}

			// Create the predefined posting schema, which we might fill with missing postings
			DataTable dt_PostIn = CreatePostingSchema(n_CurrentTransactionID);

			// Get the accounts: from input parameter or from the defaults
			int n_DefDebtorDiscountAccountFID = -1;
			// Each of the three accounts comes from its input Payment column when present,
			// otherwise from the client's defaults. The discount and write-off defaults follow the
			// role, with any non-debitor role reading the creditor column.
			int n_DefDebtorWriteOffAccountFID = -1;
			int n_DefFeeAccountFID = -1;
			DataTable dt_Defaults;

			TZ_DB.Table = TzTable.IsDefault;
			// The client's defaults as TzIsDefaultManager writes them (its fee account, defFeeAccountFID, in the purchase account's column).
			TZ_DB.SelFlt = TZ_DB.SelFlt.Empty | TzIsDefaultFilter.IsDefaultDebtorDiscountAccountFID | TzIsDefaultFilter.IsDefaultCreditorDiscountAccountFID | TzIsDefaultFilter.IsDefaultDebtorWriteOffAccountFID | TzIsDefaultFilter.IsDefaultCreditorWriteOffAccountFID | TzIsDefaultFilter.IsDefaultPurchaseAccountFID | TzIsDefaultFilter.VATBaseAccount | TzIsDefaultFilter.IsDefaultCurrencyFID;
			TZ_DB.Criteria.Add(TzIsDefaultFilter.CompanyID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			error = TZ_DB.dbSelect(out dt_Defaults);
			if (error != TzCommandError.None)
				return error;

			if (dt_Payment.Columns.Contains("discountAccountFID"))
			{
				n_DefDebtorDiscountAccountFID = (int)dt_Payment.Rows[0]["discountAccountFID"];
			}
			else if ((TzPersonRole)n_PaymentRole == TzPersonRole.Debitor)
			{
				// The defaults are read from row 0, so the client must have a defaults row or this
				// indexing throws.
				n_DefDebtorDiscountAccountFID = (int)dt_Defaults.Rows[0]["isDefaultDebtorDiscountAccountFID"];
			}
			else
				n_DefDebtorDiscountAccountFID = (int)dt_Defaults.Rows[0]["isDefaultCreditorDiscountAccountFID"];

			if (dt_Payment.Columns.Contains("writeOffAccountFID"))
			{
				n_DefDebtorWriteOffAccountFID = (int)dt_Payment.Rows[0]["writeOffAccountFID"];
			}
			else if ((TzPersonRole)n_PaymentRole == TzPersonRole.Debitor)
			{
				n_DefDebtorWriteOffAccountFID = (int)dt_Defaults.Rows[0]["isDefaultDebtorWriteOffAccountFID"];
			}
			else
				n_DefDebtorWriteOffAccountFID = (int)dt_Defaults.Rows[0]["isDefaultCreditorWriteOffAccountFID"];

			if (dt_Payment.Columns.Contains("feeAccountFID"))
			{
				n_DefFeeAccountFID = (int)dt_Payment.Rows[0]["feeAccountFID"];
			}
			else
				n_DefFeeAccountFID = (int)dt_Defaults.Rows[0]["isDefaultPurchaseAccountFID"];

			// Each lookup matches the chosen value against AccountNo and adds the journal and
			// itemization currency flags, giving one table per account for ParseInvoiceToPosting.
			TZ_DB.Table = TzTable.Account;
			TZ_DB.SelFlt = TZ_DB.SelFlt.Empty | TzAccountFilter.AccountNo | TzAccountFilter.AccountGroupFID;
			TZ_DB.FrnFlt = TZ_DB.FrnFlt.Empty | TzAccountFrnFilter.IsAccountJournalCurrency | TzAccountFrnFilter.IsAccountItemizationCurrency;
			TZ_DB.Criteria.Add(TzAccountFilter.AccountNo, TzSQLOperator.Equal, n_DefDebtorDiscountAccountFID, true);
			DataTable dt_DebtorDiscount;

			error = TZ_DB.dbSelect(out dt_DebtorDiscount);
			if (error != TzCommandError.None)
				return error;

			TZ_DB.Table = TzTable.Account;
			TZ_DB.SelFlt = TZ_DB.SelFlt.Empty | TzAccountFilter.AccountNo | TzAccountFilter.AccountGroupFID;
			TZ_DB.FrnFlt = TZ_DB.FrnFlt.Empty | TzAccountFrnFilter.IsAccountJournalCurrency | TzAccountFrnFilter.IsAccountItemizationCurrency;
			TZ_DB.Criteria.Add(TzAccountFilter.AccountNo, TzSQLOperator.Equal, n_DefFeeAccountFID, true);
			DataTable dt_FeeAccount;

			error = TZ_DB.dbSelect(out dt_FeeAccount);
			if (error != TzCommandError.None)
				return error;

			TZ_DB.Table = TzTable.Account;
			TZ_DB.SelFlt = TZ_DB.SelFlt.Empty | TzAccountFilter.AccountNo | TzAccountFilter.AccountGroupFID;
			TZ_DB.FrnFlt = TZ_DB.FrnFlt.Empty | TzAccountFrnFilter.IsAccountJournalCurrency | TzAccountFrnFilter.IsAccountItemizationCurrency;
			TZ_DB.Criteria.Add(TzAccountFilter.AccountNo, TzSQLOperator.Equal, n_DefDebtorWriteOffAccountFID, true);
			DataTable dt_WriteOffAccount;

			error = TZ_DB.dbSelect(out dt_WriteOffAccount);
			if (error != TzCommandError.None)
				return error;

			// ParseInvoiceToPosting fills dt_PostIn and may rework dt_PaymentDetails, both passed
			// by ref. It returns the payment text, the amounts in payment, local and client
			// currency, the currency decimals, and whether the entered amount fits the detail sum.
			// The document date passed here is the input one, before any payment-run override.
			error = ParseInvoiceToPosting(TZ_CI, ref dt_PostIn, ref dt_PaymentDetails, dt_Defaults, dt_DebtorDiscount, dt_WriteOffAccount, dt_FeeAccount, (TzPersonRole)n_PaymentRole, e_JokerType, t_JokerType, b_AutoVAT, out string s_Text, r_Transaction[TzTransactionFilter.DocDate].DateValue, n_PaymentFee, n_WriteOffThreshold, n_AutoPaymentDifference, n_DebitCurrency, out decimal n_PaymentAmount, out decimal n_PaymentAmountLocalCurrency, out decimal n_PaymentAmountClient, out int n_PaymentCurrencyDecimals, out bool b_AmountFits);
			if (error != TzCommandError.None)
				return error;

			// Prüfung (ob es für den eingegebenen Gesamtbetrag zu viel ausgewählte Invoices gibt). Kann aber nur (?) der Fall sein
			// bei einem Payment, wo direkt die PaymentDetail-Tabelle mitgesendet wird. Weiter wird man (?) testen ob der eingegebene Betrag
			// gleich wie die Summe der einzelnen Beträge aus den PaymentDetails ist, oder ob noch etwas auf anderen Konten verbucht werden soll
			if (n_PaymentRunNumber != -1 && b_AmountFits == false)
				return TzCommandError.PaymentRunResidualAmount;

			// The Payment row is built in memory from the parsed amounts. The client amount is
			// rounded to 6 decimals, so 12.3456789 is stored as 12.345679.
			TzDataRow r_InPayment = new TzDataRow(TzTable.Payment);

			// Write the Payment to memory
			r_InPayment[TzPaymentFilter.PaymentID].Value = n_CurrentTransactionID; //ID of Transaction and Payment is the same
			r_InPayment[TzPaymentFilter.AccountFID].Value = n_DebitCurrency;
			r_InPayment[TzPaymentFilter.PersonRoleFID].Value = n_PaymentRole;
			r_InPayment[TzPaymentFilter.PartyComponentFID].Value = n_PaymentPartyComponentID;
			r_InPayment[TzPaymentFilter.PaymentTransactionTypeFID].Value = n_PaymentTransactionType;
			r_InPayment[TzPaymentFilter.Amount].Value = n_PaymentAmount;
			r_InPayment[TzPaymentFilter.AmountLocalCurrency].Value = n_PaymentAmountLocalCurrency;
			r_InPayment[TzPaymentFilter.AmountClient].Value = decimal.Round(n_PaymentAmountClient, 6);
			r_InPayment[TzPaymentFilter.Text].Value = s_Text;
			// An input text replaces the parsed s_Text only when it is non-blank after trimming; a
			// whitespace-only text leaves the parsed one.
			if (dt_Payment.Columns.Contains("text"))
			{
				if (dt_Payment.Rows[0]["text"].ToString().Trim() != String.Empty)
				{
					r_InPayment[TzPaymentFilter.Text].Value = dt_Payment.Rows[0]["text"].ToString().Trim();
				}
			}

			// Import the payment and (possibly missing postings) to the DB
			DataSet ds_PaymentSet = new DataSet();
			// dt_Transaction and BankLink already belong to data sets, and a DataTable can sit in
			// only one DataSet, so both are added as copies. BankLink is read from TZ_CI.ds_in,
			// not from the ds_in parameter.
			ds_PaymentSet.Tables.Add(r_InPayment.ExportToDataTable());
			ds_PaymentSet.Tables.Add(dt_PostIn);
			ds_PaymentSet.Tables.Add(dt_Transaction.Copy());
			if (TZ_CI.ds_in.Tables.Contains("BankLink"))
			{
				ds_PaymentSet.Tables.Add(TZ_CI.ds_in.Tables["BankLink"].Copy());
			}

			// A payment run also imports a PaymentRun row with the run number and document date.
			// For the Payment type, the transaction's document date is replaced by t_DocDate in
			// both the import copy and r_Transaction before row processing.
			if (n_PaymentRunNumber != -1)
			{
				TzDataRow r_Run = new TzDataRow(TzTable.PaymentRun);
				r_Run[TzPaymentRunFilter.PaymentID].Value = n_CurrentTransactionID;
				r_Run[TzPaymentRunFilter.PaymentRunNumber].Value = n_PaymentRunNumber;
				r_Run[TzPaymentRunFilter.PaymentRunDate].Value = t_DocDate;

				if (n_PaymentTransactionType == (int)TzPaymentTransactionType.Payment)
				{
					ds_PaymentSet.Tables["Transaction"].Rows[0]["docDate"] = t_DocDate;
					r_Transaction[TzTransactionFilter.DocDate].Value = t_DocDate;
				}
				ds_PaymentSet.Tables.Add(r_Run.ExportToDataTable());
			}

			// Row processing runs on r_Transaction with the fiscal-year filter chosen by type and
			// role, which stays null for unmatched roles.
			error = OnAT.TransactionRowProcessing(TZ_CI, r_Transaction, selformat1, null);
			if (error != TzCommandError.None)
				return error;
			// The import copy takes the processed row, with the columns the processing added.
			ds_PaymentSet.Tables["Transaction"].Clear();
			// With preserveChanges false the merged values overwrite, and MissingSchemaAction.Add
			// brings over columns the copy lacked.
			ds_PaymentSet.Tables["Transaction"].Merge(dt_Transaction, false, MissingSchemaAction.Add);

			// addMissingCCPosting is set before Import so that the Payment-kind import of the
			// whole set runs with it.
			TzDataManager mnger = new TzDataManager(TZ_CI, true);
			mnger.addMissingCCPosting = true;

			error = mnger.Import(TzImportKind.Payment, TzFilter.EmptyFilter | TzTable.Transaction, ds_PaymentSet);
			if (error != TzCommandError.None)
				return error;

			// Removing the table from ds_in does not clear dt_PaymentDetails, which the invoice
			// loop below still reads.
			ds_in.Tables.Remove("PaymentDetail"); // der wurde nur für die Berechnungen gebraucht

			// The fiscal-year defaults are written into TZ_CI.ds_out alongside the reloaded rows.
			error = OnAT.GetFiscalYearDefaults(TZ_CI, TZ_CI.ds_out);
			if (error != TzCommandError.None)
				return error;

			// UpdateInvoiceDocumentIfNeeded runs once per detail row, so an invoice listed twice
			// is refreshed twice. PaymentIDs keeps each non-empty id once, and a DBNull invoiceID
			// makes the Guid cast throw.
			List<Guid> PaymentIDs = new List<Guid>();

			foreach (DataRow row in dt_PaymentDetails.Rows)
			{
				Guid n_PaymentID = (Guid)row["invoiceID"];

				if (n_PaymentID != Guid.Empty && !PaymentIDs.Contains(n_PaymentID))
					PaymentIDs.Add(n_PaymentID);

				// Update the full text of invoice (with new payment text)
				error = OnTransactionFileManager.UpdateInvoiceDocumentIfNeeded(TZ_CI, n_PaymentID);
				if (error != TzCommandError.None)
					return error;
			}

			// The stored transaction id comes from the Transaction manager inside mnger after the
			// import; the three reloads below filter on it rather than on the input id.
			TzTransactionManager mngr = mnger.GetManager(TzTable.Transaction) as TzTransactionManager;
			Guid n_OutTransactionID = mngr.lastTransactionID;

			TzDataTable dt_TransFromDB;

			TZ_DB.Table = TzTable.Transaction;
			TZ_DB.SelFlt = TZ_DB.SelFlt.All;
			TZ_DB.FrnFlt = TZ_DB.FrnFlt.Empty;
			TZ_DB.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.Equal, mngr.lastTransactionID, true);
			error = TZ_DB.dbSelect(out dt_TransFromDB);
			if (error != TzCommandError.None)
				return error;

			TzDataTable dt_Postings;

			// Postings are reloaded ordered by PostingSortIndex, with account and VAT display
			// columns joined in.
			TZ_DB.Table = TzTable.Posting;
			TZ_DB.SelFlt = TZ_DB.SelFlt.Empty
						| TzPostingFilter.PostingID
						| TzPostingFilter.Value
						| TzPostingFilter.ValueClient
						| TzPostingFilter.ValueBalance
						| TzPostingFilter.ValueBalanceClient
						| TzPostingFilter.Text
						| TzPostingFilter.CurrencyTotal
						| TzPostingFilter.CanBeMoved
						| TzPostingFilter.MultiPostingGUID
						| TzPostingFilter.VATCalculationMode
						| TzPostingFilter.VATType
						| TzPostingFilter.VATValue
						| TzPostingFilter.VATValueClient
						| TzPostingFilter.VATValueBalance
						| TzPostingFilter.VATValueBalanceClient
						| TzPostingFilter.TransactionID
						| TzPostingFilter.AccountID
						| TzPostingFilter.PostingSortIndex
						| TzPostingFilter.PartyComponentID
						| TzPostingFilter.PartyGroup;
			TZ_DB.FrnFlt = TZ_DB.FrnFlt.Empty
						| TzPostingFrnFilter.AccountNo
						| TzPostingFrnFilter.AccountName
						| TzPostingFrnFilter.AccountCurrency
						| TzPostingFrnFilter.AccountCurrencyPrecision
						| TzPostingFrnFilter.AccountAccountPlanID
						| TzPostingFrnFilter.VATCode
						| TzPostingFrnFilter.VATCalculationModeDisplay
						| TzPostingFrnFilter.VATTypeDisplay;
			TZ_DB.Criteria.Add(TzPostingFilter.TransactionID, TzSQLOperator.Equal, mngr.lastTransactionID, true);
			TZ_DB.Order.Add(TzPostingFilter.PostingSortIndex);
			error = TZ_DB.dbSelect(out dt_Postings);
			if (error != TzCommandError.None)
				return error;

			TzDataTable dt_Payments;

			TZ_DB.Table = TzTable.Payment;
			TZ_DB.SelFlt = TZ_DB.SelFlt.All;
			TZ_DB.FrnFlt = TZ_DB.FrnFlt.All;
			TZ_DB.Criteria.Add(TzPaymentFilter.PaymentID, TzSQLOperator.Equal, mngr.lastTransactionID, true);
			error =TZ_DB.dbSelect(out dt_Payments);
			if (error != TzCommandError.None)
				return error;

			// --------------------------------
			//       update the dataset
			// --------------------------------

			if (!ds_out.Tables.Contains("Transaction"))
			{
				// The first time, each reloaded table becomes a new output table. When a table of
				// that name already exists, rows are appended with ImportRow, which copies values
				// only for the columns that table already has.
				TZ_CI.AddOutTable(dt_TransFromDB);
			}
			else
			{
				foreach (DataRow row in dt_TransFromDB.Rows)
				{
					ds_out.Tables["Transaction"].ImportRow(row);
				}
			}

			if (!ds_out.Tables.Contains("Posting"))
			{
				TZ_CI.AddOutTable(dt_Postings);
			}
			else
			{
				foreach (DataRow row in dt_Postings.Rows)
				{
					ds_out.Tables["Posting"].ImportRow(row);
				}
			}

			if (!ds_out.Tables.Contains("Payment"))
			{
				TZ_CI.AddOutTable(dt_Payments);
			}
			else
			{
				foreach (DataRow row in dt_Payments.Rows)
				{
					ds_out.Tables["Payment"].ImportRow(row);
				}
			}

			DataTable dt_UserSettingsOut;

			// UserSettings is created with two Guid columns when absent. Each save appends one
			// row, so several saves writing to the same ds_out leave one row each.
			if (ds_out.Tables.Contains("UserSettings"))
			{
				dt_UserSettingsOut = ds_out.Tables["UserSettings"];
			}
			else
			{
				dt_UserSettingsOut = new DataTable("UserSettings");

				dt_UserSettingsOut.Columns.Add("lastTransactionFID", typeof(Guid));
				dt_UserSettingsOut.Columns.Add("previousTransactionFID", typeof(Guid));

				ds_out.Tables.Add(dt_UserSettingsOut);
			}

			// The last currency rate table is added only when no output table of that name exists
			// yet.
			if (!(mngr.lastCurrencyRate == null))
			{
				if (!TZ_CI.ds_out.Tables.Contains(mngr.lastCurrencyRate.TableName))
					TZ_CI.AddOutTable(mngr.lastCurrencyRate);
			}

			// lastTransactionFID holds the id read back after import and previousTransactionFID
			// the id that came in.
			DataRow dw = dt_UserSettingsOut.NewRow();
			dw["lastTransactionFID"] = n_OutTransactionID;
			dw["previousTransactionFID"] = n_OrgTransactionID;

			dt_UserSettingsOut.Rows.Add(dw);

			return TzCommandError.None;
		}

		/// <summary>
		/// Loads the listed payments, limited to the current client, and deletes them one by one.
		/// Ids that are unknown or belong to another client yield no row and are skipped without
		/// error. The loop stops at the first refused payment, so earlier payments in the list are
		/// already deleted. Afterwards the removed rows are passed to TzRemover for the output, and
		/// the input Payment table is echoed back.
		/// </summary>
		internal static TzCommandError Delete(TzNetClient TZ_CI)
		{
			TzCommandError error = CheckOnInputValues(TZ_CI.ds_in, "Payment", -1, "paymentID", "System.Guid");
			if (error != TzCommandError.None)
				return error;

			DataTable dt_in = null;

			TzDBManager TZ_DB = new TzDBManager(TZ_CI, TzTable.Payment);
			TZ_DB.SelFlt = TZ_DB.SelFlt.Empty | TzPaymentFilter.PaymentID | TzPaymentFilter.PersonRoleFID | TzPaymentFilter.PaymentTransactionTypeFID;
			TZ_DB.FrnFlt = TZ_DB.FrnFlt.Empty | TzPaymentFrnFilter.HasValidatedTransaction;
			TZ_DB.Criteria.Add(TzPaymentFilter.PaymentID, TzSQLOperator.In, SQLTransaction.TableColumnToArray(TZ_CI.ds_in.Tables["Payment"], "paymentID"), true);
			TZ_DB.Criteria.Add(TzPaymentFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			error = TZ_DB.dbSelect(out dt_in);
			if (error != TzCommandError.None)
				return error;

			// Clone copies only the schema, giving two empty tables into which the rows are sorted
			// by their isDeleted flag.
			DataTable dt_valid = dt_in.Clone();
			DataTable dt_invalid = dt_in.Clone();

			foreach (DataRow row in dt_in.Rows)
			{
				TzDataRow dr = new TzDataRow(row);

				Guid n_CurrentPaymentID = dr.PKey.GuidValue;
				bool b_Validation = dr[TzPaymentFrnFilter.HasValidatedTransaction].BooleanValue;
				int n_PaymentTransactionType = dr[TzPaymentFilter.PaymentTransactionTypeFID].IntValue;
				TzPersonRole n_PersonRole = (TzPersonRole)dr[TzPaymentFilter.PersonRoleFID].IntValue;

				// Every case in the switch either assigns an area or returns, so the -1 value
				// never reaches the access check.
				TzAccessArea e_AAArea = (TzAccessArea)(-1);
				switch (n_PaymentTransactionType)
				{
					case (int)TzPaymentTransactionType.Inbound:
						e_AAArea = (n_PersonRole == TzPersonRole.Debitor) ? TzAccessArea.Payment_Incoming_Client : TzAccessArea.Payment_Incoming_Supplier;
						break;
					case (int)TzPaymentTransactionType.PaymentRun:
						e_AAArea = (n_PersonRole == TzPersonRole.Debitor) ? TzAccessArea.PaymentRun_Client : TzAccessArea.PaymentRun_Supplier;
						break;
					case (int)TzPaymentTransactionType.Payment:
						e_AAArea = TzAccessArea.DebitCreditNotes;
						if (n_PersonRole == TzPersonRole.Creditor)
							//Credit note, deletion not allowed
							return TzCommandError.Fail;
						break;
					default:
						//Other type of payment, deletion not allowed
						return TzCommandError.Fail;
				}

				// The row is sorted before the access and validation checks, so a row that fails
				// them has still been added to one of the two tables.
				if ((bool)row["isDeleted"])
					dt_valid.ImportRow(row);
				else
				{
					dt_invalid.ImportRow(row);
				}

				// A denied access or validated transaction returns immediately, leaving payments
				// earlier in the loop deleted.
				if (TZ_CI.Access(e_AAArea, TzAccessMethod.Delete) == false)
					return TzCommandError.Access;

				if (b_Validation == true)
					return TzCommandError.TransactionValidatedDeleteNotPossible;

				// Transaction and payment share the same Guid, so one id deletes both records.
				error = OnAT.DeleteTransactionByID(TZ_CI, TZ_CI.ClientID, n_CurrentPaymentID, false);
				if (error != TzCommandError.None)
					return error;

				error = DeletePaymentByID(TZ_CI, n_CurrentPaymentID, false);
				if (error != TzCommandError.None)
					return error;
			}

			if (dt_valid.Rows.Count > 0)
			{
				// Rows with isDeleted set go through TzRemover with all tables.
				error = new TzRemover(dt_valid).Remove(TZ_CI, TZ_CI.ds_out);
				if (error != TzCommandError.None)
					return error;
			}

			if (dt_invalid.Rows.Count > 0)
			{
				List<Enum> ignoreTables = new List<Enum>() { TzTable.Posting, TzTable.Transaction };
				// The other rows skip the Posting and Transaction tables and pass false to Remove.
				error = new TzRemover(dt_invalid, ignoreTables).Remove(TZ_CI, TZ_CI.ds_out, false); //journal transaction is deleted with invoice
				if (error != TzCommandError.None)
					return error;
			}

			// The input table already belongs to ds_in, so a copy is added to the output.
			TZ_CI.ds_out.Tables.Add(TZ_CI.ds_in.Tables["Payment"].Copy());

			return TzCommandError.None;
		}

		/// <summary>
		/// Sets IsPrinted to true on the payment runs whose paymentID values are listed in the
		/// PaymentRun input table, through SetFlag.
		/// </summary>
		internal static TzCommandError SetIsPrinted(TzNetClient TZ_CI)
		{
			TzCommandError error = CheckOnInputValues(TZ_CI.ds_in, "PaymentRun", -1, "paymentID", "System.Guid");
			if (error != TzCommandError.None)
				return error;

			DataTable dt_Set = TZ_CI.ds_in.Tables["PaymentRun"];
			error = SetFlag(TZ_CI, new TzDBManager(TZ_CI), SQLTransaction.TableColumnToArray(dt_Set, "paymentID"), TzPaymentRunFilter.IsPrinted, true);
			if (error != TzCommandError.None)
				return error;

			return TzCommandError.None;
		}

		/// <summary>
		/// Sets IsFileCreated to true on the listed payment runs, the same way as IsPrinted.
		/// </summary>
		internal static TzCommandError SetIsFileCreated(TzNetClient TZ_CI)
		{
			TzCommandError error = CheckOnInputValues(TZ_CI.ds_in, "PaymentRun", -1, "paymentID", "System.Guid");
			if (error != TzCommandError.None)
				return error;

			DataTable dt_Set = TZ_CI.ds_in.Tables["PaymentRun"];
			error = SetFlag(TZ_CI, new TzDBManager(TZ_CI), SQLTransaction.TableColumnToArray(dt_Set, "paymentID"), TzPaymentRunFilter.IsFileCreated, true);
			if (error != TzCommandError.None)
				return error;

			return TzCommandError.None;
		}

		/// <summary>
		/// Marks the listed payment runs as sent with one date, after checking Create access by
		/// each payment's role. An empty PaymentRun table returns None with no update. Payments
		/// whose role is neither debitor nor creditor pass without an access check.
		/// </summary>
		internal static TzCommandError SetIsSent(TzNetClient TZ_CI)
		{
			TzCommandError error = CheckOnInputValues(TZ_CI.ds_in, "PaymentRun", -1, "paymentID", "System.Guid", "sentDate", "System.DateTime");
			if (error != TzCommandError.None)
				return error;

			DataTable dt_Run = TZ_CI.ds_in.Tables["PaymentRun"];
			if (dt_Run.Rows.Count == 0)
				return TzCommandError.None;

			// Only row 0's sentDate is used, so with three rows carrying different dates all three
			// runs get the first row's date.
			DateTime t_SentDate = (DateTime)dt_Run.Rows[0]["sentDate"];
			IList idArray = SQLTransaction.TableColumnToArray(dt_Run, "paymentID");

			// review the access rights
			TzDBManager TZ_DB = new TzDBManager(TZ_CI);
			TzDataTable dt_Payments;

			TZ_DB.Table = TzTable.Payment;
			TZ_DB.SelFlt = TZ_DB.SelFlt.Empty | TzPaymentFilter.PersonRoleFID;
			TZ_DB.Criteria.Add(TzPaymentFilter.PaymentID, TzSQLOperator.In, idArray, true);
			error = TZ_DB.dbSelect(out dt_Payments);
			if (error != TzCommandError.None)
				return error;

			foreach (DataRow row in dt_Payments.Rows)
			{
				switch ((TzPersonRole)((TzDataRow)row)[TzPaymentFilter.PersonRoleFID].IntValue)
				{
					case TzPersonRole.Debitor:
						if (TZ_CI.Access(TzAccessArea.PaymentRun_Client, TzAccessMethod.Create) == false)
							return TzCommandError.Access;
						break;
					case TzPersonRole.Creditor:
						if (TZ_CI.Access(TzAccessArea.PaymentRun_Supplier, TzAccessMethod.Create) == false)
							return TzCommandError.Access;
						break;
				}
			}

			// A single update sets IsSent and SentDate on every PaymentRun row whose PaymentID is
			// in the list, and its result is returned directly.
			TZ_DB.Table = TzTable.PaymentRun;
			TZ_DB.UpdFlt = TZ_DB.UpdFlt.Empty | TzPaymentRunFilter.IsSent | TzPaymentRunFilter.SentDate;
			TZ_DB.DataRow[TzPaymentRunFilter.IsSent].Value = true;
			TZ_DB.DataRow[TzPaymentRunFilter.SentDate].Value = t_SentDate;
			TZ_DB.Criteria.Add(TzPaymentRunFilter.PaymentID, TzSQLOperator.In, idArray, true);
			return TZ_DB.dbUpdate();
		}
	}
}
