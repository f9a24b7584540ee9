/*
 * Builds the data for the payment advice report. It selects payable payments of the current fiscal
 * year, either the runs chosen through the payment-runs view manager or one payment picked in the
 * filter. It then loads their special payment details, the parties those details name and, for
 * each distinct document date, the payable invoices. Each payment's per-party lines from
 * OnPayment.GetPaymentDetail fill a header table (payment and party) and a detail table, linked by
 * party and payment. GetDataMember reads the report filter row, so the filter must be created
 * first. The view manager's Confirmed value is overridden only for the duration of the payment
 * query and then restored.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

using TelbeNix;
using IxtaVik;

namespace JalraRex {
    /// <summary>
    /// payment advice report class.
    /// </summary>
    internal class TzAdivceSettlementReport : TzOrderReportBase {
        /// <summary>
        /// Creates the filter.
        /// </summary>
        /// <param name="TZ_CI">The C i.</param>
        /// <returns>TzCommandError.</returns>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI) {
            TzCommandError Err = base.CreateFilter(TZ_CI);
            if(Err != TzCommandError.NoError)
                return Err;
            // Adds the advice-specific layout flags to the single filter row the base creates.
            // Without the defaults set below, the new columns would stay DBNull and the Boolean
            // casts done by readers would fail.
            m_reportFilter.Columns.Add("combineRoterES", typeof(Boolean));
            m_reportFilter.Columns.Add("combineFremdwahrung", typeof(Boolean));
            m_reportFilter.Columns.Add("combineIBAN", typeof(Boolean));
            m_reportFilter.Columns.Add("isLeftPosition", typeof(Boolean));
            m_reportFilter.Rows[0]["isLeftPosition"] = true;
            m_reportFilter.Rows[0]["combineRoterES"] = false;
            m_reportFilter.Rows[0]["combineFremdwahrung"] = false;
            m_reportFilter.Rows[0]["combineIBAN"] = false;
            return Err;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        internal override TzReportType Type {
            get {
                return TzReportType.AdvicePaymentReport;
            }
        }

        /// <summary>
        /// Gets the data member.
        /// </summary>
        /// <param name="TZ_CI">The C i.</param>
        /// <returns>TzCommandError.</returns>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI) {
            TzCommandError Err = TzCommandError.NoError;

            // One DBMan is reused for every query below. Each query sets Table, SelFlt and FrnFlt
            // again before selecting.
            TzDBManager DBMan = new TzDBManager(TZ_CI, TzTable.Payable);

            DBMan.Criteria.Add(TzPaymentFrnFilter.FiscalYear, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
            DBMan.Criteria.Add(TzPaymentFrnFilter.WithoutRegard, TzSQLOperator.Equal, false);

            TzDBDataViewManager DVMan = null;
            Err = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.PayablesPaymentRunsComboBox, ref DVMan);
            if(Err != TzCommandError.NoError)
                return Err;

            // Confirmed belongs to a view manager obtained through GetInstance, so it is saved
            // here and written back on every path below. It is cleared so the payment criteria
            // ignore confirmation, unless the filter asks only for unconfirmed runs.
            Object Confirmed = (DVMan as TzPayablesPaymentRunsDVManager).Confirmed.SingleValue;
            (DVMan as TzPayablesPaymentRunsDVManager).Confirmed.SingleValue = null;
            if((Boolean)FilterRow["onlyNotConfirmed"])
                (DVMan as TzPayablesPaymentRunsDVManager).Confirmed.SingleValue = false;
            Err = DVMan.FillDBManagerCriteria(DBMan);
            if(Err != TzCommandError.NoError) {
                (DVMan as TzPayablesPaymentRunsDVManager).Confirmed.SingleValue = Confirmed;
                return Err;
            }

            Guid PaymentFID = (Guid)m_reportFilter.Rows[0]["paymentFID"];
            // With no single payment chosen, the view manager adds its own payment-run selection.
            // Otherwise the query is narrowed to that one payment.
            if(PaymentFID == Guid.Empty) {
                Err = DVMan.FillDBManager(DBMan, false);
                if(Err != TzCommandError.NoError) {
                    (DVMan as TzPayablesPaymentRunsDVManager).Confirmed.SingleValue = Confirmed;
                    return Err;
                }
            }
            else
                DBMan.Criteria.Add(TzPaymentFilter.Payment, TzSQLOperator.Equal, PaymentFID);
            DBMan.SelFlt = TzPaymentSelFilter.All;
            DBMan.FrnFlt = TzPaymentFrnFilter.All;

            DataTable dtPayment = null;

            // Confirmed is restored before the error check, so it is put back whether the fill
            // succeeds or fails.
            Err = DVMan.FillDBTable(DBMan, ref dtPayment);
            (DVMan as TzPayablesPaymentRunsDVManager).Confirmed.SingleValue = Confirmed;
            if(Err != TzCommandError.NoError)
                return Err;

            OnPayment.CreateSpecialPaymentDetailSchema().Columns.Add("paymentID", typeof(Guid));

            // Builds an empty table with the full special-payment-detail layout. dtOnPayment
            // copies that layout plus detailRel and is handed to GetPaymentDetail as a working
            // table.
            DataTable dtSpecialPaymentDetails = new TzDataRow(TzTable.SpecialPaymentDetail).ExportToFullDataTable();
            dtSpecialPaymentDetails.Rows.Clear();

            DataTable dtOnPayment = dtSpecialPaymentDetails.Clone();
            dtOnPayment.Columns.Add("detailRel", typeof(Guid));

            dtSpecialPaymentDetails = null;

            DBMan.Table = TzTable.SpecialPaymentDetail;
            DBMan.SelFlt = TzPaymentDetailsSelFilter.All;
            // Switches the shared DBMan to special payment details and lists the joined detail
            // kinds to read with them.
            DBMan.FrnFlt = TzFilter.EmptyFilter | TzPaymentDetailsFrnFilter.Empty |
                TzPaymentDetailsFrnFilter.SPDConsignation |
                TzPaymentDetailsFrnFilter.SPDCost |
                TzPaymentDetailsFrnFilter.SPDCostGS |
                TzPaymentDetailsFrnFilter.SPDCostSK |
                TzPaymentDetailsFrnFilter.SPDCostStock |
                TzPaymentDetailsFrnFilter.SPDCourier |
                TzPaymentDetailsFrnFilter.SPDCourierGS |
                TzPaymentDetailsFrnFilter.SPDCourierSK |
                TzPaymentDetailsFrnFilter.SPDCourierStock |
                TzPaymentDetailsFrnFilter.SPDCreditMemo |
                TzPaymentDetailsFrnFilter.SPDCreditTransfer |
                TzPaymentDetailsFrnFilter.SPDDirectDebit |
                TzPaymentDetailsFrnFilter.SPDDLR |
                TzPaymentDetailsFrnFilter.SPDDLRGS |
                TzPaymentDetailsFrnFilter.SPDDLRSK |
                TzPaymentDetailsFrnFilter.SPDDLRStock |
                TzPaymentDetailsFrnFilter.SPDExWorks |
                TzPaymentDetailsFrnFilter.SPDExWorksGS |
                TzPaymentDetailsFrnFilter.SPDExWorksSK |
                TzPaymentDetailsFrnFilter.SPDExWorksStock |
                TzPaymentDetailsFrnFilter.SPDLC |
                TzPaymentDetailsFrnFilter.SPDOther |
                TzPaymentDetailsFrnFilter.SPDOtherImpost |
                TzPaymentDetailsFrnFilter.SPDOtherPaymentMethods |
                TzPaymentDetailsFrnFilter.SPDOtherRespBank |
                TzPaymentDetailsFrnFilter.SPDPostDatedCheque |
                TzPaymentDetailsFrnFilter.SPDRefPayment |
                TzPaymentDetailsFrnFilter.SPDRespBank |
                TzPaymentDetailsFrnFilter.SPDReturnIncomingCheque |
                TzPaymentDetailsFrnFilter.SPDRetourPayment |
                TzPaymentDetailsFrnFilter.SPDRevenueBill |
                TzPaymentDetailsFrnFilter.SPDRevenueBillGS |
                TzPaymentDetailsFrnFilter.SPDRevenueBillSK |
                TzPaymentDetailsFrnFilter.SPDRevenueBillStock |
                TzPaymentDetailsFrnFilter.SPDRolf |
                TzPaymentDetailsFrnFilter.SPDRolfAvis |
                TzPaymentDetailsFrnFilter.SPDRolfUltimo |
                TzPaymentDetailsFrnFilter.SPDSettlement |
                TzPaymentDetailsFrnFilter.SPDSettlementBill;

            // Limits the details to the selected payments. When there are none, a single-value
            // equality is used so no IN criterion is built from an empty list.
            if(dtPayment.Rows.Count > 0)
                DBMan.Criteria.Add(TzPaymentDetailsFilter.Payment, TzSQLOperator.In, SQLTransaction.TableColumnToArray(dtPayment, "paymentID"));
            else
                DBMan.Criteria.Add(TzPaymentDetailsFilter.Payment, TzSQLOperator.Equal, Guid.Empty);
            // Details marked as party-separated are left out of the report.
            DBMan.Criteria.Add(TzPaymentDetailsFrnFilter.SPDPartySeparated, TzSQLOperator.Equal, false);
            Err = DBMan.dbSelect(out dtSpecialPaymentDetails);
            if(Err != TzCommandError.NoError)
                return Err;

            // Sorts the payments by document date so equal dates come one after another. The loop
            // below can then reload invoices only when the date changes.
            DataRow[] arPaymentsDays = dtPayment.Select("", "docDate");

            // dtInvoices being null forces the invoice query on the first payment, whatever
            // CurrentDate holds.
            DateTime CurrentDate = DateTime.MinValue.Date;
            DataTable dtInvoices = null;

            ArrayList alPartyList = new ArrayList();
            // Collects the distinct party IDs, skipping DBNull and -1. ArrayList.Contains is a
            // linear scan, so the cost grows with the square of the detail count.
            foreach(DataRow drS in dtSpecialPaymentDetails.Rows) {
                if(!Convert.IsDBNull(drS["partyFID"]) && (Int32)drS["partyFID"] != -1)
                    if(!alPartyList.Contains((Int32)drS["partyFID"]))
                        alPartyList.Add((Int32)drS["partyFID"]);
            }

            DataTable dtParty = null;
            DBMan.Table = TzTable.Party;
            DBMan.SelFlt = TzPartySelFilter.All;
            DBMan.FrnFlt = TzFilter.EmptyFilter | TzPartyFrnFilter.Empty | TzPartyFrnFilter.Other;
            // Loads only the parties found above. An empty list falls back to an equality on -1,
            // which is the same value excluded above.
            if(alPartyList.Count > 0)
                DBMan.Criteria.Add(TzPartyFilter.Party, TzSQLOperator.In, alPartyList);
            else
                DBMan.Criteria.Add(TzPartyFilter.Party, TzSQLOperator.Equal, -1);
            
            Err = DBMan.dbSelect(out dtParty);

            if(Err != TzCommandError.NoError)
                return Err;

            // The header table has one row per payment and party. The party table's partyID column
            // is renamed to partyRel to match the detail table.
            m_dataMember = new DataTable("PaymentParty");
            m_dataMember.Columns.Add("paymentRel", typeof(Guid));
            m_dataMember.Columns.Add("paymentNum", typeof(Int32));
            m_dataMember.Columns.Add("paymentDate", typeof(DateTime));
            foreach(DataColumn DC in dtParty.Columns)
                m_dataMember.Columns.Add(DC.ColumnName, DC.DataType);
            m_dataMember.Columns["partyID"].ColumnName = "partyRel";

            // The detail table has one row per line returned by GetPaymentDetail. Its columns are
            // filled by name from that result, so only names that result also has receive values.
            DataTable dtPaymentParyDetails = new DataTable("PaymentPartyDetail");
            dtPaymentParyDetails.Columns.Add("paymentRel", typeof(Guid));
            dtPaymentParyDetails.Columns.Add("partyRel", typeof(Int32));
            dtPaymentParyDetails.Columns.Add("invoiceText", typeof(String));
            dtPaymentParyDetails.Columns.Add("payAmount", typeof(Decimal));
            dtPaymentParyDetails.Columns.Add("paymentRate", typeof(Decimal));
            dtPaymentParyDetails.Columns.Add("currencyUnit", typeof(Decimal));
            dtPaymentParyDetails.Columns.Add("toPay", typeof(Decimal));
            dtPaymentParyDetails.Columns.Add("toPayKC", typeof(Decimal));
            dtPaymentParyDetails.Columns.Add("writeOff", typeof(Decimal));
            dtPaymentParyDetails.Columns.Add("discount", typeof(Decimal));
            dtPaymentParyDetails.Columns.Add("writeOffKC", typeof(Decimal));
            dtPaymentParyDetails.Columns.Add("discountKC", typeof(Decimal));
            dtPaymentParyDetails.Columns.Add("difference", typeof(Decimal));
            dtPaymentParyDetails.Columns.Add("balance", typeof(Decimal));
            dtPaymentParyDetails.Columns.Add("balanceFC", typeof(Decimal));
            dtPaymentParyDetails.Columns.Add("isCreditNote", typeof(Boolean));
            dtPaymentParyDetails.Columns.Add("invoiceNum", typeof(Int32));
            dtPaymentParyDetails.Columns.Add("freeInvoiceNum", typeof(String));
            dtPaymentParyDetails.Columns.Add("currencyCode", typeof(String));
            dtPaymentParyDetails.Columns.Add("invoiceDate", typeof(DateTime));

            foreach(DataRow drPaymentsDay in arPaymentsDays) {
                // Example: payment dates 3rd, 3rd, 5th run two invoice queries, for the 3rd and
                // the 5th. The second payment on the 3rd reuses dtInvoices.
                if(dtInvoices == null || ((DateTime)drPaymentsDay["docDate"]).Date != CurrentDate) {
                    CurrentDate = ((DateTime)drPaymentsDay["docDate"]).Date;

                    ArrayList arrayInvoices = new ArrayList();
                    foreach(DataRow drS in dtSpecialPaymentDetails.Rows) {
                        // Only special payment details dated on CurrentDate with a non-empty
                        // invoice reference decide which invoices are loaded for this date.
                        if(((DateTime)drS["docDate"]).Date == CurrentDate && (Guid)drS["invoiceFID"] != Guid.Empty)
                            if(!arrayInvoices.Contains((Guid)drS["invoiceFID"]))
                                arrayInvoices.Add((Guid)drS["invoiceFID"]);
                    }

                    DBMan.Table = TzTable.PayableInvoice;
                    DBMan.SelFlt = TzInvoiceSelFilter.Empty | TzInvoiceFilter.Invoice | TzInvoiceFilter.Other;
                    DBMan.FrnFlt = TzFilter.EmptyFilter | TzInvoiceFrnFilter.Empty | TzInvoiceFrnFilter.CurrencyCode | TzInvoiceFrnFilter.PayableInvDocumentType | TzInvoiceFrnFilter.PayableInvHuman | TzInvoiceFrnFilter.PayableInvDunLetter | TzInvoiceFrnFilter.PayableInvLC;

                    DBMan.Criteria.Add(TzInvoiceFilter.Invoice, TzSQLOperator.In, arrayInvoices);
                    // The invoice query gets CurrentDate as posting date and the current fiscal
                    // year as parameters.
                    DBMan.SetParam(TzFieldParam.PostingDate, CurrentDate);
                    DBMan.SetParam(TzFieldParam.FiscalYearFID, TZ_CI.FiscalYearID);

                    Err = DBMan.dbSelect(out dtInvoices);
                    if(Err != TzCommandError.NoError)
                        return Err;
                }

                DataTable dtPPDs = null;

                // The tables loaded above are passed by reference, and dtPPDs receives this
                // payment's lines.
                Err = OnPayment.GetPaymentDetail(TZ_CI, (Guid)drPaymentsDay["paymentID"], false, ref dtPayment, ref dtPPDs, ref dtInvoices, ref dtSpecialPaymentDetails, ref dtOnPayment);

                if(Err != TzCommandError.NoError)
                    return Err;

                DataRow drLastParty = null;
                // Lines are taken in partyNum order, and a header row is added whenever the party
                // changes from the previous line. Example: lines for parties A, A, B give two
                // header rows and three detail rows.
                foreach(DataRow drPD in dtPPDs.Select("", "partyNum")) {
                    if(drLastParty == null || (Int32)drLastParty["partyID"] != (Int32)drPD["partyFID"])
                    {
                        // Takes the first party row with that ID from dtParty. That table holds
                        // the parties found in the special payment details.
                        drLastParty = dtParty.Select(String.Concat("partyID = ", (Int32)drPD["partyFID"]))[0];
                        DataRow newRow = m_dataMember.NewRow();
                        m_dataMember.Rows.Add(newRow);
                        // partyRel is set explicitly because, after the rename, the copy loop
                        // below only matches column names still shared with dtParty. partyID is no
                        // longer one of them.
                        newRow["partyRel"] = drLastParty["partyID"];
                        newRow["paymentRel"] = drPaymentsDay["paymentID"];
                        newRow["paymentDate"] = drPaymentsDay["docDate"];
                        newRow["paymentNum"] = drPaymentsDay["paymentNum"];
                        // Copies every party column by name. The payment columns set above are not
                        // in dtParty and keep their values.
                        foreach (DataColumn DC in m_dataMember.Columns)
                        {
                            if (dtParty.Columns.Contains(DC.ColumnName))
                                newRow[DC.ColumnName] = drLastParty[DC.ColumnName];
                        }
                    }

                    DataRow newDetailRow = dtPaymentParyDetails.NewRow();
                    dtPaymentParyDetails.Rows.Add(newDetailRow);
                    // Each detail row is tied to the current header through the same party and
                    // payment values.
                    newDetailRow["partyRel"] = drLastParty["partyID"];
                    newDetailRow["paymentRel"] = drPaymentsDay["paymentID"];
                    foreach (DataColumn DC in dtPaymentParyDetails.Columns)
                    {
                        if (dtPPDs.Columns.Contains(DC.ColumnName))
                            newDetailRow[DC.ColumnName] = drPD[DC.ColumnName];
                    }
                }
            }

            // Two separate relations link header and detail, one on party and one on payment.
            AddRelation(m_dataMember.Columns["partyRel"], dtPaymentParyDetails.Columns["partyRel"]);
            AddRelation(m_dataMember.Columns["paymentRel"], dtPaymentParyDetails.Columns["paymentRel"]);

            // The detail table is added as an extra output table, next to m_dataMember.
            AddOutReportTable(TZ_CI, dtPaymentParyDetails);

            return TzCommandError.NoError;
        }
    }
}
