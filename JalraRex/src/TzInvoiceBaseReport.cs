/*
 * Builds the data for debtor or creditor invoice reports from a one-row filter table holding the
 * user's choices. CreateFilter adds the invoice columns and their defaults to that filter.
 * GetFilter and OnAfterSelectFilter complete or refresh it, and the date-setting methods keep the
 * report date inside the range from SQLTransaction.GetDates. GetDataMember calls OnGetInvoiceList
 * to query invoices, then works through the rows in memory: balances, authorization and account
 * filters, and optional aging buckets. It then loads the postings of the remaining invoices and
 * links them and the recapitulation tables through an invoiceRel column, registering each as
 * report output. Four virtual properties let subclasses switch parts of this path.
 */
namespace JalraRex
{
    using System;
    using System.Data;
    using IxtaVik;

    /// <summary>
    /// Abstract base for invoice reports; m_reportFilter, FilterRow, m_dataMember, Group,
    /// AddRelation and the AddOut helpers come from TzReportBase. The filter table is always read
    /// through its first row. It must be set up by CreateFilter, or completed by GetFilter, before
    /// GetDataMember runs, because several filter columns are cast directly there.
    /// </summary>
    internal abstract class TzInvoiceBaseReport : TzReportBase
    {
        /// <summary>
        /// Extends the base filter with invoice-specific columns and writes their defaults into row
        /// 0. If base.CreateFilter fails, its error is returned before any column is added.
        /// </summary>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError error = base.CreateFilter(TZ_CI);
            if (error != TzCommandError.None)
            {
                return error;
            }
            // DataColumnCollection.Add throws on a duplicate name, so this method assumes the base
            // filter table has none of these columns yet.
            m_reportFilter.Columns.Add("partyFID", typeof(int));
            m_reportFilter.Columns.Add("personRoleFID", typeof(int));
            m_reportFilter.Columns.Add("accountFID", typeof(int));
            m_reportFilter.Columns.Add("openStatus", typeof(int));
            m_reportFilter.Columns.Add("reportDate", typeof(DateTime));
            m_reportFilter.Columns.Add("invoiceFID", typeof(Guid));
            m_reportFilter.Columns.Add("withDueDate", typeof(bool));
            m_reportFilter.Columns.Add("withDetails", typeof(bool));
            m_reportFilter.Columns.Add("sinceFirstLimit", typeof(int));
            m_reportFilter.Columns.Add("sinceSecondLimit", typeof(int));
            m_reportFilter.Columns.Add("afterFirstLimit", typeof(int));
            m_reportFilter.Columns.Add("afterSecondLimit", typeof(int));
            m_reportFilter.Columns.Add("inclNotAuthorized", typeof(bool));
            m_reportFilter.Columns.Add("onlyNotAuthorized", typeof(bool));
            m_reportFilter.Columns.Add("authorizerFID", typeof(int));
            m_reportFilter.Columns.Add("invoiceOrder", typeof(int));
            m_reportFilter.Columns.Add("newPagePerParty", typeof(bool));
            m_reportFilter.Columns.Add("partyNumFrom", typeof(int));
            m_reportFilter.Columns.Add("partyNumTo", typeof(int));
            // Relies on the base having created a row at index 0; FilterRow is read below for the
            // same values written through entry.
            DataRow entry = m_reportFilter.Rows[0];
            // -1 means no restriction for party, person role, account and authorizer:
            // OnGetInvoiceList and GetDataMember skip the matching criterion or filter for -1.
            entry["partyFID"] = -1;
            entry["personRoleFID"] = -1;
            entry["accountFID"] = -1;
            entry["openStatus"] = 0;
            // reportDate starts at the current time and is clamped into the period range at the
            // end of this method.
            entry["reportDate"] = DateTime.Now;
            entry["invoiceFID"] = Guid.Empty;
            entry["withDueDate"] = false;
            entry["withDetails"] = false;
            // Aging limits in days for GetDataMember's due buckets. With these values the buckets
            // are: overdue by more than 30 days, by 16 to 30 and by 1 to 15; and due in 0 to 14
            // days, in 15 to 30, or later than 30 days ahead.
            entry["sinceFirstLimit"] = 30;
            entry["sinceSecondLimit"] = 15;
            entry["afterFirstLimit"] = 15;
            entry["afterSecondLimit"] = 30;
            // With this default and onlyNotAuthorized false, the whole authorization block in
            // GetDataMember is skipped, including its authorizer check.
            entry["inclNotAuthorized"] = true;
            entry["onlyNotAuthorized"] = false;
            entry["authorizerFID"] = -1;
            // Stored as an int and cast to TzInvoiceReportOrder in OnGetInvoiceList.
            entry["invoiceOrder"] = 2;
            entry["newPagePerParty"] = false;
            // 0 leaves that side of the party-number range open; OnGetInvoiceList adds a bound
            // only when the value is above 0.
            entry["partyNumFrom"] = 0;
            entry["partyNumTo"] = 0;
            // Both locals are initialised because ref arguments must be assigned before the call;
            // GetDates supplies the period bounds.
            DateTime beginDate = DateTime.Now;
            DateTime endDate = DateTime.Now;
            error = SQLTransaction.GetDates(TZ_CI, ref beginDate, ref endDate);
            if (error != TzCommandError.None)
            {
                return error;
            }
            // Clamps the report date into [beginDate, endDate]. The upper check runs last, so
            // endDate wins if both apply. Example: if today lies after endDate, the report date
            // becomes endDate.
            if (((DateTime)FilterRow["reportDate"]) < beginDate)
            {
                FilterRow["reportDate"] = beginDate;
            }
            if (((DateTime)FilterRow["reportDate"]) > endDate)
            {
                FilterRow["reportDate"] = endDate;
            }
            return TzCommandError.None;
        }

