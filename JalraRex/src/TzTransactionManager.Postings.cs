using System;
using System.Collections;
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
	partial class TzTransactionManager
	{
		/// <summary>
		/// Writes the imported postings of a transaction under transactionID_New: each posting gets
		/// a new Guid (links to earlier postings of the same transaction follow it) and this
		/// client's accounts, invoice, cost centre and VAT code (those imported) in place of the file's. The
		/// postings of a posted transaction that is not deleted are booked into the balances the way DeletePostings takes them back (expense and revenue
		/// accounts in the transaction's year only, the others in every year from its date on;
		/// a posting's VAT amount on its VAT account, as the balances from the postings count it and a
		/// deletion takes it back).
		/// </summary>
		private TzCommandError ImportPostings(TzDataRow row_Transaction, Guid transactionID_New, TzDataTable dt_Postings)
		{
			TzCommandError error = TzCommandError.None;
			bool isPosted = row_Transaction[TzTransactionFilter.isPosted].BooleanValue && !row_Transaction[TzTransactionFilter.isDeleted].BooleanValue && !parent.isClientVerify;
			ArrayList fiscalYearCurrent = new ArrayList { row_Transaction[TzTransactionFilter.fiscalYearFID].IntValue };
			ArrayList fiscalYearAll = new ArrayList();
			CreateFiscalYearList(fiscalYearAll, row_Transaction[TzTransactionFilter.docDate].DateTimeValue);

			Dictionary<Guid, Guid> postingGuids = new Dictionary<Guid, Guid>();
			foreach (TzDataRow row_Posting in dt_Postings.Rows)
				postingGuids[row_Posting[TzPostingFilter.guid].GuidValue] = Guid.NewGuid();

			foreach (TzDataRow row_Posting in dt_Postings.Rows)
			{
				foreach (Enum accountField in new Enum[] { TzPostingFilter.accountFID, TzPostingFilter.VATAccountFID, TzPostingFilter.accountCreditFID, TzPostingFilter.accountDebitFID })
				{
					int accountID = row_Posting[accountField].IntValue;
					if (accountID == -1)
						continue;
					int newAccountID = -1;
					if (!parent.FindID(TzTable.Account, accountID, ref newAccountID))
					{
						AddError(postingErrors, new TzErrorItem(TzCommandError.PostingAccountNotFound, row_Posting));
						return TzCommandError.PostingAccountNotFound;
					}
					row_Posting[accountField].Value = newAccountID;
				}
				Guid invoiceID = row_Posting[TzPostingFilter.InvoiceFID].GuidValue, newInvoiceID = Guid.Empty;
				if (invoiceID != Guid.Empty && parent.FindID(TzTable.Invoice, invoiceID, ref newInvoiceID))
					row_Posting[TzPostingFilter.InvoiceFID].Value = newInvoiceID;
				MapImportedID(row_Posting, TzPostingFilter.CostCenterFID, TzTable.CostCenter);
				MapImportedID(row_Posting, TzPostingFilter.vatFID, TzTable.VAT);
				row_Posting[TzPostingFilter.guid].Value = postingGuids[row_Posting[TzPostingFilter.guid].GuidValue];
				Guid previous;
				if (postingGuids.TryGetValue(row_Posting[TzPostingFilter.PreviousPostingGuid].GuidValue, out previous))
					row_Posting[TzPostingFilter.PreviousPostingGuid].Value = previous;
				row_Posting[TzPostingFilter.transactionFID].Value = transactionID_New;

				dbm.Table = TzTable.Posting;
				dbm.DataRow = row_Posting;
				error = dbm.dbInsert();
				if (error != TzCommandError.None)
					return error;

				if (isPosted && row_Posting[TzPostingFilter.invoiceBalanceCreation].IntValue != (int)TzTransactionType.createInvoiceBalance)
				{
					bool debitCredit = row_Posting[TzPostingFilter.accountDC].BooleanValue;
					int accountFID = row_Posting[TzPostingFilter.accountFID].IntValue;
					int accountCreditFID = row_Posting[TzPostingFilter.accountCreditFID].IntValue;
					balanceManager.AddRecord(BalanceFiscalYears(accountFID, fiscalYearCurrent, fiscalYearAll), accountFID,
						row_Posting[TzPostingFilter.amount].DecimalValue, row_Posting[TzPostingFilter.amountFC].DecimalValue, debitCredit, true);
					if (accountCreditFID != -1 && accountFID != accountCreditFID)
						balanceManager.AddRecord(BalanceFiscalYears(accountCreditFID, fiscalYearCurrent, fiscalYearAll), accountCreditFID,
							row_Posting[TzPostingFilter.amountNBC].DecimalValue, row_Posting[TzPostingFilter.amountNBCFC].DecimalValue, debitCredit, true);
					int vatAccountFID = row_Posting[TzPostingFilter.VATAccountFID].IntValue;
					if (row_Posting[TzPostingFilter.vatFID].IntValue != -1 && vatAccountFID != -1 && vatAccountFID != accountFID)
						balanceManager.AddRecord(BalanceFiscalYears(vatAccountFID, fiscalYearCurrent, fiscalYearAll), vatAccountFID,
							row_Posting[TzPostingFilter.VATAmount].DecimalValue, row_Posting[TzPostingFilter.VATFCAmount].DecimalValue, debitCredit, true);
				}
			}
			return error;
		}

		/// <summary>The fiscal years whose balances a posting on the account changes: expense and revenue accounts only the current one.</summary>
		private ArrayList BalanceFiscalYears(int accountFID, ArrayList fiscalYearCurrent, ArrayList fiscalYearAll)
		{
			TzDataRow account = parent.FindRow(TzTable.Accounts, TzAccountFilter.ID, accountFID);
			TzAccountTypeEnum accountClass = account == null ? TzAccountTypeEnum.BalanceSheet : (TzAccountTypeEnum)account[TzAccountFilter.accountClassFID].IntValue;
			return accountClass == TzAccountTypeEnum.Expense || accountClass == TzAccountTypeEnum.Revenue ? fiscalYearCurrent : fiscalYearAll;
		}

		/// <summary>The row's ID in the field, where the import holds that row of the table, replaced by the row's new ID.</summary>
		private void MapImportedID(TzDataRow row, Enum field, TzTable table)
		{
			int id = row[field].IntValue, newID = -1;
			if (id != -1 && parent.FindID(table, id, ref newID))
				row[field].Value = newID;
		}
	}
}
