/*
 * Recalculates invoice totals from transferred postings, and finds invoices that have postings
 * with an index other than 1; it can return either result or write it back. Each Select method is
 * paired with an Update method, and the pairs share private helpers. GetTables loads the client's
 * invoices and transferred postings in the range given by SQLTransaction.GetDates.
 * GetResultInvoices compares each invoice with its lowest-index posting on the local company
 * account and keeps only the invoices whose rounded totals differ, adding the proposed values as
 * columns. UpdateRecalculatedAmounts reruns that comparison and writes back only the invoice IDs
 * the caller passes in. GetInvoicesWithDuplicatePosting supplies the invoice list for both
 * duplicate-posting methods.
 */
using System;
using System.Collections.Generic;
using System.Data;

using IxtaVik;

namespace JalraRex
	{
	#region C/ Class "TzInvoiceCalculator"
	//--------------
	// C/ Class "TzInvoiceCalculator"
	//--------------
	internal static class TzInvoiceCalculator
		{
		//-------------------
		// Methoden
		//-------------------
        //-------------------
        // Methode "SelectRecalculatedAmounts"
        //-------------------
        public static TzCommandError SelectRecalculatedAmounts(TzNetClient TZ_CI, TzPersonRole personRole, ref DataTable dtResultInvoice)
            {
            DataTable dtInvoice = null;
            DataTable dtPosting = null;
            // Any select error is passed back unchanged, and dtResultInvoice then keeps the value
            // it came in with.
            TzCommandError retVal = GetTables(TZ_CI, personRole, ref dtInvoice, ref dtPosting);
            if(retVal != TzCommandError.OK)
                return retVal;

            // Holds only the invoices whose rounded totals differ from their first posting, with
            // newTotalAmount, newTotalAmountFC and newExchangeRate filled in; the table is empty,
            // not null, when nothing differs.
            dtResultInvoice = GetResultInvoices(dtInvoice, dtPosting);
                        
            return TzCommandError.OK;
            }

		//-------------------
		// Methode "SelectInvoicesWithDuplicatePostings"
		//-------------------
		public static TzCommandError SelectInvoicesWithDuplicatePostings(TzNetClient TZ_CI, TzPersonRole personRole, ref DataTable dtResultInvoice)
			{
			dtResultInvoice = null;
            // On failure the error is returned as it is, and dtResultInvoice is null when the date
            // lookup in the helper failed.
            TzCommandError retVal = GetInvoicesWithDuplicatePosting(TZ_CI, out dtResultInvoice);
            if(retVal != TzCommandError.OK)
                return retVal;

			return TzCommandError.OK;
			}

        //-------------------
		// Methode "UpdateInvoicesWithDuplicatePostings"
		//-------------------
		public static TzCommandError UpdateInvoicesWithDuplicatePostings(TzNetClient TZ_CI, TzPersonRole personRole)
			{
			DataTable dtInvoice = null;

            // Uses the same query as SelectInvoicesWithDuplicatePostings, so both methods work on
            // the same set of invoices.
            TzCommandError retVal = GetInvoicesWithDuplicatePosting(TZ_CI, out dtInvoice);
            if(retVal != TzCommandError.OK)
                return retVal;

            DataTable dtSumRow = null;

			TzDBManager dbManager = new TzDBManager(TZ_CI);
            dbManager.Table = TzTable.Transaction;
            dbManager.SelFlt = dbManager.SelFlt.All;
            // Loads the transaction rows whose ID equals an invoice ID, pairing each invoice with
            // its booking by the shared key.
            dbManager.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.IN, SQLTransaction.TableColumnToArray(dtInvoice, TzInvoiceFilter.InvoiceID));
            retVal = dbManager.dbSelect(out dtSumRow);
            if(retVal != TzCommandError.OK)
                return retVal;

            DataTable dtPosting = null;

			dbManager.Table = TzTable.Posting;
            dbManager.SelFlt = dbManager.SelFlt.All;
            // Postings are matched here by invoiceFID, the link GetInvoicesWithDuplicatePosting
            // used to find the invoices, not by transactionFID.
            dbManager.Criteria.Add(TzPostingFilter.InvoiceFID, TzSQLOperator.IN, SQLTransaction.TableColumnToArray(dtInvoice, TzInvoiceFilter.InvoiceID));
            retVal = dbManager.dbSelect(out dtPosting);
            if(retVal != TzCommandError.OK)
                return retVal;
            
            DataSet ds = new DataSet();

			// Invoices, postings and transactions go into one DataSet so that a single Import call
			// receives all three together.
			ds.Tables.Add(dtInvoice);
			ds.Tables.Add(dtPosting);
			ds.Tables.Add(dtSumRow);

			TzDataManager dataManager = new TzDataManager(TZ_CI, true);

			TzFilter flts = TzFilter.EmptyFilter | TzTable.Transaction;

			retVal = dataManager.Import(TzImportKind.Update, flts, ds, false);
			if(retVal != TzCommandError.OK)
				return retVal;

			ds.Dispose();
			ds = null;

			return TzCommandError.OK;
			}

		//-------------------
		// Methode "UpdateRecalculatedAmounts"
		//-------------------
		public static TzCommandError UpdateRecalculatedAmounts(TzNetClient TZ_CI, TzPersonRole personRole, DataTable dtInvoiceIn)
			{
			DataTable dtInvoice = null;
            DataTable dtPosting = null;

            TzCommandError retVal = GetTables(TZ_CI, personRole, ref dtInvoice, ref dtPosting);
            if(retVal != TzCommandError.OK)
                return retVal;

            // Recomputes from current data, so only the invoiceID column of dtInvoiceIn is read.
            // Every result row whose ID has no match there is removed, and the index is stepped
            // back after each RemoveAt so the row that moves up is checked too.
            DataTable dtResultInvoice = GetResultInvoices(dtInvoice, dtPosting);

            //Clear all invoices, which are not given in the argument "dtInvoiceIn"
            for(int rci=0; rci < dtResultInvoice.Rows.Count; rci++)
                if(dtInvoiceIn.Select("invoiceID = '" + dtResultInvoice.Rows[rci]["invoiceID"] + "'").Length == 0)
                    dtResultInvoice.Rows.RemoveAt(rci--);

			TzDBManager dbManager = new TzDBManager(TZ_CI);

            foreach(DataRow dr in dtResultInvoice.Rows)
				{
                dbManager.Table = TzTable.Invoice;

                // These values come from the columns GetResultInvoices added, and every remaining
                // row has all three set.
                dbManager.DataRow[TzInvoiceFilter.TotalAmount].Value = dr["newTotalAmount"];
                dbManager.DataRow[TzInvoiceFilter.TotalAmountFC].Value = dr["newTotalAmountFC"];
                dbManager.DataRow[TzInvoiceFilter.ExchangeRate].Value = dr["newExchangeRate"];

                // UpdFlt limits the update to these three columns, so the other invoice fields
                // keep their stored values.
                dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzInvoiceFilter.TotalAmount | TzInvoiceFilter.TotalAmountFC | TzInvoiceFilter.ExchangeRate;

                // Each update targets one invoice by its ID; the first failing update returns at
                // once, and invoices updated before it stay written.
                dbManager.Criteria.Add(TzInvoiceFilter.InvoiceID, TzSQLOperator.EQ, (Guid)dr["invoiceID"]);

                retVal = dbManager.dbUpdate();
                if(retVal != TzCommandError.OK)
				    return retVal;
				}

            return TzCommandError.OK;
			}

		//-------------------
		// Methode "GetTables"
		//-------------------
		private static TzCommandError GetTables(TzNetClient TZ_CI, TzPersonRole personRole, ref DataTable dtInvoice, ref DataTable dtPosting)
			{
			TzCommandError retVal = TzCommandError.OK;

			TzDBManager dbManager = new TzDBManager(TZ_CI);

			//- 1. Get Date-filter
			DateTime DocDateMin = DateTime.Now;
			DateTime DocDateMax = DateTime.Now;
			// GetDates overwrites both Now values through ref, and only their Date parts are used
			// below, so the bounds are whole days.
			retVal = SQLTransaction.GetDates(TZ_CI, ref DocDateMin, ref DocDateMax);
			if(retVal != TzCommandError.OK)
				return retVal;

			//- 2. Select Invoices
			dtInvoice = null;
			dtPosting = null;

			dbManager.Table = TzTable.Invoice;
			dbManager.SelFlt = dbManager.SelFlt.All;

			// Adds joined foreign columns; LocalCompanyAccountGUID is needed later by
			// GetResultInvoices to choose the posting account.
			dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzInvoiceFrnFilter.LocalCompanyAccountGUID | TzInvoiceFrnFilter.ExternAccountGUID | TzInvoiceFrnFilter.CurrencyID | TzInvoiceFrnFilter.ReceiptTypeID | TzInvoiceFrnFilter.MainGroupUnit;
			dbManager.Criteria.Add(TzInvoiceFilter.CompanyID, TzSQLOperator.EQ, TZ_CI.ClientID);

            // Both roles (cBOTH, as the handlers ask) means all roles. The same rule is used for the postings below.
            if(personRole != TzPersonRole.cBOTH)
                dbManager.Criteria.Add(TzInvoiceFilter.PersonRole, TzSQLOperator.EQ, (int)personRole);

			dbManager.Criteria.Add(TzInvoiceFilter.DocumentDate, TzSQLOperator.GE, DocDateMin.Date);
			dbManager.Criteria.Add(TzInvoiceFilter.DocumentDate, TzSQLOperator.LE, DocDateMax.Date);
			// Only unversioned invoices are read; the postings below carry the same restriction.
			dbManager.Criteria.Add(TzInvoiceFilter.Versioned, TzSQLOperator.EQ, false);

			retVal = dbManager.dbSelect(out dtInvoice);
			if(retVal != TzCommandError.OK)
				return retVal;

			//- 3. Select transfered Postings
			dbManager.Table = TzTable.Posting;
			dbManager.SelFlt = dbManager.SelFlt.All;

			dbManager.Criteria.Add(TzPostingFrnFilter.CompanyID, TzSQLOperator.EQ, TZ_CI.ClientID);
			// Only transferred postings take part, so an invoice whose postings are not yet
			// transferred finds no match and is skipped later.
			dbManager.Criteria.Add(TzPostingFrnFilter.PostingStateID, TzSQLOperator.EQ, (int)TzPostingState.Transfered);

            if(personRole != TzPersonRole.cBOTH)
                dbManager.Criteria.Add(TzPostingFrnFilter.PersonRole, TzSQLOperator.EQ, (int)personRole);

			// Postings are bounded by posting date with the same days as the invoice document
			// date, so a posting dated outside the range is missed even when its invoice lies
			// inside it.
			dbManager.Criteria.Add(TzPostingFrnFilter.PostingDate, TzSQLOperator.GE, DocDateMin.Date);
			dbManager.Criteria.Add(TzPostingFrnFilter.PostingDate, TzSQLOperator.LE, DocDateMax.Date);
			dbManager.Criteria.Add(TzPostingFrnFilter.Versioned, TzSQLOperator.EQ, false);
			retVal = dbManager.dbSelect(out dtPosting);
			if(retVal != TzCommandError.OK)
				return retVal;

			return TzCommandError.OK;
			}

       	//-------------------
		// Methode "GetResultInvoices"
		//-------------------
        private static DataTable GetResultInvoices(DataTable dtInvoice, DataTable dtPosting)
            {
			// Clone copies the invoice columns without rows, so ImportRow below can copy whole
			// invoice rows into it.
			DataTable dtResultInvoice = dtInvoice.Clone();

            // The three proposed values are extra columns and stay DBNull until they are set
            // below.
            dtResultInvoice.Columns.Add("newTotalAmount", typeof(decimal));
            dtResultInvoice.Columns.Add("newTotalAmountFC", typeof(decimal));
            dtResultInvoice.Columns.Add("newExchangeRate", typeof(decimal));
            
			foreach(DataRow invRow in dtInvoice.Rows)
				{
				TzDataRow tzInvRow = new TzDataRow(invRow);

				// Only the invoice's own postings (its booking shares its ID; the postings that name it as
				// their invoice are its payments') on the invoice's local company account count, ordered by
				// postingIndex so that drPosting[0] is the lowest index. The account value is put
				// into the filter text unquoted, so it has to be a literal the filter expression
				// accepts.
				DataRow[] drPosting = dtPosting.Select("transactionFID = '" + tzInvRow.PKey.GuidValue.ToString() + "' AND accountFID = " + tzInvRow[TzInvoiceFrnFilter.LocalCompanyAccountGUID].StringTrimValue, "postingIndex");

				if(drPosting.Length == 0)
					continue;

                // Only the lowest-index posting is used; any further postings on the same account
                // are ignored here.
                TzDataRow tzPostRow = new TzDataRow(drPosting[0]);

                // Amounts round to 2 places and the rate to 6, using the default banker's rounding
                // of Decimal.Round: 10.125 becomes 10.12.
                decimal newTotalAmount = Decimal.Round(tzPostRow[TzPostingFilter.Amount].DecimalValue, 2);
                decimal newTotalAmountFC = Decimal.Round(tzPostRow[TzPostingFilter.AmountFC].DecimalValue, 2);
                decimal newExchangeRate = Decimal.Round(tzPostRow[TzPostingFilter.ExchangeRate].DecimalValue, 6);

                // The sign is flipped for a creditor with the indicator true, or a debitor with it
                // false; the rate keeps its sign. Example: a debitor posting of 250.00 with the
                // indicator false gives -250.00.
                if((tzInvRow[TzInvoiceFilter.PersonRole].IntValue == (int)TzPersonRole.Creditor && tzPostRow[TzPostingFilter.CreditDebitInd].BooleanValue) || 
                (tzInvRow[TzInvoiceFilter.PersonRole].IntValue == (int)TzPersonRole.Debitor && !tzPostRow[TzPostingFilter.CreditDebitInd].BooleanValue))
                    {
                    newTotalAmount = -newTotalAmount;
                    newTotalAmountFC = -newTotalAmountFC;
                    }

                // Both sides are rounded to 2 places before comparing, so differences below a cent
                // don't count: a stored 99.999 rounds to 100.00 and equals a posting amount of
                // 100.00.
                if(newTotalAmount != Decimal.Round(tzInvRow[TzInvoiceFilter.TotalAmount].DecimalValue, 2) || newTotalAmountFC != Decimal.Round(tzInvRow[TzInvoiceFilter.TotalAmountFC].DecimalValue, 2))
                    {
                    // An invoice with a local amount but no foreign amount is left out; when both
                    // amounts are zero the invoice is still listed.
                    if(newTotalAmount != 0 && newTotalAmountFC == 0)
                        continue;

					// ImportRow appends a copy, so the new values are written to the last row of
					// the result, not to invRow.
					dtResultInvoice.ImportRow(invRow);

                    //Add memberColumns
                    dtResultInvoice.Rows[dtResultInvoice.Rows.Count-1]["newTotalAmount"] = newTotalAmount;
                    dtResultInvoice.Rows[dtResultInvoice.Rows.Count-1]["newTotalAmountFC"] = newTotalAmountFC;
                    dtResultInvoice.Rows[dtResultInvoice.Rows.Count-1]["newExchangeRate"] = newExchangeRate;
                    }
                }

            return dtResultInvoice;
            }

		//-------------------
		// Methode "GetInvoicesWithDuplicatePosting"
		//-------------------
		private static TzCommandError GetInvoicesWithDuplicatePosting(TzNetClient TZ_CI, out DataTable dtInvoice)
			{
			TzCommandError retVal = TzCommandError.OK;

			TzDBManager dbManager = new TzDBManager(TZ_CI);

			// Cleared first, so the out parameter is null when the date lookup fails.
			dtInvoice = null;
			//- 1. Get Date-filter
			DateTime DocDateMin = DateTime.Now;
			DateTime DocDateMax = DateTime.Now;
			retVal = SQLTransaction.GetDates(TZ_CI, ref DocDateMin, ref DocDateMax);
			if(retVal != TzCommandError.OK)
				return retVal;

			DataTable dtInvoiceID = null;
			dbManager.Table = TzTable.Posting;
			dbManager.SelFlt = dbManager.SelFlt.All;

			dbManager.Criteria.Add(TzPostingFrnFilter.CompanyID, TzSQLOperator.EQ, TZ_CI.ClientID);
			dbManager.Criteria.Add(TzPostingFrnFilter.PostingStateID, TzSQLOperator.EQ, (int)TzPostingState.Transfered);
			dbManager.Criteria.Add(TzPostingFrnFilter.PostingDate, TzSQLOperator.GE, DocDateMin.Date);
			dbManager.Criteria.Add(TzPostingFrnFilter.PostingDate, TzSQLOperator.LE, DocDateMax.Date);
			// Any posting whose index isn't 1 marks its invoice, and the same invoice can appear
			// in several such rows.
			dbManager.Criteria.Add(TzPostingFilter.PostingIndex, TzSQLOperator.NE, 1);
			dbManager.Criteria.Add(TzPostingFrnFilter.MainGroupUnit, TzSQLOperator.EQ, TzPostingFilter.MainGroupUnit);
			dbManager.Criteria.Add(TzPostingFrnFilter.Versioned, TzSQLOperator.EQ, false);
			retVal = dbManager.dbSelect(out dtInvoiceID);
			if(retVal != TzCommandError.OK)
				return retVal;

            // Gathers each invoiceFID once, in first-seen order. Every row needs a non-null Guid
            // here, because unboxing DBNull throws InvalidCastException.
            List<Guid> InvoiceIDList = new List<Guid>();
			foreach(DataRow dr in dtInvoiceID.Rows)
                if(!InvoiceIDList.Contains((Guid)dr["invoiceFID"]))
                    InvoiceIDList.Add((Guid)dr["invoiceFID"]);

			dbManager.Table = TzTable.Invoice;
			dbManager.SelFlt = dbManager.SelFlt.All;

			// Uses the same foreign columns as GetTables, so both invoice selections return the
			// same columns.
			dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzInvoiceFrnFilter.LocalCompanyAccountGUID | TzInvoiceFrnFilter.ExternAccountGUID | TzInvoiceFrnFilter.CurrencyID | TzInvoiceFrnFilter.ReceiptTypeID | TzInvoiceFrnFilter.MainGroupUnit;
            // Invoices are picked by ID alone; the company and date limits come from the posting
            // query above.
            dbManager.Criteria.Add(TzInvoiceFilter.InvoiceID, TzSQLOperator.IN, InvoiceIDList);

			retVal = dbManager.dbSelect(out dtInvoice);
			if(retVal != TzCommandError.OK)
				return retVal;

			return TzCommandError.OK;
			}
		}
	#endregion
	}