        /// <summary>
        /// Queries the invoice rows for the current filter into dtInvoice through a TzDBManager on
        /// TzTable.InvoiceFrn. It is virtual, so subclasses can change the selection. It returns
        /// PartyToNumLessThanPartyFromNum or the first error from GetDates, the view manager or
        /// dbSelect.
        /// </summary>
        internal virtual TzCommandError OnGetInvoiceList(TzNetClient TZ_CI, ref DataTable dtInvoice)
        {
            TzCommandError error = TzCommandError.None;
            // Null cells fall back to values that add no criterion: party -1, TzPersonRole.All,
            // openStatus 0 and an empty invoice GUID. A null reportDate falls back to the current
            // time.
            int partyFID = Convert.IsDBNull(m_reportFilter.Rows[0]["partyFID"]) ? -1 : ((int)m_reportFilter.Rows[0]["partyFID"]);
            int personRoleFID = Convert.IsDBNull(m_reportFilter.Rows[0]["personRoleFID"]) ? (int)TzPersonRole.All : ((int)m_reportFilter.Rows[0]["personRoleFID"]);
            int openStatus = Convert.IsDBNull(m_reportFilter.Rows[0]["openStatus"]) ? 0 : ((int)m_reportFilter.Rows[0]["openStatus"]);
            DateTime reportDate = Convert.IsDBNull(m_reportFilter.Rows[0]["reportDate"]) ? DateTime.Now : ((DateTime)m_reportFilter.Rows[0]["reportDate"]);
            Guid invoiceFID = Convert.IsDBNull(m_reportFilter.Rows[0]["invoiceFID"]) ? Guid.Empty : ((Guid)m_reportFilter.Rows[0]["invoiceFID"]);
            bool withDueDate = !Convert.IsDBNull(m_reportFilter.Rows[0]["withDueDate"]) && ((bool)m_reportFilter.Rows[0]["withDueDate"]);
            bool withDetails = !Convert.IsDBNull(m_reportFilter.Rows[0]["withDetails"]) && ((bool)m_reportFilter.Rows[0]["withDetails"]);
            // Rejects an inverted party-number range before any database work. The check applies
            // only when an upper bound is set: from 500 to 100 fails, while from 500 to 0 selects
            // 500 upwards.
            if ((((int)FilterRow["partyNumTo"]) > 0) && (((int)FilterRow["partyNumTo"]) < ((int)FilterRow["partyNumFrom"])))
            {
                return TzCommandError.PartyToNumLessThanPartyFromNum;
            }
            // partyNumFrom, partyNumTo and invoiceOrder are cast without DBNull checks, so the
            // filter row must hold values for them.
            TzInvoiceReportOrder invoiceOrder = (TzInvoiceReportOrder)((int)FilterRow["invoiceOrder"]);
            DateTime beginDate = DateTime.Now;
            DateTime endDate = DateTime.Now;
            // beginDate and endDate bound the value-date criteria added below.
            error = SQLTransaction.GetDates(TZ_CI, ref beginDate, ref endDate);
            if (error != TzCommandError.None)
            {
                return error;
            }
            // Moves the report date to 23:59:59 on the same day, so comparisons against it include
            // everything dated that day. endDate is then capped to this moment, so a period ending
            // after the report day is cut at that day's end.
            reportDate = new DateTime(reportDate.Year, reportDate.Month, reportDate.Day, 23, 0x3b, 0x3b);
            if (endDate > reportDate)
            {
                endDate = reportDate;
            }
            // The view enum picks the debtor or the creditor invoice view; the -1 start value is
            // always replaced by one of the two branches.
            TzDataViewEnum viewEnum = (TzDataViewEnum)(-1);
            if (base.Group == TzReportGroup.Debtor)
            {
                viewEnum = TzDataViewEnum.InvoiceDebtor;
            }
            else
            {
                viewEnum = TzDataViewEnum.InvoiceCreditor;
            }
            // FillDBManager runs before the criteria below are added, so this method's criteria
            // come on top of whatever the view sets up in DBMgr.
            TzDBManager DBMgr = new TzDBManager(TZ_CI, TzTable.InvoiceFrn);
            TzDBDataViewManager mgrDV = null;
            error = TzDBDataViewManager.GetInstance(TZ_CI, viewEnum, ref mgrDV);
            if (error != TzCommandError.None)
            {
                return error;
            }
            // For a subclass that sets HideOpenInvocieFilter, the open-invoice filter is hidden
            // only around FillDBManager and restored right after, leaving the view manager as it
            // was. The cast assumes the view manager is a TzInvoiceDVManager.
            if (this.HideOpenInvocieFilter)
            {
                (mgrDV as TzInvoiceDVManager).HideOpenInvoiceFilter();
            }
            mgrDV.FillDBManager(DBMgr, false);
            if (this.HideOpenInvocieFilter)
            {
                (mgrDV as TzInvoiceDVManager).RestoreOpenInvoiceFilter();
            }
            // All own columns of the invoice table are selected.
            DBMgr.SelFlt = DBMgr.SelFlt.All;

            // FrnFlt starts from Empty, so only the related fields listed here are added to the
            // select.
            DBMgr.FrnFlt =
                  DBMgr.FrnFlt.Empty
                   | TzInvoiceFrnFilter.txValueDate
                   | TzInvoiceFrnFilter.txMaturityDate
                   | TzInvoiceFrnFilter.txAccountFID
                   | TzInvoiceFrnFilter.txPartyFID
                   | TzInvoiceFrnFilter.txCreditFlg
                   | TzInvoiceFrnFilter.txPartyNumber
                   | TzInvoiceFrnFilter.txPersonRoleFID
                   | TzInvoiceFrnFilter.txAmount
                   | TzInvoiceFrnFilter.txBalance
                   | TzInvoiceFrnFilter.txReference
                   | TzInvoiceFrnFilter.txOpenStatus
                   | TzInvoiceFrnFilter.txAmountFC
                   | TzInvoiceFrnFilter.txBalanceFC
                   | TzInvoiceFrnFilter.txCustomFreeText
                   | TzInvoiceFrnFilter.txCustomerNumber
                   | TzInvoiceFrnFilter.txCreatedOn
                   | TzInvoiceFrnFilter.txForeignCurrencyFID
                   | TzInvoiceFrnFilter.txLocalAmount
                   | TzInvoiceFrnFilter.txLastBalanceTime
                   | TzInvoiceFrnFilter.txCustomAmount
                   | TzInvoiceFrnFilter.txCustomAmountFC
                   | TzInvoiceFrnFilter.txInvoiceToAcctFID
                   | TzInvoiceFrnFilter.txBankAccountFID
                   | TzInvoiceFrnFilter.txCredit
                   | TzInvoiceFrnFilter.txCreditFC
                   | TzInvoiceFrnFilter.txAmountReverse
                   | TzInvoiceFrnFilter.txAmountReverseFC
                   | TzInvoiceFrnFilter.txBalanceReverse
                   | TzInvoiceFrnFilter.txBalanceReverseFC
                   | TzInvoiceFrnFilter.txAmountInterest
                   | TzInvoiceFrnFilter.txAmountInterestFC
                   | TzInvoiceFrnFilter.txVATSettingFID
                   | TzInvoiceFrnFilter.txNotationsID
                   | TzInvoiceFrnFilter.txRefNumber
                   | TzInvoiceFrnFilter.txCreditLine
                   | TzInvoiceFrnFilter.txCreditLineUsed
                   | TzInvoiceFrnFilter.txInstructionMatch
                   | TzInvoiceFrnFilter.txBankFID
                   | TzInvoiceFrnFilter.txInstructionAmount
                   | TzInvoiceFrnFilter.txInstructionAmountFC
                   | TzInvoiceFrnFilter.txDays
                   | TzInvoiceFrnFilter.txPreviousBalance
                   | TzInvoiceFrnFilter.txPreviousBalanceFC
                   | TzInvoiceFrnFilter.txPreviousCustomBalance
                   | TzInvoiceFrnFilter.txPreviousCustomBalanceFC
                   | TzInvoiceFrnFilter.txUnlockBlockedPaymentDate
                   | TzInvoiceFrnFilter.txBlockByRefNumber
                   | TzInvoiceFrnFilter.txBalanceDate
                   | TzInvoiceFrnFilter.txBalanceCustomDate
                   | TzInvoiceFrnFilter.txNextDunningTime
                   | TzInvoiceFrnFilter.txUseSepaReasonCode
                   | TzInvoiceFrnFilter.txSepaReasonCode
                   | TzInvoiceFrnFilter.txUserInfoFID
                   | TzInvoiceFrnFilter.txMandateID
                   | TzInvoiceFrnFilter.txPaymentID
                   | TzInvoiceFrnFilter.invoicePieceTotalCustom
                   | TzInvoiceFrnFilter.idxIsClosed
                   | TzInvoiceFrnFilter.idxIsClosedFC
                   | TzInvoiceFrnFilter.idxIsClosedCustom
                   | TzInvoiceFrnFilter.idxIsClosedCustomFC;

            // The client restriction is always added; every other criterion below is optional.
            DBMgr.Criteria.Add(TzInvoiceFilter.clientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            if (partyFID != -1)
            {
                DBMgr.Criteria.Add(TzInvoiceFilter.partyFID, TzSQLOperator.Equal, partyFID, true);
            }
            // Both TzPersonRole.All and -1 mean all roles, so neither adds a criterion.
            if ((personRoleFID != (int)TzPersonRole.All) && (personRoleFID != -1))
            {
                DBMgr.Criteria.Add(TzInvoiceFilter.personRoleFID, TzSQLOperator.Equal, personRoleFID, true);
            }
            // Party-number bounds are inclusive and independent: each is added only when above 0.
            if (((int)FilterRow["partyNumFrom"]) > 0)
            {
                DBMgr.Criteria.Add(TzInvoiceFrnFilter.partyNumber, TzSQLOperator.GreaterEqual, (int)FilterRow["partyNumFrom"], true);
            }
            if (((int)FilterRow["partyNumTo"]) > 0)
            {
                DBMgr.Criteria.Add(TzInvoiceFrnFilter.partyNumber, TzSQLOperator.LessEqual, (int)FilterRow["partyNumTo"], true);
            }
            // openStatus selects one of three date patterns. Any other value adds no date
            // criterion, so only the client, party and number criteria restrict the rows.
            switch (((TzInvoiceSelectEnum)openStatus))
            {
                case TzInvoiceSelectEnum.OpenItemsAtDate:
                    // Open items at date: the value date lies within the period, from beginDate up
                    // to the capped endDate.
                    DBMgr.Criteria.Add(TzInvoiceFilter.valueDate, TzSQLOperator.GreaterEqual, beginDate, true);
                    DBMgr.Criteria.Add(TzInvoiceFilter.valueDate, TzSQLOperator.LessEqual, endDate, true);
                    break;

                case TzInvoiceSelectEnum.AllItemsAtDate:
                    // Builds one outer group of three OR-ed subgroups. The first needs a value
                    // date up to endDate with a non-zero custom total. The second needs a last
                    // balance up to endDate with a non-zero idxIsClosedCustom. The third needs a
                    // last balance up to endDate and before the value date, a non-zero
                    // idxIsClosed, and a value date after endDate. Begin and End calls must stay
                    // paired in this nesting.
                    DBMgr.Criteria.BeginGroup();
                    DBMgr.Criteria.BeginGroup();
                    DBMgr.Criteria.Add(TzInvoiceFilter.valueDate, TzSQLOperator.LessEqual, endDate, true);
                    DBMgr.Criteria.GroupOperator(TzSQLGroupOperator.AND);
                    DBMgr.Criteria.Add(TzInvoiceFrnFilter.invoiceValueTotalCustom, TzSQLOperator.NotEqual, 0, true);
                    DBMgr.Criteria.EndGroup();
                    DBMgr.Criteria.GroupOperator(TzSQLGroupOperator.OR);
                    DBMgr.Criteria.BeginGroup();
                    DBMgr.Criteria.Add(TzInvoiceFrnFilter.invoiceLastBalanceDate, TzSQLOperator.LessEqual, endDate, true);
                    DBMgr.Criteria.GroupOperator(TzSQLGroupOperator.AND);
                    DBMgr.Criteria.Add(TzInvoiceFrnFilter.idxIsClosedCustom, TzSQLOperator.NotEqual, 0, true);
                    DBMgr.Criteria.EndGroup();
                    DBMgr.Criteria.GroupOperator(TzSQLGroupOperator.OR);
                    DBMgr.Criteria.BeginGroup();
                    DBMgr.Criteria.Add(TzInvoiceFrnFilter.invoiceLastBalanceDate, TzSQLOperator.LessEqual, endDate, true);
                    DBMgr.Criteria.GroupOperator(TzSQLGroupOperator.AND);
                    // Compares two fields rather than a field with a value: the last balance date
                    // must precede the invoice's own value date.
                    DBMgr.Criteria.Add(TzInvoiceFrnFilter.invoiceLastBalanceDate, TzSQLOperator.Less, TzInvoiceFilter.valueDate, true);
                    DBMgr.Criteria.GroupOperator(TzSQLGroupOperator.AND);
                    DBMgr.Criteria.Add(TzInvoiceFrnFilter.idxIsClosed, TzSQLOperator.NotEqual, 0, true);
                    DBMgr.Criteria.GroupOperator(TzSQLGroupOperator.AND);
                    DBMgr.Criteria.Add(TzInvoiceFilter.valueDate, TzSQLOperator.Greater, endDate, true);
                    DBMgr.Criteria.EndGroup();
                    DBMgr.Criteria.EndGroup();
                    // Sets AND as the operator after the closed outer group, before this method
                    // adds further criteria.
                    DBMgr.Criteria.GroupOperator(TzSQLGroupOperator.AND);
                    break;

                case TzInvoiceSelectEnum.BlockedItemsAtDate:
                    // Blocked items at date: value date up to endDate, unlockBlockedPaymentDate
                    // equal to 0 and a non-zero idxIsBlocked.
                    DBMgr.Criteria.Add(TzInvoiceFilter.valueDate, TzSQLOperator.LessEqual, endDate, true);
                    DBMgr.Criteria.Add(TzInvoiceFrnFilter.unlockBlockedPaymentDate, TzSQLOperator.Equal, 0, true);
                    DBMgr.Criteria.Add(TzInvoiceFrnFilter.idxIsBlocked, TzSQLOperator.NotEqual, 0, true);
                    break;
            }
            // The report day and endDate are passed without their time part, while beginDate keeps
            // its time.
            DBMgr.SetParam(TzFieldParam.FilterReportDateEnd, reportDate.Date);
            DBMgr.SetParam(TzFieldParam.FilterBeginDate, beginDate);
            DBMgr.SetParam(TzFieldParam.FilterEndDate, endDate.Date);
            // A non-empty GUID narrows the report to a single invoice transaction.
            if (invoiceFID != Guid.Empty)
            {
                DBMgr.Criteria.Add(TzInvoiceFilter.transactionFID, TzSQLOperator.Equal, invoiceFID, true);
            }
            // NoOrder keeps the order DBMgr already has. Any other value resets it, adds an
            // optional party, party-number or customer-number key, then always appends short code
            // and value date as tie-breakers.
            if (invoiceOrder != TzInvoiceReportOrder.NoOrder)
            {
                DBMgr.Order.Reset();
                switch (invoiceOrder)
                {
                    case TzInvoiceReportOrder.ByClient:
                        DBMgr.Order.Add(TzInvoiceFrnFilter.idxPartyID);
                        break;

                    case TzInvoiceReportOrder.ByClientNumber:
                        DBMgr.Order.Add(TzInvoiceFrnFilter.idxPartyNumber);
                        break;

                    case TzInvoiceReportOrder.ByCustomerNumber:
                        DBMgr.Order.Add(TzInvoiceFrnFilter.idxCustomerNumber);
                        break;
                }
                DBMgr.Order.Add(TzInvoiceFrnFilter.idxShortCode);
                DBMgr.Order.Add(TzInvoiceFilter.valueDate);
            }
            // The fiscal year parameter is set just before the select, and dbSelect's error code
            // is returned unchanged.
            DBMgr.SetParam(TzFieldParam.FiscalYearFID, TZ_CI.FiscalYearID);
            error = DBMgr.dbSelect(out dtInvoice);
            return error;
        }

        /// <summary>
        /// Builds m_dataMember for the report. It fetches invoices via OnGetInvoiceList,
        /// recalculates balances and applies in-memory filters and aging buckets. It then loads the
        /// postings and links posting and recapitulation tables through invoiceRel, registering
        /// them as output. Each failing step returns its error at once; tables built up to then
        /// stay as they are.
        /// </summary>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            // m_dataMember is passed by ref, so the invoice select result becomes the report's
            // data member table.
            TzCommandError error = this.OnGetInvoiceList(TZ_CI, ref this.m_dataMember);
            if (error != TzCommandError.None)
            {
                return error;
            }
            // Filter values are read again here. reportDate keeps its stored time, not the
            // 23:59:59 set in OnGetInvoiceList, and the balance override and aging below compare
            // against this value.
            int partyFID = Convert.IsDBNull(m_reportFilter.Rows[0]["partyFID"]) ? -1 : ((int)m_reportFilter.Rows[0]["partyFID"]);
            int personRoleFID = Convert.IsDBNull(m_reportFilter.Rows[0]["personRoleFID"]) ? (int)TzPersonRole.All : ((int)m_reportFilter.Rows[0]["personRoleFID"]);
            int openStatus = Convert.IsDBNull(m_reportFilter.Rows[0]["openStatus"]) ? 0 : ((int)m_reportFilter.Rows[0]["openStatus"]);
            DateTime reportDate = Convert.IsDBNull(m_reportFilter.Rows[0]["reportDate"]) ? DateTime.Now : ((DateTime)m_reportFilter.Rows[0]["reportDate"]);
            Guid invoiceFID = Convert.IsDBNull(m_reportFilter.Rows[0]["invoiceFID"]) ? Guid.Empty : ((Guid)m_reportFilter.Rows[0]["invoiceFID"]);
            bool bWithDueDate = !Convert.IsDBNull(m_reportFilter.Rows[0]["withDueDate"]) && ((bool)m_reportFilter.Rows[0]["withDueDate"]);
            bool bWithDetails = !Convert.IsDBNull(m_reportFilter.Rows[0]["withDetails"]) && ((bool)m_reportFilter.Rows[0]["withDetails"]);
            // inclNotAuthorized, onlyNotAuthorized, authorizerFID and accountFID are cast
            // directly, so the filter row must hold values for them, as CreateFilter's defaults
            // provide.
            bool bNotAuthorized = !((bool)m_reportFilter.Rows[0]["inclNotAuthorized"]);
            bool bOnlyNotAuthorized = (bool)FilterRow["onlyNotAuthorized"];
            int authorizerFID = (int)FilterRow["authorizerFID"];
            int accountFID = (int)FilterRow["accountFID"];
            DateTime beginDate = DateTime.Now;
            DateTime endDate = DateTime.Now;
            // These bounds go unchanged into the posting query of the SubtractPartyPayment path.
            error = SQLTransaction.GetDates(TZ_CI, ref beginDate, ref endDate);
            if (error != TzCommandError.None)
            {
                return error;
            }
            // kredit limit für das Zieldaten-Protokoll
            m_dataMember.Columns.Add("creditLine", typeof(Decimal));
            // Unified credit line and free code columns let the report read one column name for
            // both debtors and creditors.
            m_dataMember.Columns.Add("freeCode", typeof(string));
            // An index loop is used because rows can be removed: each RemoveAt(i--) steps back, so
            // the row that moves into slot i is not skipped.
            for (int i = 0; i < m_dataMember.Rows.Count; i++)
            {
                DataRow d = m_dataMember.Rows[i];

                // Kreditlimit und FreeCode aus Debitor/Creditor holen
                if (base.Group == TzReportGroup.Debtor)
                {
                    d["creditLine"] = d["debtorCreditLine"];
                    d["freeCode"] = d["debtorFreeCode"];
                }
                else
                {
                    d["creditLine"] = d["creditorCreditLine"];
                    d["freeCode"] = d["creditorFreeCode"];
                }
                // TzDataRow wraps the row for typed access by filter field.
                TzDataRow row = new TzDataRow(d);

                // When the value total differs from the closed custom amount, balances and totals
                // are reduced by that amount and the posting date becomes the invoice date.
                // Example: idxValueTotal 100 and idxIsClosedCustom 40 give balance 60, and an
                // amount of 100 gives totalAmount 60.
                if (row[TzInvoiceFrnFilter.idxValueTotal].DecimalValue != row[TzInvoiceFrnFilter.idxIsClosedCustom].DecimalValue)
                {
                    d["balance"] = row[TzInvoiceFrnFilter.idxValueTotal].DecimalValue - row[TzInvoiceFrnFilter.idxIsClosedCustom].DecimalValue;
                    d["totalAmount"] = row[TzInvoiceFilter.amount].DecimalValue - row[TzInvoiceFrnFilter.idxIsClosedCustom].DecimalValue;
                    d["balanceFC"] = row[TzInvoiceFrnFilter.valuePieceTotal].DecimalValue - row[TzInvoiceFrnFilter.idxIsClosedCustomFC].DecimalValue;
                    d["totalAmountFC"] = row[TzInvoiceFilter.amountFC].DecimalValue - row[TzInvoiceFrnFilter.idxIsClosedCustomFC].DecimalValue;
                    d["customBalance"] = row[TzInvoiceFrnFilter.invoiceValueTotalCustom].DecimalValue - row[TzInvoiceFrnFilter.idxIsClosedCustom].DecimalValue;
                    d["customBalanceFC"] = row[TzInvoiceFrnFilter.invoicePieceTotalCustom].DecimalValue - row[TzInvoiceFrnFilter.idxIsClosedCustomFC].DecimalValue;
                    d["invoiceDate"] = row[TzInvoiceFrnFilter.idxPostingDate].Value;
                }
                // Runs after the block above and overrides its balances. A row with a non-zero
                // idxIsClosed and a value date after reportDate takes its closed amounts as
                // balance and custom balance, and idxValueOnDate as invoice date.
                if ((row[TzInvoiceFrnFilter.idxIsClosed].DecimalValue != 0M) && (row[TzInvoiceFilter.valueDate].DateValue > reportDate))
                {
                    d["balance"] = row[TzInvoiceFrnFilter.idxIsClosed].DecimalValue;
                    d["balanceFC"] = row[TzInvoiceFrnFilter.idxIsClosedFC].DecimalValue;
                    d["customBalance"] = row[TzInvoiceFrnFilter.idxIsClosed].DecimalValue;
                    d["customBalanceFC"] = row[TzInvoiceFrnFilter.idxIsClosedFC].DecimalValue;
                    d["invoiceDate"] = row[TzInvoiceFrnFilter.idxValueOnDate].Value;
                }
                // Runs only for subclasses that enable UseAuthorizedFilter, and only when the
                // filter excludes or isolates unauthorized rows. onlyNotAuthorized wins and drops
                // authorized rows. Otherwise, excluding unauthorized rows drops those with
                // isAuthorized false. A surviving row is then dropped if an authorizer is chosen
                // and differs.
                if (this.UseAuthorizedFilter && (bNotAuthorized || bOnlyNotAuthorized))
                {
                    bool bRemove = false;
                    if (bOnlyNotAuthorized)
                    {
                        if ((bool)d["isAuthorized"])
                        {
                            m_dataMember.Rows.RemoveAt(i--);
                            bRemove = true;
                        }
                    }
                    else if (bNotAuthorized && !(bool)d["isAuthorized"])
                    {
                        m_dataMember.Rows.RemoveAt(i--);
                        bRemove = true;
                    }
                    // bRemove keeps an already removed row from being removed again, which would
                    // delete the following row instead.
                    if (!bRemove && (authorizerFID != -1) && (((int)d["authorizerFID"]) != authorizerFID))
                    {
                        m_dataMember.Rows.RemoveAt(i--);
                        bRemove = true;
                    }
                }
            }
            // The account restriction is applied after the query, on the remaining rows; -1 keeps
            // all accounts.
            if (accountFID != -1)
            {
                for (int i = 0; i < m_dataMember.Rows.Count; i++)
                {
                    if (((int)m_dataMember.Rows[i]["accountFID"]) != accountFID)
                    {
                        // Stepping i back keeps the index on the row that moved up into the
                        // removed slot.
                        m_dataMember.Rows.RemoveAt(i);
                        i--;
                    }
                }
            }
            // This manager is reused for the posting query after Reset.
            TzDBManager DBMgr = new TzDBManager(TZ_CI, false);

            // Aging buckets use days as reportDate minus dueDate, positive when overdue. With
            // default limits 30/15/15/30, 20 days lands in dueSince2, -10 in dueWithin1, -15 in
            // dueWithin2 and -31 in dueWithin3. Each day count then fills exactly one bucket with
            // customBalance, and the other five stay null.
            if (bWithDueDate)
            {
                m_dataMember.Columns.Add("dueSince3", typeof(decimal));
                m_dataMember.Columns.Add("dueSince2", typeof(decimal));
                m_dataMember.Columns.Add("dueSince1", typeof(decimal));
                m_dataMember.Columns.Add("dueWithin1", typeof(decimal));
                m_dataMember.Columns.Add("dueWithin2", typeof(decimal));
                m_dataMember.Columns.Add("dueWithin3", typeof(decimal));
                int sinceFirstLimit = (int)m_reportFilter.Rows[0]["sinceFirstLimit"];
                int sinceSecondLimit = (int)m_reportFilter.Rows[0]["sinceSecondLimit"];
                int afterFirstLimit = (int)m_reportFilter.Rows[0]["afterFirstLimit"];
                int afterSecondLimit = (int)m_reportFilter.Rows[0]["afterSecondLimit"];
                foreach (DataRow row in m_dataMember.Rows)
                {
                    TimeSpan span = reportDate.Subtract((DateTime)row["dueDate"]);
                    // TimeSpan.Days truncates toward zero, so a due date a few hours before
                    // reportDate gives 0 and counts as due within the first window, not as
                    // overdue.
                    int days = span.Days;
                    if (days > sinceFirstLimit)
                    {
                        row["dueSince3"] = row["customBalance"];
                    }
                    if ((days <= sinceFirstLimit) && (days > sinceSecondLimit))
                    {
                        row["dueSince2"] = row["customBalance"];
                    }
                    if ((days <= sinceSecondLimit) && (days > 0))
                    {
                        row["dueSince1"] = row["customBalance"];
                    }
                    if ((days <= 0) && (days > -afterFirstLimit))
                    {
                        row["dueWithin1"] = row["customBalance"];
                    }
                    if ((days <= -afterFirstLimit) && (days >= -afterSecondLimit))
                    {
                        row["dueWithin2"] = row["customBalance"];
                    }
                    if (days < -afterSecondLimit)
                    {
                        row["dueWithin3"] = row["customBalance"];
                    }
                }
            }
            // Posting-Tabelle ohne Daten erzeugen bzw an Zieltabelle mit entsprechender Struktur anpassen
            DataTable ptPosting = new TzDataTable(TzTable.Posting).Export();
            // gibt es im Invoice-Protokoll Einträge
            if (m_dataMember.Rows.Count > 0)
            {
                // Both paths select postings whose transactionFID is among the invoiceID values of
                // the remaining rows. Only the SubtractPartyPayment path also passes date
                // parameters, orders by value date and scales amounts afterwards. With no invoice
                // rows left, the empty posting table from above is kept.
                if (!this.SubtractPartyPayment)
                {
                    /* einfache Selektion der Buchungspositionen n den Array übergebenen TransactionIDs */
                    DBMgr.Reset();
                    DBMgr.Table = TzTable.Posting;
                    DBMgr.SelFlt = DBMgr.SelFlt.All;
                    DBMgr.FrnFlt =
                        DBMgr.FrnFlt.Empty
                          | TzPostingFrnFilter.txPostingDate
                          | TzPostingFrnFilter.txAccountFID
                          | TzPostingFrnFilter.txContraFID
                          | TzPostingFrnFilter.txInstructionID
                          | TzPostingFrnFilter.txAmount
                          | TzPostingFrnFilter.txVATSettingFID
                          | TzPostingFrnFilter.txVATAmount
                          | TzPostingFrnFilter.txCreditFlg
                          | TzPostingFrnFilter.txAutotaxFlg
                          | TzPostingFrnFilter.txEighthPlace
                          | TzPostingFrnFilter.txElevenPlace
                          | TzPostingFrnFilter.txExchangeRate
                          | TzPostingFrnFilter.txForeignCurrencyFID
                          | TzPostingFrnFilter.txFCAmount
                          | TzPostingFrnFilter.txVATFCAmount
                          | TzPostingFrnFilter.txPostingText
                          | TzPostingFrnFilter.txButtonText
                          | TzPostingFrnFilter.txBatchID
                          | TzPostingFrnFilter.txTypeID
                          | TzPostingFrnFilter.txFlags
                          | TzPostingFrnFilter.txPartyInfo
                          | TzPostingFrnFilter.txBookingNumber
                          | TzPostingFrnFilter.txLocalAmount
                          | TzPostingFrnFilter.txCreditLine
                          | TzPostingFrnFilter.txCreatedOn
                          | TzPostingFrnFilter.txPartyFID
                          | TzPostingFrnFilter.txDependentFID
                          | TzPostingFrnFilter.txExportDates
                          | TzPostingFrnFilter.txInvoiceFID
                          | TzPostingFrnFilter.txAlkFrn
                          | TzPostingFrnFilter.txValueDate
                          | TzPostingFrnFilter.txMaturityDate
                          | TzPostingFrnFilter.txReference
                          | TzPostingFrnFilter.txDocumentNumber
                          | TzPostingFrnFilter.txDocumentDate
                          | TzPostingFrnFilter.txCostCenterFID
                          | TzPostingFrnFilter.txCostUnitFID
                          | TzPostingFrnFilter.txProjectFID
                          | TzPostingFrnFilter.txQuantity
                          | TzPostingFrnFilter.txUnitFID
                          | TzPostingFrnFilter.txCustomAmount
                          | TzPostingFrnFilter.txCustomAmountFC
                          | TzPostingFrnFilter.txCustomFreeText
                          | TzPostingFrnFilter.txNotationsID
                          | TzPostingFrnFilter.txRefNumber
                          | TzPostingFrnFilter.txBankFID
                          | TzPostingFrnFilter.txBankAccountFID
                          | TzPostingFrnFilter.txPaymentFID
                          | TzPostingFrnFilter.txUserInfoFID
                          | TzPostingFrnFilter.txModifiedOn
                          | TzPostingFrnFilter.txModifiedBy
                          | TzPostingFrnFilter.txCreatedBy
                          | TzPostingFrnFilter.txReverseFlg
                          | TzPostingFrnFilter.txReverseFID
                          | TzPostingFrnFilter.txSettlementFID
                          | TzPostingFrnFilter.txVATRate
                          | TzPostingFrnFilter.txVATCode
                          | TzPostingFrnFilter.txVATPeriod
                          | TzPostingFrnFilter.txDunningLevel
                          | TzPostingFrnFilter.txAttachmentFID
                          | TzPostingFrnFilter.txExternalID
                          | TzPostingFrnFilter.txLineNumber
                          | TzPostingFrnFilter.txInvoiceAmount
                          | TzPostingFrnFilter.txInvoiceCustomBalance;

                    // TableColumnToArray gathers the invoiceID of each remaining invoice row for
                    // the ArrayEqual criterion.
                    DBMgr.Criteria.Add(TzPostingFilter.transactionFID, TzSQLOperator.ArrayEqual, SQLTransaction.TableColumnToArray(m_dataMember, "invoiceID"), true);
                    error = DBMgr.dbSelect(out ptPosting);
                    if (error != TzCommandError.None)
                    {
                        return error;
                    }
                }
                else
                {
                    /* einfache Selektion der Buchungspositionen n den Array übergebenen TransactionIDs */
                    DBMgr.Reset();
                    DBMgr.Table = TzTable.Posting;
                    DBMgr.SelFlt = DBMgr.SelFlt.All;
                    DBMgr.FrnFlt =
                        DBMgr.FrnFlt.Empty
                          | TzPostingFrnFilter.txPostingDate
                          | TzPostingFrnFilter.txAccountFID
                          | TzPostingFrnFilter.txContraFID
                          | TzPostingFrnFilter.txInstructionID
                          | TzPostingFrnFilter.txAmount
                          | TzPostingFrnFilter.txVATSettingFID
                          | TzPostingFrnFilter.txVATAmount
                          | TzPostingFrnFilter.txCreditFlg
                          | TzPostingFrnFilter.txAutotaxFlg
                          | TzPostingFrnFilter.txEighthPlace
                          | TzPostingFrnFilter.txElevenPlace
                          | TzPostingFrnFilter.txExchangeRate
                          | TzPostingFrnFilter.txForeignCurrencyFID
                          | TzPostingFrnFilter.txFCAmount
                          | TzPostingFrnFilter.txVATFCAmount
                          | TzPostingFrnFilter.txPostingText
                          | TzPostingFrnFilter.txButtonText
                          | TzPostingFrnFilter.txBatchID
                          | TzPostingFrnFilter.txTypeID
                          | TzPostingFrnFilter.txFlags
                          | TzPostingFrnFilter.txPartyInfo
                          | TzPostingFrnFilter.txBookingNumber
                          | TzPostingFrnFilter.txLocalAmount
                          | TzPostingFrnFilter.txCreditLine
                          | TzPostingFrnFilter.txCreatedOn
                          | TzPostingFrnFilter.txPartyFID
                          | TzPostingFrnFilter.txDependentFID
                          | TzPostingFrnFilter.txBalanceDate
                          | TzPostingFrnFilter.txExportDates
                          | TzPostingFrnFilter.txInvoiceFID
                          | TzPostingFrnFilter.txAlkFrn
                          | TzPostingFrnFilter.txBalanceCustomDate
                          | TzPostingFrnFilter.txValueDate
                          | TzPostingFrnFilter.txMaturityDate
                          | TzPostingFrnFilter.txReference
                          | TzPostingFrnFilter.txDocumentNumber
                          | TzPostingFrnFilter.txDocumentDate
                          | TzPostingFrnFilter.txCostCenterFID
                          | TzPostingFrnFilter.txCostUnitFID
                          | TzPostingFrnFilter.txProjectFID
                          | TzPostingFrnFilter.txQuantity
                          | TzPostingFrnFilter.txUnitFID
                          | TzPostingFrnFilter.txCustomAmount
                          | TzPostingFrnFilter.txCustomAmountFC
                          | TzPostingFrnFilter.txCustomFreeText
                          | TzPostingFrnFilter.txNotationsID
                          | TzPostingFrnFilter.txRefNumber
                          | TzPostingFrnFilter.txBankFID
                          | TzPostingFrnFilter.txBankAccountFID
                          | TzPostingFrnFilter.txPaymentFID
                          | TzPostingFrnFilter.txUserInfoFID
                          | TzPostingFrnFilter.txModifiedOn
                          | TzPostingFrnFilter.txModifiedBy
                          | TzPostingFrnFilter.txCreatedBy
                          | TzPostingFrnFilter.txReverseFlg
                          | TzPostingFrnFilter.txReverseFID
                          | TzPostingFrnFilter.txSettlementFID
                          | TzPostingFrnFilter.txVATRate
                          | TzPostingFrnFilter.txVATCode
                          | TzPostingFrnFilter.txVATPeriod
                          | TzPostingFrnFilter.txDunningLevel
                          | TzPostingFrnFilter.txAttachmentFID
                          | TzPostingFrnFilter.txExternalID
                          | TzPostingFrnFilter.txLineNumber
                          | TzPostingFrnFilter.txInvoiceAmount
                          | TzPostingFrnFilter.txInvoiceCustomBalance;

                    DBMgr.Criteria.Add(TzPostingFilter.transactionFID, TzSQLOperator.ArrayEqual, SQLTransaction.TableColumnToArray(m_dataMember, "invoiceID"), true);
                    // Here reportDate and endDate keep their time parts, and endDate is the
                    // uncapped period end, unlike the values passed in OnGetInvoiceList.
                    DBMgr.SetParam(TzFieldParam.FilterReportDateEnd, reportDate);
                    DBMgr.SetParam(TzFieldParam.FilterBeginDate, beginDate);
                    DBMgr.SetParam(TzFieldParam.FilterEndDate, endDate);
                    DBMgr.Order.Add(TzPostingFilter.valueDate);
                    error = DBMgr.dbSelect(out ptPosting);
                    if (error != TzCommandError.None)
                    {
                        return error;
                    }
                    // Scales each posting by the share of its invoice still open. Example:
                    // invoiceAmount 200 and invoiceCustomBalance 50 give rate 0.25, so an amount
                    // of 80 becomes 20. The same rate applies to VAT and foreign-currency amounts.
                    foreach (DataRow rowPosting in ptPosting.Rows)
                    {
                        // Skips a zero invoiceAmount, which would divide by zero, a zero balance,
                        // and a balance equal to the amount, where the rate would be 1.
                        if (((decimal)rowPosting["invoiceAmount"]) != 0m && ((decimal)rowPosting["invoiceCustomBalance"]) != 0m && ((decimal)rowPosting["invoiceCustomBalance"]) != ((decimal)rowPosting["invoiceAmount"]))
                        {
                            decimal rate = ((decimal)rowPosting["invoiceCustomBalance"]) / ((decimal)rowPosting["invoiceAmount"]);
                            rowPosting["amount"] = rate * ((decimal)rowPosting["amount"]);
                            rowPosting["vatAmount"] = rate * ((decimal)rowPosting["vatAmount"]);
                            rowPosting["fcAmount"] = rate * ((decimal)rowPosting["fcAmount"]);
                            rowPosting["vatFcAmount"] = rate * ((decimal)rowPosting["vatFcAmount"]);
                        }
                    }
                }
            }
            // alle Buchungspositions-IDs unter Relationsnamen hinzufügen
            ptPosting.Columns["transactionFID"].ColumnName = "invoiceRel";
            // Both key columns take the same name; AddRelation and every later lookup address the
            // invoice key only as invoiceRel.
            m_dataMember.Columns["invoiceID"].ColumnName = "invoiceRel";
            this.AddRelation(m_dataMember.Columns["invoiceRel"], ptPosting.Columns["invoiceRel"]);
            /* - - - ------------------------------------------------------- - - -

					   Buchungspositionen in die Ziel-Datei exportieren
				 
					  - - - ------------------------------------------------------- - - */
            TzReportBase.AddOutReportTable(TZ_CI, ptPosting);
            // revInvoiceID is the first remaining invoice's key, or Guid.Empty when no rows are
            // left. It goes with the full posting table to CalculateRecapitualtion, which returns
            // three tables keyed by relID.
            Guid revInvoiceID = Guid.Empty;
            if (m_dataMember.Rows.Count > 0)
            {
                revInvoiceID = (Guid)m_dataMember.Rows[0]["invoiceRel"];
            }
            DataTable reportTotal;
            DataTable glossaryTotal;
            DataTable ptRevPosting;
            error = TzReportCalculator.CalculateRecapitualtion(TZ_CI, revInvoiceID, ptPosting, out reportTotal, out glossaryTotal, out ptRevPosting);
            if (error != TzCommandError.None)
            {
                return error;
            }
            // Rechnungsbetragsrelation setzen
            reportTotal.Columns["relID"].ColumnName = "invoiceRel";
            glossaryTotal.Columns["relID"].ColumnName = "invoiceRel";
            ptRevPosting.Columns["relID"].ColumnName = "invoiceRel";
            // Rechnungsbetragsrelation setzen
            this.AddRelation(m_dataMember.Columns["invoiceRel"], reportTotal.Columns["invoiceRel"]);
            this.AddRelation(m_dataMember.Columns["invoiceRel"], glossaryTotal.Columns["invoiceRel"]);
            this.AddRelation(m_dataMember.Columns["invoiceRel"], ptRevPosting.Columns["invoiceRel"]);

            // The three calculated tables are registered as report output, like the posting table
            // above.
            TzReportBase.AddOutReportTable(TZ_CI, reportTotal);
            TzReportBase.AddOutReportTable(TZ_CI, glossaryTotal);
            TzReportBase.AddOutReportTable(TZ_CI, ptRevPosting);

            return TzCommandError.None;
        }

