/*
 * Builds a party account statement shared by debtor and creditor reports, with subclasses
 * supplying the role, the fallback data view and the authorization switch. CreateFilter adds the
 * filter columns, fills in their defaults and outputs the list of selectable parties.
 * GetDataMember reads those filter columns, so it relies on that setup. It selects the parties,
 * loads their carry-forward balances per currency at the start date and the postings in the date
 * range. It then outputs one opening row per currency, followed by that currency's postings with a
 * running balance, linked to the party table through partyRel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// PartyStatementReport
	/// </summary>
	internal abstract class TzPartyStatementReport : TzReportBase
	{
		/// <summary>
		/// The role picks the party flags, the account type of the postings, the sign of the
		/// running balance and which sort-by-name default applies.
		/// </summary>
		protected abstract IxtaVik.TzPersonRole PersonRole { get; }

        internal override TzCommandError GetDataMember( TzNetClient TZ_CI )
        {
            // An upper bound of zero or less means the range is open, so only a positive upper
            // bound below the lower bound is rejected. For example, 100 to 50 fails, while 100 to
            // -1 is accepted.
            if ((int)FilterRow["partyNumTo"] > 0 && (int)FilterRow["partyNumTo"] < (int)FilterRow["partyNumFrom"])
                return IxtaVik.TzCommandError.ERRINVALIDPARTYNUMBERINTERVAL;

            IxtaVik.TzCommandError retVal = TzCommandError.NONE;

            // CreateFilter defaults inclNotAuthorized to true, so even for creditors postings are
            // limited to fully authorized ones only when the user clears that option.
            bool bFilterAuthorized = UseAuthorizedFilter && !(bool)m_reportFilter.Rows[0]["inclNotAuthorized"];
            // The start date is both the carry-forward balance date and the first posting date
            // included, and it also becomes the docDate of every opening row.
            System.DateTime Stichtag = (System.DateTime)m_reportFilter.Rows[0]["dateFrom"];
            System.DateTime dateUntil = (System.DateTime)m_reportFilter.Rows[0]["dateUntil"];
            bool includeEmpty = (bool)m_reportFilter.Rows[0]["includeEmpty"];
            bool includeInactive = (bool)m_reportFilter.Rows[0]["includeInactive"];

            //Hauptdatenbasis holen (Firmenstammdaten)
            IxtaVik.TzDBManager dbManager = new IxtaVik.TzDBManager( TZ_CI, IxtaVik.TzTable.PTTABLE );
            // The same dbManager is later reused for the posting query and the client default
            // query by switching Table, SelFlt and FrnFlt.
            dbManager.Criteria.Add( IxtaVik.TzPartyFilter.CLIENTFID, IxtaVik.TzSQLOperator.EQUAL,
                                    TZ_CI.ClientID, true );

            TzDBDataViewManager dbDataViewManager = null;
            // The plain instance is tried first. Only if that fails is a view chosen: the client's
            // current view when it is one of the three listed party views, otherwise the
            // subclass's DataViewType. A failure there ends the report with that error.
            retVal = TzDBDataViewManager.GetInstance(TZ_CI, ref dbDataViewManager);
            if (retVal != TzCommandError.NONE)
            {
                if (TZ_CI.CurrentView != null && 
                                (   TZ_CI.CurrentView.DataViewEnum == TzDataViewEnum.PARTYDEBTORS
                                 || TZ_CI.CurrentView.DataViewEnum == TzDataViewEnum.PARTYDEBTORSCURRENCY
                                 || TZ_CI.CurrentView.DataViewEnum == TzDataViewEnum.PARTYCREDITORSCURRENCY))
                {
                    retVal = TzDBDataViewManager.GetInstance(
                                            TZ_CI, TZ_CI.CurrentView.DataViewEnum, false, ref dbDataViewManager);
                    if (retVal != TzCommandError.NONE)
                        return retVal;
                }
                else
                {
                    retVal = TzDBDataViewManager.GetInstance(TZ_CI, DataViewType, ref dbDataViewManager);
                    if (retVal != TzCommandError.NONE)
                        return retVal;
                }
            }
            // The view manager works on the party query before the role and number criteria below
            // are added.
            dbDataViewManager.FillDBManager( dbManager, false );


            string altText = string.Empty;
			DataTable dtAlternativeText = null;
			// The text fetched by this ID becomes the text of every opening-balance row. A lookup
			// error aborts the report.
			retVal = TZ_CI.dbGetStringByID( 35068, ref dtAlternativeText, ref altText );
			if( retVal != TzCommandError.NONE)
				return retVal;

            // Debtors and creditors each use their own membership and deactivation flags.
            // Deactivated parties are excluded unless includeInactive is set.
            if ( PersonRole == TzPersonRole.DEBITOR )
            {
                dbManager.Criteria.Add( TzPartyFrnFilter.ISDEBITOR, TzSQLOperator.EQUAL, true, true );
                if( !includeInactive )
                    dbManager.Criteria.Add( TzPartyFrnFilter.ISDEACTIVATED, TzSQLOperator.EQUAL, false, true );
            }
            else
            {
                dbManager.Criteria.Add( TzPartyFrnFilter.ISCREDITOR, TzSQLOperator.EQUAL, true, true );
                if( !includeInactive )
                    dbManager.Criteria.Add( TzPartyFrnFilter.ISCREDITORDEACTIVATED, TzSQLOperator.EQUAL, false, true );
            }
            
			//Report soll sich auch per Bookmark ausführen können => Debitoren-/Kreditorennr. von-bis checken
            if ( SQLTransaction.CheckOnInputValues( TZ_CI.ds_in, "ReportSettings", 1,
                                                    "partyFID", "System.Int32",
                                                    "isTyped", "System.Boolean") == TzCommandError.NONE )
			{
				// When the input dataset carries a ReportSettings row with an int partyFID and a
				// bool isTyped, the report is narrowed to that single party and the number range
				// is not applied.
				int partyID = (int)TZ_CI.ds_in.Tables["ReportSettings"].Rows[0]["partyFID"];
				IsTyped = (bool)TZ_CI.ds_in.Tables["ReportSettings"].Rows[0]["isTyped"];
				dbManager.Criteria.Add( TzPartyFilter.FID, TzSQLOperator.EQUAL, partyID, true );
			}
			else
			{
				// Each bound is applied only when positive, so the default of -1 from CreateFilter
				// leaves that side open.
				if( (int)FilterRow[ "partyNumFrom" ] > 0 )
					dbManager.Criteria.Add( TzPartyFilter.PARTYNUMBER, TzSQLOperator.MOREEQUAL,
                                            (int)FilterRow[ "partyNumFrom" ], true );
				if( (int)FilterRow[ "partyNumTo" ] > 0 )
					dbManager.Criteria.Add( TzPartyFilter.PARTYNUMBER, TzSQLOperator.LOWEREQUAL,
                                            (int)FilterRow[ "partyNumTo" ], true );
			}

			// The partyID column of this selection is read below to collect the ids.
			dbManager.SelFlt = dbManager.SelFlt.Empty |
				TzPartyFilter.FID |
				TzPartyFilter.PARTYNUMBER |
                TzPartyFilter.VIRTUALFULLTYPENAME |
                TzPartyFilter.NAME |
                TzPartyFilter.ZIP |
                TzPartyFilter.CITY |
                TzPartyFilter.PHONE |
                TzPartyFilter.HOMEPAGE |
                TzPartyFilter.MAILTO;

			dbManager.FrnFlt = dbManager.FrnFlt.Empty |
				TzPartyFrnFilter.BLOCKPOSTING;

			// m_dataMember holds the selected parties and ends up as the parent side of the output
			// relation.
			retVal = dbManager.dbSelect( out m_dataMember );
			if( retVal != TzCommandError.NONE ) return retVal;

            // With no party selected, the placeholder -1 keeps the list passed to GetInteravls and
            // the criteria built from it non-empty.
            List<int> partyIds = new List<int>();
            foreach (int idx in SQLTransaction.TableColumnToArray(m_dataMember, "partyID"))
                partyIds.Add(idx);
            if (partyIds.Count == 0)
                partyIds.Add(-1);
            List<int[]> partyIntervals = GetInteravls(partyIds);

            DataTable dtPartyCurrency = null;
            // Carry-forward balances per party and currency at the start date. The loop below
            // reads partyFID, isoCode, balanceCF, balanceCFFC and currencyFID from them.
            retVal = Party.GetPartyCurrencyBalanceCF(TZ_CI, PersonRole, Stichtag, GetCriteria(TzAttributProvider.GetFullName(TzPartyFilter.FID), partyIntervals), ref dtPartyCurrency);
            if (retVal != TzCommandError.NONE)
                return retVal;

			DataTable dtPostings = null;
            // Alle Posting's ermitteln
            dbManager.Table = TzTable.PDTABLE;
            dbManager.SelFlt = dbManager.SelFlt.Empty |
								TzPostingFilter.DOCDATE |
								TzPostingFilter.POSTINGTYPEFID |
                                TzPostingFilter.AMOUNT |
								TzPostingFilter.ISDEBIT |
                                TzPostingFilter.VATAMOUNT |
                                TzPostingFilter.INVOICERATE |
                                TzPostingFilter.INVOICECURRENCYUNIT |
                                TzPostingFilter.MODIFYDATE |
                                TzPostingFilter.INVOICEPAYMENTACCOUNTFID |
                                TzPostingFilter.POSTINGINDEX |
                                TzPostingFilter.TRANSACTIONFID |
                                TzPostingFilter.FCAmount | TzPostingFilter.VATFCAmount | TzPostingFilter.InvoiceFID | TzPostingFilter.ExchangeRate;

            dbManager.FrnFlt = dbManager.FrnFlt.Empty |
                                TzPostingFrnFilter.DOCDATE |
                                TzPostingFrnFilter.DESCRIPTION |
                                TzPostingFrnFilter.SCCDIVISIONFID |
                                TzPostingFrnFilter.TEXT |
                                TzPostingFrnFilter.ISACCOUNTDEBIT |
                                TzPostingFrnFilter.SCCARTICLEFID |
                                TzPostingFrnFilter.PARTYFID |
                                TzPostingFrnFilter.INVOICECURRENCYFID |
                                TzPostingFrnFilter.ISBILLADJUSTEDBYPAYER |
                                TzPostingFrnFilter.BILLADJUSTEDBYPAYER |
                                TzPostingFrnFilter.INVOICENO |
                                TzPostingFrnFilter.INVOICEDATE |
                                TzPostingFrnFilter.POSTINGCONTRANO |
                                TzPostingFrnFilter.CONTRADESCRIPTION |
                                TzPostingFrnFilter.SCCDEPARTMENTFID |
                                TzPostingFrnFilter.POSTINGCONTRACODE |
                                TzPostingFrnFilter.POSTINGCODE |
                                TzPostingFrnFilter.TransactionTypeFID | TzPostingFrnFilter.CurrencyFID | TzPostingFrnFilter.CurrencyCode | TzPostingFrnFilter.IsKCAccount;

            // Postings must belong to the selected parties, fall between the start and end dates
            // inclusive, have the role's numeric value as account type, be linked to an invoice
            // and not be an invoice clearing.
            dbManager.Criteria.Add( new TzCriteriaItem( GetCriteria( TzAttributProvider.GetFullName(TzPostingFrnFilter.PARTYFID), partyIntervals) ) );
			dbManager.Criteria.Add( TzPostingFrnFilter.DOCDATE, TzSQLOperator.MOREEQUAL, Stichtag, true );
            dbManager.Criteria.Add( TzPostingFrnFilter.DOCDATE, TzSQLOperator.LOWEREQUAL, dateUntil, true );
			dbManager.Criteria.Add( TzPostingFrnFilter.ACCOUNTTYPE, TzSQLOperator.EQUAL, (int)PersonRole, true );
            dbManager.Criteria.Add(TzPostingFrnFilter.INVOICELINKED, TzSQLOperator.EQUAL, true, true);
            dbManager.Criteria.Add(TzPostingFrnFilter.INVOICECLEARING, TzSQLOperator.EQUAL, false, true);
            // A deleted transaction (DeleteTransaction keeps it marked, its balances taken back) is in no statement.
            dbManager.Criteria.Add(TzPostingFrnFilter.IsDeleted, TzSQLOperator.EQUAL, false, true);

            if (bFilterAuthorized)
                dbManager.Criteria.Add(TzPostingFrnFilter.FULLYAUTHORIZED, TzSQLOperator.EQUAL, true, true);

            // The per-currency Select further down re-sorts anyway, adding transactionFID and
            // postingIndex as tie-breakers.
            dbManager.Order.Add( TzPostingFrnFilter.DOCDATE );
            dbManager.Order.Add( TzPostingFilter.MODIFYDATE );

            retVal = dbManager.dbSelect( out dtPostings );
			if( retVal != TzCommandError.NONE ) return retVal;

            IxtaVik.TzDataTable dt = null;

            // Aktionskreis ermitteln
            dbManager.Table = TzTable.CLTABLE;
            dbManager.SelFlt = dbManager.SelFlt.Empty |
                TzIsDefaultFilter.CURRENCYFID;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty;
            dbManager.Criteria.Add(TzIsDefaultFilter.CLIENTFID, TzSQLOperator.EQUAL,
                                    TZ_CI.ClientID, true);

            retVal = dbManager.dbSelect( out dt );
            if (retVal != TzCommandError.NONE) return retVal;

            // Rows[0] assumes the client has a default row. Its currency marks opening rows in
            // that currency as isKCAccount.
            int aktionsKreisCurrencyId = dt.Rows[0][TzIsDefaultFilter.CURRENCYFID].IntValue;

            // The computed columns are filled for every posting that reaches the output. Opening
            // rows fill only the balance columns.
            dtPostings.Columns.Add("balance", typeof(decimal));
            dtPostings.Columns.Add("debitAmount", typeof(decimal));
            dtPostings.Columns.Add("creditAmount", typeof(decimal));

            dtPostings.Columns.Add("balanceFC", typeof(decimal));
            dtPostings.Columns.Add("debitAmountFC", typeof(decimal));
            dtPostings.Columns.Add("creditAmountFC", typeof(decimal));

            dtPostings.Columns.Add("originalAmount", typeof(decimal));
            dtPostings.Columns.Add("originalAmountFC", typeof(decimal));

            dtPostings.Columns.Add("isCFPosting", typeof(bool));

            // Clone copies only the schema, so the output table starts empty but with every
            // posting column plus the computed ones.
            DataTable dtCFPartyCurrencyBalances = dtPostings.Clone();

            m_dataMember.Columns.Add("currencyCode", typeof(string));

            // Überführe CF-Salden in Zeitraumzeilen
            dtCFPartyCurrencyBalances.Columns.Remove("originalAmount");
            // ImportRow copies values by column name, so the original amounts stay only on the
            // dtPostings rows.
            dtCFPartyCurrencyBalances.Columns.Remove("originalAmountFC");

            // The loop is index-based because empty parties are removed while iterating. The
            // decrement after RemoveAt keeps the next party from being skipped.
            for (int interIdx = 0; interIdx < m_dataMember.Rows.Count; interIdx++)
            {
                DataRow partyRow = m_dataMember.Rows[interIdx];
                int partyId = (int)partyRow["partyID"];
                // Currencies are sorted by isoCode, which sets the order of each party's opening
                // rows. A party with no balance rows gets no output rows and is not removed.
                DataRow[] dr = dtPartyCurrency.Select("partyFID = " + partyId, "isoCode");

                // Records whether any currency of this party has produced output yet, which
                // decides whether the party may be removed.
                bool bCFAdded = false;
                for (int i = 0; i < dr.Length; i++)
                {
                    DataRow drPartyCurrency = dr[i];
                    DataRow newRow = dtCFPartyCurrencyBalances.NewRow();

                    newRow["partyFID" ] = partyId;
                    // amount and fcAmount start as the carry-forward balances and then become the
                    // running balances for this currency's postings.
                    decimal amount = (decimal)drPartyCurrency["balanceCF"];
                    decimal fcAmount = (decimal)drPartyCurrency["balanceCFFC"];
                    newRow["balance"] = amount;
                    newRow["balanceFC"] = fcAmount;
                    newRow["docDate"] = Stichtag;
                    newRow["text"] = altText;
                    newRow["currencyFID"] = drPartyCurrency["currencyFID"];
                    newRow["currencyCode"] = drPartyCurrency["isoCode"];
                    newRow["isKCAccount"] = aktionsKreisCurrencyId == (int)newRow["currencyFID"];
                    newRow["isCFPosting"] = true;
                    // The party row keeps the code of the last currency processed, since it is
                    // overwritten on each pass.
                    partyRow["currencyCode"] = newRow["currencyCode"];

                    // The rate is local over foreign balance. For example, 110 and 100 give 1.1,
                    // while a zero foreign balance gives 1.
                    if (fcAmount == 0 || amount == fcAmount)
                        newRow["exchangeRate"] = 1;
                    else
                        newRow["exchangeRate"] = amount / fcAmount;

                    // These are this party's postings in this currency, in statement order. The
                    // first date criterion already matches the opening row's docDate.
                    DataRow[] currencyPostings = dtPostings.Select("partyFID = " + partyId + "AND invoiceCurrencyFID = " + (int)newRow["currencyFID"],"docDate, modifyDate, transactionFID, postingIndex");

                    // undokumentierte Salden nur berücksichtigten, 
                    // falls das Schalter includeEmpty gesetzt ist
                    if (!includeEmpty && currencyPostings.Length == 0 && !bCFAdded && amount == 0 && i + 1 == dr.Length)
                    {
                        // The party is dropped only when no earlier currency was output and this
                        // last currency also has a zero local balance and no postings. For
                        // example, CHF 0 and EUR 0, both without postings: CHF is skipped below,
                        // then EUR removes the party.
                        m_dataMember.Rows.RemoveAt(interIdx);
                        interIdx--;
                        continue;
                    }
                    // An empty currency that is not the last one is skipped without an opening
                    // row.
                    if (!includeEmpty && currencyPostings.Length == 0 && amount == 0)
                        continue;

                    dtCFPartyCurrencyBalances.Rows.Add(newRow);
                    bCFAdded = true;

                    // abschließend die Zeiträume aufbereiten
                    for (int j = 0; j < currencyPostings.Length; j++)
                    {
                        DataRow row = currencyPostings[j];
                        // The amounts are saved before any netting or side flip changes them.
                        // Postings skipped by the next two checks are neither output nor counted
                        // in the balance.
                        row["originalAmount"] = row["amount"];
                        row["originalAmountFC"] = row["fcAmount"];

                        //Verbuchungen auf Finanzkonto herausfiltern
                        if ((TzTransactionType)row["transactionTypeFID"] == TzTransactionType.PAYMENT && (int)row["postingIndex"] != 1)
                            continue;
                        //herausfiltern der Ausbuchungen
                        if ((TzPostingType)row["postingTypeFID"] == TzPostingType.ASSIGNTOBILL)
                            continue;

                        // A solved invoice's item line absorbs the following rows of the same
                        // invoice and transaction, stopping at the first row from another invoice
                        // or transaction or an INVOICEBILL row. It is then shown as one net
                        // amount.
                        if ((TzTransactionType)row["transactionTypeFID"] == TzTransactionType.SOLVED_INVOICE &&
                                (TzPostingType)row["postingTypeFID"] == TzPostingType.INVOICEITEM)
                        {
                            // Debits count positive and credits negative, so sides can be netted
                            // by simple addition.
                            decimal amountSum = true == (bool)row["isDebit"] ? (decimal)row["amount"] : -(decimal)row["amount"];
                            decimal fcAmountSum = true == (bool)row["isDebit"] ? (decimal)row["fcAmount"] : -(decimal)row["fcAmount"];

                            decimal vatAmountSum = true == (bool)row["isDebit"] ? (decimal)row["vatAmount"] : -(decimal)row["vatAmount"];
                            decimal vatFcAmountSum = true == (bool)row["isDebit"] ? (decimal)row["vatFcAmount"] : -(decimal)row["vatFcAmount"];
                            decimal sumAmount = 0;
                            decimal sumFcAmount = 0;

                            // Calc for that InvoiceFID
                            for (int rowIdx = j + 1; rowIdx < currencyPostings.Length; rowIdx++)
                            {
                                DataRow sumRow = currencyPostings[rowIdx];

                                // break conditions
                                if ((Guid)row["invoiceFID"] != (Guid)sumRow["invoiceFID"] ||
                                    (TzPostingType)sumRow["postingTypeFID"] == TzPostingType.INVOICEBILL ||
                                    (Guid)sumRow["transactionFID"] != (Guid)row["transactionFID"])
                                {
                                    break;
                                }

                                // When the stored exchange rate is 1 but the invoice rate is not,
                                // the foreign amounts are recomputed from the local amount, rate
                                // and unit before they are summed.
                                if ((decimal)sumRow["exchangeRate"] == 1 && 
                                    (decimal)sumRow["invoiceRate"] != 1)
                                {
                                    sumRow["fcAmount"] = TzFormat.CalcFCAmount((decimal)sumRow["amount"], (decimal)sumRow["invoiceRate"], (decimal)sumRow["invoiceCurrencyUnit"]);
                                    sumRow["vatFcAmount"] = TzFormat.CalcFCAmount((decimal)sumRow["vatAmount"], (decimal)sumRow["invoiceRate"], (decimal)sumRow["invoiceCurrencyUnit"]);
                                }

                                // Payment-type rows add to the sums and have their side flipped.
                                // Every scanned row has its account and contra account swapped.
                                // The outer loop later visits these rows again and outputs them
                                // with those changes.
                                if ((TzPostingType)sumRow["postingTypeFID"] == TzPostingType.ASSIGNTOPAYMENT ||
                                     (TzPostingType)sumRow["postingTypeFID"] == TzPostingType.PAYMENTITEM ||
                                     (TzPostingType)sumRow["postingTypeFID"] == TzPostingType.PAYMEXDIFF)
                                {
                                    amountSum += true == (bool)sumRow["isDebit"] ? (decimal)sumRow["amount"] : -(decimal)sumRow["amount"];
                                    fcAmountSum += true == (bool)sumRow["isDebit"] ? (decimal)sumRow["fcAmount"] : -(decimal)sumRow["fcAmount"];
                                    vatAmountSum += true == (bool)sumRow["isDebit"] ? (decimal)sumRow["vatAmount"] : -(decimal)sumRow["vatAmount"];
                                    vatFcAmountSum += true == (bool)sumRow["isDebit"] ? (decimal)sumRow["vatFcAmount"] : -(decimal)sumRow["vatFcAmount"];
                                    sumRow["isDebit"] = !(bool)sumRow["isDebit"];
                                }

                                string accountTemp = (string)sumRow["accountCode"];
                                sumRow["accountCode"] = sumRow["contraAccount"];
                                sumRow["contraAccount"] = accountTemp;
                            }

                            // The net includes VAT, since the VAT fields of the item row are
                            // zeroed below.
                            sumAmount = amountSum + vatAmountSum;
                            sumFcAmount = fcAmountSum + vatFcAmountSum;

                            // The same rate rule as for the scanned rows also covers the foreign
                            // total.
                            if ((decimal)row["exchangeRate"] == 1 &&
                                (decimal)row["invoiceRate"] != 1)
                            {
                                sumFcAmount = TzFormat.CalcFCAmount(sumAmount, (decimal)row["invoiceRate"], (decimal)row["invoiceCurrencyUnit"]);
                            }

                            // For example, an item of 100 debit plus 8 VAT and a payment item of
                            // 50 credit give 58, so the row becomes a 58 debit with no VAT. A net
                            // of zero falls on the credit side.
                            row["isDebit"] = true == (sumAmount > 0);
                            row["amount"] = Math.Abs(sumAmount);
                            row["fcAmount"] = Math.Abs(sumFcAmount);
                            row["vatAmount"] = 0;
                            row["vatFcAmount"] = 0;
                        }

                        //Drehe den Amount auf der Zahlung um
                        if (((int)row["invoicePaymentAccountFID"] != -1) && (TzTransactionType)row["transactionTypeFID"] == TzTransactionType.PAYMENT)
                            row["isDebit"] = !((bool)row["isDebit"]);

                        // Umsatzberechnung
                        if ((bool)row["isDebit"])
                        {
                            // After the flip above for payments that carry an invoice payment
                            // account (not -1), isDebit decides which column receives amount plus
                            // VAT, and the other is set to zero.
                            row["debitAmount"] = (decimal)row["amount"] + (decimal)row["vatAmount"];
                            row["creditAmount"] = 0;

                            row["debitAmountFC"] = (decimal)row["fcAmount"] + (decimal)row["vatFcAmount"];
                            row["creditAmountFC"] = 0;
                        }
                        else
                        {
                            row["creditAmount"] = (decimal)row["amount"] + (decimal)row["vatAmount"];
                            row["debitAmount"] = 0;

                            row["creditAmountFC"] = (decimal)row["fcAmount"] + (decimal)row["vatFcAmount"];
                            row["debitAmountFC"] = 0;
                        }

                        // Saldoberechnung
                        if (((bool)row["isDebit"] && PersonRole == TzPersonRole.DEBITOR) ||
                            (!((bool)row["isDebit"]) && PersonRole == TzPersonRole.CREDITOR))
                        {
                            // Debits raise a debtor's balance and credits raise a creditor's. For
                            // example, a creditor at 200 with a 50 credit goes to 250, then a 30
                            // debit brings it to 220.
                            amount += (decimal)row["amount"] + (decimal)row["vatAmount"];
                            fcAmount += (decimal)row["fcAmount"] + (decimal)row["vatFcAmount"];
                        }
                        else
                        {
                            amount -= (decimal)row["amount"] + (decimal)row["vatAmount"];
                            fcAmount -= (decimal)row["fcAmount"] + (decimal)row["vatFcAmount"];
                        }

                        row["balance"] = amount;
                        row["balanceFC"] = fcAmount;


                        row["isCFPosting"] = false;
                        
                        // The processed posting is copied into the output after this currency's
                        // opening row. The source row stays in dtPostings.
                        dtCFPartyCurrencyBalances.ImportRow(row);
                    }
                }
            }

            // Verbinde
            m_dataMember.Columns["partyID"].ColumnName = "partyRel";
            // Both sides are renamed to partyRel so the relation below links each party to its
            // opening and posting rows.
            dtCFPartyCurrencyBalances.Columns["partyFID"].ColumnName = "partyRel";

            AddRelation( m_dataMember.Columns["partyRel"], dtCFPartyCurrencyBalances.Columns["partyRel"]);

            // The output table is registered only after every party has been processed. Any
            // earlier error returns without output.
            AddOutReportTable(TZ_CI, dtCFPartyCurrencyBalances);
            return TzCommandError.NONE;
        }

		internal override IxtaVik.TzCommandError CreateFilter( TzNetClient TZ_CI )
		{
			// create filter row from base data
			TzCommandError retVal = base.CreateFilter( TZ_CI );
			if( retVal != IxtaVik.TzCommandError.NONE ) return retVal;

			DateTime datumFrom = DateTime.Now;
			DateTime datumUntil = DateTime.Now;

            // GetDates supplies the default period, replacing the placeholder values of
            // DateTime.Now.
            retVal = SQLTransaction.GetDates(TZ_CI, ref datumFrom, ref datumUntil);
            if (retVal != IxtaVik.TzCommandError.NONE) return retVal;

			// GetDataMember reads these columns from the first filter row, and its casts need the
			// defaults assigned below.
			m_reportFilter.Columns.Add( "dateFrom", typeof(System.DateTime) );
			m_reportFilter.Columns.Add( "dateUntil", typeof(System.DateTime) );
			m_reportFilter.Columns.Add( "newPagePerParty", typeof(bool) );
			m_reportFilter.Columns.Add( "includeInactive", typeof(bool) );
			m_reportFilter.Columns.Add( "includeEmpty", typeof(bool) );
			m_reportFilter.Columns.Add( "inclNotAuthorized", typeof(bool) );
			m_reportFilter.Columns.Add( "partyNumFrom", typeof(int) );
			m_reportFilter.Columns.Add( "partyNumTo", typeof(int) );
			
			TzDBManager dbManager = new TzDBManager( TZ_CI, false );
			dbManager.Table = TzTable.CLTABLE;
			// Only the sort flag matching the report's role is used.
			dbManager.SelFlt = TzFilter.EmptyFilter |
				               TzIsDefaultFilter.DEBITORSORTBYNAME |
				               TzIsDefaultFilter.CREDITORSORTBYNAME;

			dbManager.Criteria.Add( TzIsDefaultFilter.CLIENTFID, TzSQLOperator.EQUAL, TZ_CI.ClientID , true );

			IxtaVik.TzDataTable dtDefaults = null;
			retVal = dbManager.dbSelect( out dtDefaults );
			if( retVal != TzCommandError.NONE ) return retVal;

            IxtaVik.TzDataRow dataRow = dtDefaults.Rows[0];

            // && binds tighter than ||, so a debtor uses the debtor flag and a creditor the
            // creditor flag.
            bool bSortByName = this.PersonRole == TzPersonRole.DEBITOR && dataRow[TzIsDefaultFilter.DEBITORSORTBYNAME].BooleanValue ||
                               this.PersonRole == TzPersonRole.CREDITOR && dataRow[TzIsDefaultFilter.CREDITORSORTBYNAME].BooleanValue;

			//Die zu berücksichtigenden Kunden anhand der Berücksichtigensfilter im Firmenstamm
            dbManager.Table = TzTable.PTTABLE;
            // These are the parties offered with the filter. Unlike GetDataMember, inactive
            // parties are not excluded here, and ISACTIVATED is selected instead.
            dbManager.SelFlt = dbManager.SelFlt.Empty | 
                TzPartyFilter.FID | 
                TzPartyFilter.NAME | //Firma
                TzPartyFilter.ISACTIVATED |
                TzPartyFilter.PARTYNUMBER |
                TzPartyFilter.VIRTUALFULLTYPENAME | //Typ
                TzPartyFilter.HOMEPAGE |
                TzPartyFilter.MAILTO |
				TzPartyFilter.ZIP
                ;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty;
			dbManager.Criteria.Add( TzPartyFilter.CLIENTFID, TzSQLOperator.EQUAL, TZ_CI.ClientID, true );
            if (this.PersonRole == TzPersonRole.CREDITOR)
                dbManager.Criteria.Add( TzPartyFrnFilter.ISCREDITOR, TzSQLOperator.EQUAL, true, true );
            if (this.PersonRole == TzPersonRole.DEBITOR)
                dbManager.Criteria.Add( TzPartyFrnFilter.ISDEBITOR, TzSQLOperator.EQUAL, true, true );

            // The sort order follows the client default: by full type name when sort by name is
            // set, otherwise by party number.
            if (bSortByName)
				dbManager.Order.Add( TzPartyFilter.VIRTUALFULLTYPENAME );
			else
				dbManager.Order.Add( TzPartyFilter.PARTYNUMBER );

			DataTable dt;
			retVal = dbManager.dbSelect( out dt );
			if( retVal != TzCommandError.NONE ) return retVal;

			DataRow row;

            AddOutReportFilterTable(TZ_CI, dt);

			// Rows[0] assumes the base setup created one filter row.
			row = m_reportFilter.Rows[0];
			row["dateFrom"] = datumFrom;
			row["dateUntil"] = datumUntil;
			// By default every option is off except one page per party and including unauthorized
			// postings.
			row["newPagePerParty"] = true;
			row["includeEmpty"] = false;
			row["includeInactive"] = false;
            row["inclNotAuthorized"] = true;
			// A value of -1 leaves both ends of the party number range open.
			row["partyNumFrom"] = -1;
			row["partyNumTo"] = -1;

			return IxtaVik.TzCommandError.NONE;
		}

		internal override IxtaVik.TzCommandError GetFilter( TzNetClient TZ_CI, DataTable dtFilter )
		{
			// The base result is passed through, so an error comes back unchanged and success
			// returns NONE.
			IxtaVik.TzCommandError retVal = base.GetFilter ( TZ_CI, dtFilter );
			if( retVal != TzCommandError.NONE ) return retVal;
            return IxtaVik.TzCommandError.NONE;
		}

		/// <summary>
		/// This is used only when the default view manager cannot be obtained and the client's
		/// current view is not one of the party views.
		/// </summary>
		protected virtual TzDataViewEnum DataViewType { get { return TzDataViewEnum.PARTYDEBTORS; } }

		/// <summary>
		/// Off by default, so reports that don't override it never restrict postings to fully
		/// authorized ones.
		/// </summary>
		protected virtual bool UseAuthorizedFilter { get { return false; } }

	}
}
