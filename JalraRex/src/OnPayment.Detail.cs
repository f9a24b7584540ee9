/*
 * Loads one payment with its postings and rebuilds a per-invoice PaymentDetail table from them. It
 * can also fetch the invoices concerned and recalculate their balances, discounts and payment
 * rates, and it can set a flag on payment runs after an access check. GetPaymentDetail works on
 * ref tables: a table the caller passes non-null is used as it is, and each null table is queried
 * through a single TzDBManager. Postings sorted by invoice are grouped so that each new invoiceFID
 * starts a detail row, and a fresh detailRel Guid links that row to its postings.
 * CreateSpecialPaymentDetailSchema supplies the detail table, whose column defaults the
 * accumulation depends on.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

using IxtaVik;
using Obbenix;

namespace JalraRex {
    internal partial class OnPayment : SQLTransaction {
        #region Get PaymentDetail
        /// <summary>
        /// Returns Succeeded without touching any table when guidPaymentID is Guid.Empty, and
        /// PaymentNotFound when no row of dtPayment matches the ID. Otherwise dtDetail is always
        /// replaced, and dtPaymentDetailPosting receives a copy of each invoice posting. A database
        /// error is returned at once and can leave the ref tables partly filled. dtInvoices is only
        /// queried when includeInvoice is true, but a non-null dtInvoices from the caller still has
        /// its balances rewritten in place.
        /// </summary>
        internal static TzCommandError GetPaymentDetail(TzNetClient TZ_CI, Guid guidPaymentID, bool includeInvoice, ref System.Data.DataTable dtPayment, ref System.Data.DataTable dtDetail, ref System.Data.DataTable dtInvoices, ref System.Data.DataTable dtPaymentPosting, ref System.Data.DataTable dtPaymentDetailPosting) {
            TzCommandError TZE = TzCommandError.Succeeded;
            // One manager serves every query in the method, so Reset is called before each main
            // query to drop the criteria and filters of the previous one.
            TzDBManager dbm = new TzDBManager(TZ_CI, false);

            // An empty ID skips all work, and the method falls through to the final Succeeded.
            if (guidPaymentID != Guid.Empty) {
                #region payment table
                if (dtPayment == null) {
                    dbm.Reset();
                    dbm.Table = TzTable.Payment;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.All;
                    dbm.Criteria.Add(TzPaymentFilter.PaymentID, TzSQLOperator.Equats, guidPaymentID);
                    TZE = dbm.dbSelect(out dtPayment);
                    if (TZE != TzCommandError.Succeeded)
                        return TZE;
                }
                // The payment is filtered in memory because a caller-supplied table may hold other
                // payments; the Guid is embedded in the filter expression by its string form.
                DataRow[] drPaymentRows = dtPayment.Select("paymentID = '" + guidPaymentID + "'");
                if (drPaymentRows.Length == 0)
                    return TzCommandError.PaymentNotFound;
                else {
                    // Adds a fee column when the payment table lacks one, so the Payment-type
                    // postings below have somewhere to write the fee; only Rows[0] is initialised
                    // to 0.
                    if (!dtPayment.Columns.Contains("fee")) {
                        dtPayment.Columns.Add("fee", typeof(decimal));
                        dtPayment.Rows[0]["fee"] = 0;
                    }

                    // These casts throw if the column holds DBNull. partyFID and personRole narrow
                    // the invoice query, personRole also decides the sign, isConfirmed picks the
                    // balance base, and docDate is the reference date for currency rates and
                    // invoice parameters.
                    int partyFID = (int) drPaymentRows[0]["partyFID"];
                    bool isConfirmed = (bool) drPaymentRows[0]["isConfirmed"];
                    TzPersonRole personRole = (TzPersonRole) ((int) drPaymentRows[0]["personRoleFID"]);
                    TzPaymentTransactionType TPType = (TzPaymentTransactionType) ((int) drPaymentRows[0]["paymentTransactionTypeFID"]);
                    DateTime docDate = (DateTime) drPaymentRows[0]["docDate"];
                #endregion
                #region Posting Rows
                    if (dtPaymentPosting == null) {
                        dbm.Reset();
                        dbm.Table = TzTable.Posting;
                        dbm.SelFlt = dbm.SelFlt.All;
                        // The joined posting columns carry party, invoice and currency data, so
                        // each detail row can be filled from its first posting without further
                        // queries.
                        dbm.FrnFlt = dbm.FrnFlt.Empty |
                            TzPostingFrnFilter.AccountID |
                            TzPostingFrnFilter.AccountTypeName |
                            TzPostingFrnFilter.AccountNum |
                            TzPostingFrnFilter.AccountShortName |
                            TzPostingFrnFilter.AccountName |
                            TzPostingFrnFilter.AccountDescr |
                            TzPostingFrnFilter.AccountPersonFID |
                            TzPostingFrnFilter.PostingTypeDescr |
                            TzPostingFrnFilter.PostingRelType |
                            TzPostingFrnFilter.ContraAccountID |
                            TzPostingFrnFilter.ContraAccountNum |
                            TzPostingFrnFilter.ContraAccountShortName |
                            TzPostingFrnFilter.TransactionType |
                            TzPostingFrnFilter.PersonRoleID |
                            TzPostingFrnFilter.DocID |
                            TzPostingFrnFilter.DocTypeName |
                            TzPostingFrnFilter.DocRelType |
                            TzPostingFrnFilter.DocOpenAreaName |
                            TzPostingFrnFilter.PartyID |
                            TzPostingFrnFilter.PartyName |
                            TzPostingFrnFilter.PartyNum |
                            TzPostingFrnFilter.DocNum |
                            TzPostingFrnFilter.DocText |
                            TzPostingFrnFilter.DocDate |
                            TzPostingFrnFilter.PaymentTerms |
                            TzPostingFrnFilter.PaymentDays |
                            TzPostingFrnFilter.PartyFID |
                            TzPostingFrnFilter.PosPartyFID |
                            TzPostingFrnFilter.PosPartyNum |
                            TzPostingFrnFilter.PartyShortName |
                            TzPostingFrnFilter.FreePartyNum |
                            TzPostingFrnFilter.CurrencyID |
                            TzPostingFrnFilter.CurrencyName |
                            TzPostingFrnFilter.CurrencyDescr |
                            TzPostingFrnFilter.HasExchangeRate |
                            TzPostingFrnFilter.CurrencyUnit |
                            TzPostingFrnFilter.DocCurrencyID |
                            TzPostingFrnFilter.DocCurrencyName |
                            TzPostingFrnFilter.DocCurrencyDescr |
                            TzPostingFrnFilter.CurrencyCode |
                            TzPostingFrnFilter.InvoiceID |
                            TzPostingFrnFilter.InvoiceNum |
                            TzPostingFrnFilter.FreeInvoiceNum |
                            TzPostingFrnFilter.InvoiceText |
                            TzPostingFrnFilter.InvoiceDate |
                            TzPostingFrnFilter.InvoiceDueDate |
                            TzPostingFrnFilter.InvoiceAmount |
                            TzPostingFrnFilter.PayslipCode |
                            TzPostingFrnFilter.InvoiceCurrencyID |
                            TzPostingFrnFilter.InvoiceCurrencyCode |
                            TzPostingFrnFilter.InvoiceExchangeRate |
                            TzPostingFrnFilter.InvoiceCurrencyUnit |
                            TzPostingFrnFilter.InvoicePersonRoleID |
                            TzPostingFrnFilter.InvoiceIsCreditNote |
                            TzPostingFrnFilter.VatCodeID |
                            TzPostingFrnFilter.VatCodeName |
                            TzPostingFrnFilter.CostCenterID |
                            TzPostingFrnFilter.CostCenterName |
                            TzPostingFrnFilter.PaymentID |
                            TzPostingFrnFilter.PaymentDate |
                            TzPostingFrnFilter.PaymentText |
                            TzPostingFrnFilter.PaymentTransactionTypeID |
                            TzPostingFrnFilter.PaymentIsConfirmed |
                            TzPostingFrnFilter.PaymentCurrencyID;
                        // Postings are selected through their transactionFID, which equals the
                        // payment ID.
                        dbm.Criteria.Add(TzPostingFilter.TransactionFID, TzSQLOperator.Equats, guidPaymentID);
                        TZE = dbm.dbSelect(out dtPaymentPosting);
                        if (TZE != TzCommandError.Succeeded)
                            return TZE;
                    }
                    // Maps each invoice Guid to its detail row so the invoice recalculation
                    // further down can find the row again.
                    Hashtable htInvoices = new Hashtable();
                    // als 'detailRel' wird die PaymentDetail garantiert immer eindeutig mit der Posting verknpft (auch bei unvollstndigen Zahlungen - 'invoiceNum')
                    if (!dtPaymentPosting.Columns.Contains("detailRel"))
                        dtPaymentPosting.Columns.Add("detailRel", typeof(Guid));
                    // The sort by invoiceFID and then postingIndex keeps all postings of one
                    // invoice next to each other. Grouping depends on this: an invoice whose
                    // postings were split apart would start a second detail row, and
                    // htInvoices.Add would throw on the duplicate key.
                    DataRow[] drPostingRows = dtPaymentPosting.Select("transactionFID = '" + guidPaymentID + "'", "invoiceFID, postingIndex");
                    // The clone is made after detailRel was added, so the detail-posting table
                    // also has the detailRel column.
                    if (dtPaymentDetailPosting == null)
                        dtPaymentDetailPosting = dtPaymentPosting.Clone();
                #endregion
                #region create PaymentDetail
                    // Always a new table, even if the caller passed one in.
                    dtDetail = CreateSpecialPaymentDetailSchema(); // dt ist abweichend

                    // postings for each paymentDetail
                    Guid guidInvoicePos = Guid.Empty;
                    // The detail row of the current invoice group, reused for every posting of
                    // that invoice.
                    DataRow drPaymentDetail = null;
                    ArrayList invoiceIDs = new ArrayList();
                    int sign = 1;
                    // Holds the exchange rate of the first Invoice, Credit or InvoiceCorrection
                    // posting per invoice; only invoices present here are recalculated later.
                    Hashtable htPaymentRate = new Hashtable();

                    foreach (DataRow drPostingLine in drPostingRows) {
                        #region debitor- / creditor-positions
                        // Postings without an invoice are only used when they are Payment
                        // postings, to derive the fee.
                        if ((Guid) drPostingLine["invoiceFID"] != Guid.Empty) {
                            // A change of invoiceFID from the previous posting starts a new detail
                            // row.
                            if (guidInvoicePos != (Guid) drPostingLine["invoiceFID"]) {
                                drPaymentDetail = dtDetail.NewRow();
                                // The same Guid is written to each posting of the group, which
                                // ties detail rows and postings together one to one.
                                drPaymentDetail["detailRel"] = Guid.NewGuid();
                                dtDetail.Rows.Add(drPaymentDetail);

                                // invoice position / new PaymentDetail
                                guidInvoicePos = (Guid) drPostingLine["invoiceFID"];
                                drPaymentDetail["paymentFID"] = guidPaymentID;
                                drPaymentDetail["invoiceFID"] = guidInvoicePos;
                                // Hashtable.Add throws ArgumentException if the invoice already
                                // has a row, which is why the sort order above matters.
                                htInvoices.Add(guidInvoicePos, drPaymentDetail);
                                invoiceIDs.Add(guidInvoicePos);

                                drPaymentDetail["partyNum"] = drPostingLine["partyNum"];
                                drPaymentDetail["freePartyNum"] = drPostingLine["freePartyNum"];
                                drPaymentDetail["payslipCode"] = drPostingLine["payslipCode"];
                                drPaymentDetail["invoiceNum"] = drPostingLine["invoiceNum"];
                                drPaymentDetail["freeInvoiceNum"] = drPostingLine["freeInvoiceNum"];
                                drPaymentDetail["partyShortName"] = drPostingLine["partyShortName"];
                                drPaymentDetail["partyName"] = drPostingLine["partyName"];
                                drPaymentDetail["currencyCode"] = drPostingLine["currencyCode"];
                                drPaymentDetail["invoiceDate"] = drPostingLine["invoiceDate"];
                                drPaymentDetail["invoiceDueDate"] = drPostingLine["invoiceDueDate"];
                                drPaymentDetail["partyFID"] = drPostingLine["partyFID"];
                                drPaymentDetail["invoiceText"] = drPostingLine["invoiceText"];
                                // A negative invoice amount marks a credit note, e.g.
                                // invoiceAmount -200 gives true and 350 gives false.
                                drPaymentDetail["isCreditNote"] = (decimal) drPostingLine["invoiceAmount"] < 0;

                                // When the payment row has no currency code, it takes the code of
                                // the first invoice posting, and later postings no longer change
                                // it.
                                if (Convert.IsDBNull(drPaymentRows[0]["currencyCode"]) || drPaymentRows[0]["currencyCode"].ToString().Trim() == string.Empty) {
                                    drPaymentRows[0]["currencyCode"] = drPostingLine["currencyCode"];
                                }
                            }
                            // update sign, if invoiceType is 'Kreditorenrechnung (Gutschrift)'
                            #region Lieferanten-Gutschrift
                            if (personRole == TzPersonRole.Creditor) {
                                // For creditors a debit posting gives +1 and a credit gives -1;
                                // for all other roles it is the reverse. The sign is recomputed
                                // for every posting.
                                if ((bool) drPostingLine["isDebit"])
                                    sign = 1;
                                else
                                    sign = -1;
                            } else {
                                // Gutschriften von Debitoren/AR-Rechnungskorrekturen
                                if (!(bool) drPostingLine["isDebit"])
                                    sign = 1;
                                else  // default
                                    sign = -1;
                            }
                            #endregion
                            // Totals including VAT, in key currency and in foreign currency.
                            decimal amountKC = (decimal) drPostingLine["amount"] + (decimal) drPostingLine["vatAmount"];
                            decimal amountFC = (decimal) drPostingLine["fcAmount"] + (decimal) drPostingLine["vatFcAmount"];
                            // detailRel is set on the source posting before ImportRow, so the
                            // imported copy carries the link as well.
                            drPostingLine["detailRel"] = drPaymentDetail["detailRel"];
                            dtPaymentDetailPosting.ImportRow(drPostingLine);

                            switch ((TzPostingType) drPostingLine["postingTypeFID"]) {
                            case TzPostingType.Invoice:
                            case TzPostingType.Credit:
                            case TzPostingType.InvoiceCorrection:
                            #region Faktura etc.
                                // Only the first qualifying posting of an invoice sets its rate.
                                if (!htPaymentRate.ContainsKey(guidInvoicePos)) {
                                    htPaymentRate.Add(guidInvoicePos, drPostingLine["exchangeRate"]);
                                }
                                // Worked example for a debtor debit posting with amount 100 and
                                // VAT 8: sign is -1, so amountKC = 108 * 1 = 108. toPay and
                                // toPayKC are overwritten by each posting of this kind, while
                                // payAmount and payAmountFC add up over them.
                                amountKC = amountKC * -sign;
                                amountFC = amountFC * -sign;
                                drPaymentDetail["text"] = drPostingLine["text"];
                                drPaymentDetail["toPay"] = amountFC;
                                drPaymentDetail["toPayKC"] = amountKC;
                                drPaymentDetail["currencyUnit"] = drPostingLine["currencyUnit"];
                                drPaymentDetail["payAmount"] = (decimal) drPaymentDetail["payAmount"] + amountKC;
                                drPaymentDetail["payAmountFC"] = (decimal) drPaymentDetail["payAmountFC"] + amountFC;
                                break;
                            #endregion
                            case TzPostingType.Writeoff:
                            #region Abschreibung
                                // Write-offs and discounts use sign rather than -sign, so they
                                // come out opposite to invoice lines. Only the key-currency value
                                // is stored, and the last such posting of an invoice wins; the
                                // conversion to foreign currency happens in the recalculation
                                // below.
                                amountKC = amountKC * sign;
                                drPaymentDetail["writeOff"] = amountKC;
                                break;
                            #endregion
                            case TzPostingType.Discount:
                            #region Skonto
                                amountKC = amountKC * sign;
                                // Like the write-off, the discount holds a key-currency amount
                                // until the invoice recalculation converts it.
                                drPaymentDetail["discount"] = amountKC;
                                break;
                            #endregion
                            case TzPostingType.PaymentDifference:
                            #region Abweichung
                                // die Differenzen am Stck mssen nicht umgerechnet werden, da die nur in unserer Whrung anfallen knnen!
                                amountKC = amountKC * -sign;
                                amountFC = amountFC * -sign;
                                drPaymentDetail["toPayKC"] = (decimal) drPaymentDetail["toPayKC"] + amountKC;
                                drPaymentDetail["payAmount"] = (decimal) drPaymentDetail["payAmount"] + amountKC;
                                // The foreign-currency amount is only accumulated when the
                                // posting's rate differs from 1.
                                if ((decimal) drPostingLine["exchangeRate"] != 1) {
                                    drPaymentDetail["payAmountFC"] = (decimal) drPaymentDetail["payAmountFC"] + amountFC;
                                }
                                break;
                            #endregion
                            }
                        #endregion
                        } else if ((TzPostingType) drPostingLine["postingTypeFID"] == TzPostingType.Payment) {

                        #region KK General Ledge postings
                            // A Payment posting without an invoice yields the fee value, taken
                            // from its foreign-currency amount.
                            decimal paymentAmount = (decimal)drPostingLine["amount"];
                            decimal paymentFcAmount = (decimal)drPostingLine["fcAmount"];
                            decimal exchangeRate = (decimal)drPostingLine["exchangeRate"];
                            decimal paymentExchangeRate = (decimal)drPaymentRows[0]["paymentRate"];
                            decimal currencyUnit = 1;

                            // Example: amount 500, fcAmount 500 and posting rate 1, while the
                            // payment rate is 0.9. This matches, so the FC amount is recomputed
                            // from the key amount with a looked-up rate and unit.
                            if (paymentAmount == paymentFcAmount && exchangeRate == 1 && paymentExchangeRate != 1) {
                                // FC = KC, Kurs im Payment stimmt, im Posting aber nicht
                                // -> Adjust/recalc FC Amount
                                exchangeRate = paymentExchangeRate;
                                // Starts from the payment rate and keeps it if no rate is found
                                // below.
                                int currencyFID = -1;
                                TzDataTable currencyTable;
                                // The rate lookup only runs when the payment table has a
                                // currencyFID column.
                                if (dtPayment.Columns.Contains("currencyFID")) {
                                    currencyFID = (int) drPaymentRows[0]["currencyFID"];

                                    // Get currency rate at PostingDate
                                    dbm.Table = TzTable.CurrencyRate;
                                    // Takes the rate whose ValidFromDate is the latest one on or
                                    // before docDate, because of the descending order and Rows[0].
                                    dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyRateFilter.ExchangeRate;
                                    dbm.Criteria.Add(TzCurrencyRateFilter.CurrencyFID, TzSQLOperator.Equats, currencyFID);
                                    dbm.Criteria.Add(TzCurrencyRateFilter.ValidFromDate, TzSQLOperator.LessOrEquals, docDate);
                                    dbm.Order.Add(TzCurrencyRateFilter.ValidFromDate, SortOrder.Descending);

                                    TzDataTable dtCurrencyRates = null;
                                    TZE = dbm.dbSelect(out dtCurrencyRates);
                                    if (TZE != TzCommandError.Succeeded) {
                                        return TZE;
                                    }

                                    if (dtCurrencyRates.Rows.Count > 0) {
                                        exchangeRate = dtCurrencyRates.Rows[0][TzCurrencyRateFilter.ExchangeRate].DecimalValue;
                                    } else {
                                        // Get current currency rate
                                        dbm.Table = TzTable.Currency;
                                        dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyFilter.ExchangeRate;
                                        dbm.Criteria.Add(TzCurrencyFilter.CurrencyFID, TzSQLOperator.Equats, currencyFID);

                                        TzDataTable dtCurrenciesCurrent = null;
                                        TZE = dbm.dbSelect(out dtCurrenciesCurrent);
                                        if (TZE != TzCommandError.Succeeded) {
                                            return TZE;
                                        }

                                        if (dtCurrenciesCurrent.Rows.Count > 0)
                                            exchangeRate = dtCurrenciesCurrent.Rows[0][TzCurrencyFilter.ExchangeRate].DecimalValue;
                                    }
                                }

                                // Get CurrencyUnit
                                currencyTable = null;
                                // currencyUnit stays 1 when no currency row comes back.
                                dbm.Table = TzTable.Currency;
                                dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyFilter.CurrencyUnit;
                                dbm.Criteria.Add(TzCurrencyFilter.CurrencyFID, TzSQLOperator.Equats, currencyFID);

                                TZE = dbm.dbSelect(out currencyTable);
                                if (TZE != TzCommandError.Succeeded) {
                                    return TZE;
                                }

                                if (currencyTable.Rows.Count > 0)
                                    currencyUnit = currencyTable.Rows[0][TzCurrencyFilter.CurrencyUnit].DecimalValue;

                                // Replaces the FC amount with the value recomputed from the key
                                // amount, rate and unit.
                                paymentFcAmount = TzFormat.CalcFCAmount(paymentAmount, exchangeRate, currencyUnit);
                            }

                            // The fee is mirrored into the first PaymentRun row of the client's
                            // output set when that table exists and has rows.
                            if (TZ_CI.ds_out.Tables.Contains("PaymentRun") && TZ_CI.ds_out.Tables["PaymentRun"].Rows.Count > 0) {
                                TZ_CI.ds_out.Tables["PaymentRun"].Rows[0]["fee"] = paymentFcAmount;
                            }
                            // If several Payment postings exist, the last one sets the fee.
                            drPaymentRows[0]["fee"] = paymentFcAmount;

                        #endregion
                        }
                    }

                    // round decimals to two digits
                    foreach (DataRow drPayment in dtDetail.Rows) {
                        // Rounds half away from zero to two places, e.g. 10.005 becomes 10.01.
                        // toPayKC is not rounded here; it is only rounded in the invoice
                        // recalculation.
                        drPayment["toPay"] = decimal.Round((decimal) drPayment["toPay"], 2, MidpointRounding.AwayFromZero);
                        drPayment["payAmount"] = decimal.Round((decimal) drPayment["payAmount"], 2, MidpointRounding.AwayFromZero);
                        drPayment["payAmountFC"] = decimal.Round((decimal) drPayment["payAmountFC"], 2, MidpointRounding.AwayFromZero);
                        drPayment["writeOff"] = decimal.Round((decimal) drPayment["writeOff"], 2, MidpointRounding.AwayFromZero);
                        drPayment["discount"] = decimal.Round((decimal) drPayment["discount"], 2, MidpointRounding.AwayFromZero);
                    }
                #endregion

                    if (includeInvoice) {
                    #region Invoice
                        DateTime calcDate = DateTime.Now;
                        DateTime calcTime = DateTime.Now;
                        // Aborts with the error if GetDates fails.
                        TZE = GetDates(TZ_CI, ref calcDate, ref calcTime);
                        if (TZE != TzCommandError.Succeeded) {
                            return TZE;
                        }

                        // Reset drops the posting and currency criteria that were added earlier.
                        dbm.Reset();
                        dbm.Table = TzTable.Invoice;
                        dbm.SelFlt = dbm.SelFlt.All;
                        dbm.FrnFlt = dbm.FrnFlt.Empty |
                            TzInvoiceFrnFilter.PartyDetailPaymentTermsSepa |
                            TzInvoiceFrnFilter.PartyID |
                            TzInvoiceFrnFilter.PartyBeAware |
                            TzInvoiceFrnFilter.PartyIDIBAN |
                            TzInvoiceFrnFilter.PartyPersonDetailPaymentTerms |
                            TzInvoiceFrnFilter.PartyIsProtected |
                            TzInvoiceFrnFilter.PartyDetailPaymentTermsText |
                            TzInvoiceFrnFilter.InvoiceAmount |
                            TzInvoiceFrnFilter.CurrencyCode |
                            TzInvoiceFrnFilter.InvoiceDate |
                            TzInvoiceFrnFilter.InvoiceDueDate |
                            TzInvoiceFrnFilter.ExchangeRate |
                            TzInvoiceFrnFilter.PartyFID |
                            TzInvoiceFrnFilter.IncotermShortName |
                            TzInvoiceFrnFilter.IncotermName |
                            TzInvoiceFrnFilter.IncotermLocation |
                            TzInvoiceFrnFilter.PostingIncotermShortName |
                            TzInvoiceFrnFilter.PostingIncotermName |
                            TzInvoiceFrnFilter.PostingIncotermLocation |
                            TzInvoiceFrnFilter.AccountLkStatus |
                            TzInvoiceFrnFilter.AccountValStatus |
                            TzInvoiceFrnFilter.PaymentDetailEsrNum |
                            TzInvoiceFrnFilter.PaymentDetailEsrReferenceNum |
                            TzInvoiceFrnFilter.IsTWINT |
                            TzInvoiceFrnFilter.EsrIban |
                            TzInvoiceFrnFilter.EsrIbanCurrencyCode |
                            TzInvoiceFrnFilter.OurBankNumber |
                            TzInvoiceFrnFilter.OurIBAN;

                        // invoiceIDs holds exactly the invoices that got a detail row.
                        dbm.Criteria.Add(TzInvoiceFilter.InvoiceID, TzSQLOperator.In, invoiceIDs);
                        // Except for clearing postings, an Or-joined group on SafeID, party, role
                        // and PartyIsProtected widens the selection beyond the listed IDs. A
                        // partyFID of -1 leaves out the party condition.
                        if (TPType != TzPaymentTransactionType.ClearingPosting) {
                            dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                            dbm.Criteria.BeginGroup();
                            dbm.Criteria.Add(TzInvoiceFilter.SafeID, TzSQLOperator.Equats, TZ_CI.ClientID);
                            dbm.Criteria.GroupOperator(TzSQLGroupOperator.And);
                            if (partyFID != -1) {
                                dbm.Criteria.Add(TzInvoiceFilter.PartyFID, TzSQLOperator.Equats, partyFID);
                            }
                            dbm.Criteria.Add(TzInvoiceFilter.PersonRoleID, TzSQLOperator.Equats, (int) personRole);
                            dbm.Criteria.Add(TzInvoiceFrnFilter.PartyIsProtected, TzSQLOperator.NotEquats, 0);
                            dbm.Criteria.EndGroup();
                        }
                        dbm.Criteria.Add(TzInvoiceFilter.CantBePaid, TzSQLOperator.Equats, false);
                        // docDate and the client's fiscal year are passed as query parameters.
                        dbm.SetParam(TzFieldParam.SystemDate, docDate);
                        dbm.SetParam(TzFieldParam.FiscalYearID, TZ_CI.FiscalYearID);
                        TZE = dbm.dbSelect(out dtInvoices);
                        if (TZE != TzCommandError.Succeeded)
                            return TZE;
                #endregion
                    }

                    #region Recalc currency-exchange
                    // Only invoices that have both a detail row and a recorded posting rate are
                    // recalculated; other rows of dtInvoices stay untouched.
                    if (dtInvoices != null) {
                        foreach (DataRow drInvoice in dtInvoices.Rows) {
                            Guid id = (Guid) drInvoice["invoiceID"];
                            if (htInvoices.ContainsKey(id) && htPaymentRate.ContainsKey(id)) {
                                DataRow dr = htInvoices[id] as DataRow;
                                decimal currencyUnitFactor = 1;
                                decimal rate = (decimal) drInvoice["exchangeRate"];
                                // The posting rate is rounded to six decimals before any
                                // comparison.
                                decimal paymentRate = decimal.Round((decimal) htPaymentRate[id], 6);
                                decimal mCurrencyUnit;

                                // If converting toPay at the posting rate reproduces payAmount, or
                                // converting payAmount back reproduces toPay, both rounded to two
                                // places, the posting rate is kept. Otherwise CalcRate derives a
                                // rate from the two amounts, and it may also set
                                // currencyUnitFactor for the conversions below.
                                if ((decimal.Round(TzFormat.CalcAmount((decimal) dr["toPay"], paymentRate, (decimal) dr["currencyUnit"], TZ_CI.isKCSwissRounded), 2, MidpointRounding.AwayFromZero) == (decimal) dr["payAmount"])
                                    || (decimal.Round(TzFormat.CalcFCAmount((decimal) dr["payAmount"], paymentRate, (decimal) dr["currencyUnit"]), 2, MidpointRounding.AwayFromZero) == (decimal) dr["toPay"])) {
                                    mCurrencyUnit = paymentRate;
                                } else {
                                    mCurrencyUnit = TzFormat.CalcRate((decimal) dr["payAmount"], (decimal) dr["toPay"], (decimal) dr["currencyUnit"], ref currencyUnitFactor);
                                }

                                // The key-currency discount and write-off are saved first, because
                                // the next two lines overwrite discount and writeOff with
                                // foreign-currency values at the invoice's own rate.
                                dr["discountKC"] = decimal.Round((decimal) dr["discount"], 2, MidpointRounding.AwayFromZero);
                                dr["writeOffKC"] = decimal.Round((decimal) dr["writeOff"], 2, MidpointRounding.AwayFromZero);
                                dr["discount"] = decimal.Round(TzFormat.CalcFCAmount((decimal) dr["discount"], rate, (decimal) dr["currencyUnit"], ref currencyUnitFactor), 2, MidpointRounding.AwayFromZero);
                                dr["writeOff"] = decimal.Round(TzFormat.CalcFCAmount((decimal) dr["writeOff"], rate, (decimal) dr["currencyUnit"], ref currencyUnitFactor), 2, MidpointRounding.AwayFromZero);
                                // Nets discount and write-off out of toPay, e.g. toPay 1000 minus
                                // discount 20 minus writeOff 5 gives 975.
                                dr["toPay"] = decimal.Round((decimal) dr["toPay"] - (decimal) dr["discount"] - (decimal) dr["writeOff"], 2, MidpointRounding.AwayFromZero);
                                dr["toPayKC"] = decimal.Round((decimal) dr["toPayKC"] - (decimal) dr["discountKC"] - (decimal) dr["writeOffKC"], 2, MidpointRounding.AwayFromZero);
                                dr["paymentRate"] = mCurrencyUnit;
                                decimal balanceFC = 0;
                                decimal notConfirmedBalanceFC = 0;
                                // The balance base is the confirmed balance for a confirmed
                                // payment and the not-confirmed balance otherwise.
                                if (isConfirmed)
                                    balanceFC = decimal.Round((decimal) drInvoice["balanceFC"], 2, MidpointRounding.AwayFromZero);
                                else
                                    balanceFC = decimal.Round((decimal) drInvoice["notConfirmedBalanceFC"], 2, MidpointRounding.AwayFromZero);
                                notConfirmedBalanceFC = decimal.Round((decimal) drInvoice["notConfirmedBalanceFC"], 2, MidpointRounding.AwayFromZero);
                                // Adds the detail's net toPay, write-off and discount back onto
                                // the base, e.g. base 0 plus 975 + 5 + 20 gives 1000.
                                drInvoice["balanceFC"] = decimal.Round(balanceFC + (decimal) dr["toPay"] + (decimal) dr["writeOff"] + (decimal) dr["discount"], 2, MidpointRounding.AwayFromZero);
                                // The key-currency balances are converted from the new FC balances
                                // at the rounded posting rate and the invoice's currency unit.
                                drInvoice["balance"] = decimal.Round(TzFormat.CalcAmount((decimal) drInvoice["balanceFC"], paymentRate, (decimal) drInvoice["currencyUnit"], TZ_CI.isKCSwissRounded), 2, MidpointRounding.AwayFromZero);
                                drInvoice["notConfirmedBalanceFC"] = decimal.Round(notConfirmedBalanceFC + (decimal) dr["toPay"] + (decimal) dr["writeOff"] + (decimal) dr["discount"], 2, MidpointRounding.AwayFromZero);
                                drInvoice["notConfirmedBalance"] = decimal.Round(TzFormat.CalcAmount((decimal) drInvoice["notConfirmedBalanceFC"], paymentRate, (decimal) drInvoice["currencyUnit"], TZ_CI.isKCSwissRounded), 2, MidpointRounding.AwayFromZero);
                                // The discount on the balance, e.g. balance 1000 at 2 percent
                                // gives 20. The key-currency figure goes through CalcConvertion
                                // with the client's discount rounding flag; the FC figure is only
                                // rounded.
                                dr["calcDiscount"] = decimal.Round(TzFormat.CalcConvertion((decimal) drInvoice["balance"] * (decimal) drInvoice["discountPercent"] / 100, TZ_CI.isDiscountSwissRounded), 2, MidpointRounding.AwayFromZero);
                                dr["calcDiscountFC"] = decimal.Round((decimal) drInvoice["balanceFC"] * (decimal) drInvoice["discountPercent"] / 100, 2, MidpointRounding.AwayFromZero);
                                dr["balance"] = drInvoice["balance"]; // wegen 1 zu n-Verhltniss
                                dr["balanceFC"] = drInvoice["balanceFC"]; // wegen 1 zu n-Verhltniss
                            }
                        }
                    }
                #endregion
                }
            }
            return TzCommandError.Succeeded;
        }

        /// <summary>
        /// Builds a new empty detail table on each call. The defaults let new rows start at zero,
        /// so the additions in GetPaymentDetail can cast and add without meeting DBNull.
        /// </summary>
        internal static DataTable CreateSpecialPaymentDetailSchema() {
            DataTable dt = new DataTable("PaymentDetail") {
                Columns = {
                    {"detailRel", typeof(Guid)},
                    {"paymentFID", typeof(Guid)},
                    {"invoiceFID", typeof(Guid)},
                    {"invoiceGroup", typeof(Guid)},
                    {"text", typeof(string)},
                    {"invoiceText", typeof(string)},
                    {"payAmount", typeof(decimal)},
                    {"payAmountFC", typeof(decimal)},
                    {"paymentRate", typeof(decimal)},
                    {"currencyUnit", typeof(decimal)},
                    {"toPay", typeof(decimal)},
                    {"toPayKC", typeof(decimal)},
                    {"writeOff", typeof(decimal)},
                    {"discount", typeof(decimal)},
                    {"writeOffKC", typeof(decimal)},
                    {"discountKC", typeof(decimal)},
                    {"difference", typeof(decimal)},
                    {"partyShortName", typeof(string)},
                    {"partyName", typeof(string)},
                    {"partyNum", typeof(int)},
                    {"invoiceNum", typeof(int)},
                    {"freeInvoiceNum", typeof(string)},
                    {"freePartyNum", typeof(string)},
                    {"payslipCode", typeof(string)},
                    {"invoiceDate", typeof(DateTime)},
                    {"invoiceDueDate", typeof(DateTime)},
                    {"currencyCode", typeof(string)},
                    {"calcDiscount", typeof(decimal)},
                    {"calcDiscountFC", typeof(decimal)},
                    {"balance", typeof(decimal)},
                    {"balanceFC", typeof(decimal)},
                    {"partyFID", typeof(int)},
                    {"isCreditNote", typeof(bool)},
                }
            };

            // define default values
            dt.Columns["paymentFID"].DefaultValue = Guid.Empty;
            dt.Columns["invoiceFID"].DefaultValue = Guid.Empty;
            dt.Columns["invoiceGroup"].DefaultValue = Guid.Empty;
            dt.Columns["detailRel"].DefaultValue = Guid.Empty;
            dt.Columns["text"].DefaultValue = string.Empty;
            dt.Columns["invoiceText"].DefaultValue = string.Empty;
            // Numeric columns start at 0 because payAmount, payAmountFC and toPayKC are read, cast
            // and added to before they are ever assigned.
            dt.Columns["payAmount"].DefaultValue = 0;
            dt.Columns["payAmountFC"].DefaultValue = 0;
            dt.Columns["paymentRate"].DefaultValue = 0;
            // currencyUnit defaults to 1 because only invoice-type postings set it, and the
            // conversions read it for every recalculated row.
            dt.Columns["currencyUnit"].DefaultValue = 1;
            dt.Columns["toPay"].DefaultValue = 0;
            dt.Columns["toPayKC"].DefaultValue = 0;
            dt.Columns["writeOff"].DefaultValue = 0;
            dt.Columns["discount"].DefaultValue = 0;
            dt.Columns["writeOffKC"].DefaultValue = 0;
            dt.Columns["discountKC"].DefaultValue = 0;
            dt.Columns["difference"].DefaultValue = 0;
            dt.Columns["partyShortName"].DefaultValue = string.Empty;
            dt.Columns["partyName"].DefaultValue = string.Empty;
            dt.Columns["partyNum"].DefaultValue = 0;
            dt.Columns["invoiceNum"].DefaultValue = 0;
            dt.Columns["freeInvoiceNum"].DefaultValue = string.Empty;
            dt.Columns["freePartyNum"].DefaultValue = Guid.Empty;
            dt.Columns["payslipCode"].DefaultValue = Guid.Empty;
            // DateTime.Now is evaluated once when the table is built, so every row without dates
            // gets the same timestamp.
            dt.Columns["invoiceDate"].DefaultValue = DateTime.Now;
            dt.Columns["invoiceDueDate"].DefaultValue = DateTime.Now;
            dt.Columns["currencyCode"].DefaultValue = string.Empty;
            dt.Columns["calcDiscount"].DefaultValue = 0;
            dt.Columns["calcDiscountFC"].DefaultValue = 0;
            dt.Columns["balance"].DefaultValue = 0;
            dt.Columns["balanceFC"].DefaultValue = 0;
            dt.Columns["partyFID"].DefaultValue = 0;
            dt.Columns["isCreditNote"].DefaultValue = false;

            return dt;
        }
        #endregion

        #region SetFlag
        /// <summary>
        /// An empty list returns Succeeded without any query. Each listed payment's TransactionType
        /// is read as a person role: creditor payments need write access to APPaymentRun and debtor
        /// payments to ARPaymentRun, while other roles are not checked. The first missing
        /// permission returns before anything is updated. The caller's manager is used without
        /// Reset, so its earlier criteria and filters are still in place.
        /// </summary>
        private static TzCommandError SetFlag(TzNetClient TZ_CI, TzDBManager dbm, IList paymentList, Enum flag, bool value) {
            if (paymentList.Count == 0) {
                return TzCommandError.Succeeded;
            }

            TzDataTable dtPaymentsTable = null;
            dbm.Table = TzTable.Payment;
            dbm.SelFlt = dbm.SelFlt.Empty | TzPaymentFilter.TransactionType;
            dbm.Criteria.Add(TzPaymentFilter.PaymentID, TzSQLOperator.In, paymentList);
            TzCommandError TZE = dbm.dbSelect(out dtPaymentsTable);
            if (TZE != TzCommandError.Succeeded) {
                return TZE;
            }

            foreach (TzDataRow drPayment in dtPaymentsTable.Rows) {
                TzPersonRole personRole = (TzPersonRole) drPayment[TzPaymentFilter.TransactionType].IntValue;
                switch (personRole) {
                    // check for Creditor-Payment
                    case TzPersonRole.Creditor:
                        if (!TZ_CI.Access(TzAccessArea.APPaymentRun, TzAccessMethod.Write))
                            return TzCommandError.UserHasNoAccessToMethod;
                        break;

                    // check for Debitor-Payment
                    case TzPersonRole.Debitor:
                        if (!TZ_CI.Access(TzAccessArea.ARPaymentRun, TzAccessMethod.Write))
                            return TzCommandError.UserHasNoAccessToMethod;
                        break;
                }
            }

            // Only the flag column is updated, and every payment run whose PaymentFID is in the
            // list gets the same value.
            dbm.Table = TzTable.PaymentRun;
            dbm.UpdFlt = dbm.UpdFlt.Empty | flag;
            dbm.DataRow[flag].Value = value;
            dbm.Criteria.Add(TzPaymentRunFilter.PaymentFID, TzSQLOperator.In, paymentList);
            return dbm.dbUpdate();
        }

        #endregion
    }
}