        /// <summary>
        /// Runs after a filter is selected: it resets reportDate to the current time and then
        /// clamps it into the GetDates range, so a stored report date is always replaced. The date
        /// logic is skipped when there is no filter table or it lacks reportDate.
        /// </summary>
        internal override TzCommandError OnAfterSelectFilter(TzNetClient TZ_CI)
        {
            TzCommandError error = base.OnAfterSelectFilter(TZ_CI);
            if (error != TzCommandError.None)
            {
                return error;
            }
            if ((this.m_reportFilter != null) && this.m_reportFilter.Columns.Contains("reportDate"))
            {
                this.FilterRow["reportDate"] = DateTime.Now;
                DateTime presentDate = DateTime.Now;
                DateTime fiscalLastDate = DateTime.Now;
                error = SQLTransaction.GetDates(TZ_CI, ref presentDate, ref fiscalLastDate);
                if (error != TzCommandError.None)
                {
                    return error;
                }
                // Same clamp as in CreateFilter: a date below the first bound is raised and one
                // above the last is lowered, and the upper check wins if both apply.
                if (((DateTime)this.FilterRow["reportDate"]) < presentDate)
                {
                    this.FilterRow["reportDate"] = presentDate;
                }
                if (((DateTime)this.FilterRow["reportDate"]) > fiscalLastDate)
                {
                    this.FilterRow["reportDate"] = fiscalLastDate;
                }
            }
            return TzCommandError.None;
        }

        /// <summary>
        /// Completes a filter handed in by the caller. Missing columns are added with null cells,
        /// which OnGetInvoiceList maps to its fallbacks. The authorizer's display name is then
        /// looked up, and user and account tables are registered as filter output.
        /// </summary>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError error = base.GetFilter(TZ_CI, dtFilter);
            if (error != TzCommandError.None)
            {
                return error;
            }
            // Each column is added only if absent, since adding a duplicate name would throw.
            if (!this.m_reportFilter.Columns.Contains("partyFID"))
            {
                this.m_reportFilter.Columns.Add("partyFID", typeof(int));
            }
            if (!this.m_reportFilter.Columns.Contains("personRoleFID"))
            {
                this.m_reportFilter.Columns.Add("personRoleFID", typeof(int));
            }
            if (!this.m_reportFilter.Columns.Contains("openStatus"))
            {
                this.m_reportFilter.Columns.Add("openStatus", typeof(int));
            }
            if (!this.m_reportFilter.Columns.Contains("reportDate"))
            {
                this.m_reportFilter.Columns.Add("reportDate", typeof(DateTime));
            }
            if (!this.m_reportFilter.Columns.Contains("invoiceFID"))
            {
                this.m_reportFilter.Columns.Add("invoiceFID", typeof(Guid));
            }
            if (!this.m_reportFilter.Columns.Contains("withDueDate"))
            {
                this.m_reportFilter.Columns.Add("withDueDate", typeof(bool));
            }
            if (!this.m_reportFilter.Columns.Contains("withDetails"))
            {
                this.m_reportFilter.Columns.Add("withDetails", typeof(bool));
            }
            if (!this.m_reportFilter.Columns.Contains("sinceFirstLimit"))
            {
                this.m_reportFilter.Columns.Add("sinceFirstLimit", typeof(int));
            }
            if (!this.m_reportFilter.Columns.Contains("sinceSecondLimit"))
            {
                this.m_reportFilter.Columns.Add("sinceSecondLimit", typeof(int));
            }
            if (!this.m_reportFilter.Columns.Contains("afterFirstLimit"))
            {
                this.m_reportFilter.Columns.Add("afterFirstLimit", typeof(int));
            }
            if (!this.m_reportFilter.Columns.Contains("afterSecondLimit"))
            {
                this.m_reportFilter.Columns.Add("afterSecondLimit", typeof(int));
            }
            if (!this.m_reportFilter.Columns.Contains("authorizerName"))
            {
                this.m_reportFilter.Columns.Add("authorizerName", typeof(string));
            }
            TzDBManager DBMgr = new TzDBManager(TZ_CI, false);
            DataTable dtUsers = null;
            error = TZ_CI.GetClientUsers(TZ_CI, TZ_CI.ClientID, out dtUsers);
            if (error != TzCommandError.None)
            {
                return error;
            }
            // Looks up the authorizer by userID with a DataTable.Select expression built from
            // authorizerFID. The first match supplies the name; with no match the name is set to
            // empty.
            DataRow[] rows = dtUsers.Select("userID = " + this.FilterRow["authorizerFID"]);
            if (rows.Length > 0)
            {
                this.FilterRow["authorizerName"] = (string)rows[0]["name"];
            }
            else
            {
                this.FilterRow["authorizerName"] = string.Empty;
            }
            // The whole user table is registered, not only the matched row.
            TzReportBase.AddOutReportFilterTable(TZ_CI, dtUsers);
            DataTable dtAccounts = null;
            // GetAccountTable is called with -1 and its result registered like the users. The
            // final return passes on error, which is None at that point.
            error = OnAT.GetAccountTable(TZ_CI, ref dtAccounts, -1);
            if (error != TzCommandError.None)
            {
                return error;
            }
            TzReportBase.AddOutReportFilterTable(TZ_CI, dtAccounts);
            return error;
        }

        protected virtual bool UseValueDate
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The default false leaves the authorization filtering in GetDataMember off; a subclass
        /// overrides it to turn that filtering on.
        /// </summary>
        protected virtual bool UseAuthorizedFilter
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Default false; when true, OnGetInvoiceList hides the view's open-invoice filter while
        /// FillDBManager runs.
        /// </summary>
        protected virtual bool HideOpenInvocieFilter
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The default true selects the posting query that scales amounts by the open share; false
        /// selects the plain query without date parameters or order.
        /// </summary>
        protected virtual bool SubtractPartyPayment
        {
            get
            {
                return true;
            }
        }
    }
}
