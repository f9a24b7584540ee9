/*
 * Data-view managers for parties, invoices, reminders, payments, financial-report tree views and
 * the chart-of-accounts tree. Each manager derives from a base data-view manager, picks its view
 * through the DataViewType override and adjusts base behaviour with flag properties such as
 * HasStatic, AlwaysWithSchema and IsVirtualView. Several FillSchema overrides call the base first
 * and continue only when it returns NONE, then select lookup tables and append them to the
 * client's output. Export hooks change the data set before passing it to the base: the party
 * manager removes persons of one role, and the chart-of-accounts manager zeroes starting balances
 * on import. Invoice and payment managers also expose helpers that read, clear or save criteria
 * values on the underlying view.
 */
using System;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Party manager reported as a virtual view; the debtor and creditor managers below inherit its
    /// fill and export logic and change only the view type.
    /// </summary>
    internal class TzPartyDVManager : TzDBDataViewManager
    {
        internal TzPartyDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }
        internal override TzCommandError FillSchema()
        {
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            return base.FillSchema();
        }
        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_PARTY;
            }
        }
        internal override bool IsVirtualView
        {
            get
            {
                return true;
            }
        }
        internal override TzCommandError FillDBTable(TzDBManager dbm, ref DataTable dtTable)
        {
            // The base fill runs first, and any error is returned as is, so the merge below
            // happens only after a successful fill.
            TzCommandError cmdError = base.FillDBTable(dbm, ref dtTable);
            if (cmdError != TzCommandError.NONE) return cmdError;

            // Merges the client's output data set into the view's info once the table has been
            // filled.
            m_dataView.MergeInfo(TZ_CI.ds_out);

            return cmdError;
        }
        protected override void OnPrepareExportedDS(TzNetClient TZ_CI, DataRow drImportSettings, DataSet ds, bool isForImport)
        {
            // The filter starts empty and is then set from the text of the "ignoreFilter" column,
            // so a row without that column fails here before any rows are removed.
            TzFilter filter = TzFilter.EmptyFilter;
            filter.String = drImportSettings["ignoreFilter"].ToString();

            // Person rows are touched only when the filter names the vendor or the customer table;
            // otherwise the data set reaches the base unchanged.
            if (filter.Contains(TzTable.VENDOR) || filter.Contains(TzTable.CUSTOMER))
            {
                if (ds.Tables.Contains("Person"))
                {
                    DataTable dtPerson = ds.Tables["Person"];
                    // A plain index loop is used because rows are removed while iterating; after
                    // each RemoveAt the index steps back so the row that moves into slot i is
                    // checked next. Example with the filter holding CUSTOMER and rows [vendor,
                    // vendor, customer]: i=0 removes the first vendor, i returns to 0, removes the
                    // second vendor, and then keeps the customer.
                    for (Int32 i = 0; i < dtPerson.Rows.Count; i++)
                    {
                        DataRow drPerson = dtPerson.Rows[i];

                        // personRoleFID is unboxed directly as Int32, so every Person row needs a
                        // non-null integer there. When CUSTOMER is in the filter, rows whose role
                        // is VENDOR are removed.
                        if (filter.Contains(TzTable.CUSTOMER) && (Int32)drPerson["personRoleFID"] == (Int32)TzPersonRole.VENDOR)
                        {
                            dtPerson.Rows.RemoveAt(i);
                            i--;
                        }
                        else if (filter.Contains(TzTable.VENDOR) && (Int32)drPerson["personRoleFID"] == (Int32)TzPersonRole.CUSTOMER)
                        {
                            dtPerson.Rows.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }

            // The base runs after the pruning, so it works on the reduced Person table.
            base.OnPrepareExportedDS(TZ_CI, drImportSettings, ds, isForImport);
        }
    }

    internal class TzDebtorDVManager : TzPartyDVManager
    {
        internal TzDebtorDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }
        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_PARTY_DEBTOR;
            }
        }
    }

    internal class TzCreditorDVManager : TzPartyDVManager
    {
        internal TzCreditorDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }
        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_PARTY_CREDITOR;
            }
        }
    }

    /// <summary>
    /// Shared base for receivables and payables invoices; subclasses supply the open-invoice
    /// criteria field, the person-role field and the role that fixes which invoices are listed.
    /// </summary>
    internal abstract class TzInvoiceDVManager : TzDBDataViewManager
    {
        internal TzInvoiceDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }

        /// <summary>
        /// Adds the account table and the client's currency list to the output only after the base
        /// schema, the account lookup and the currency select have all returned NONE; if any step
        /// fails, neither table is added here.
        /// </summary>
        internal override TzCommandError FillSchema()
        {
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            TzCommandError res = base.FillSchema();
            if (res != TzCommandError.NONE) return res;

            DataTable dtAccountList = null;
            res = OnAT.GetAccountTable(TZ_CI, ref dtAccountList);

            if (res != TzCommandError.NONE) return res;
            dbm.Table = TzTable.CURRENCY;
            // Starts from an empty selection and adds only the currency ID, so the currency table
            // carries just IDs, ordered by ID.
            dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyFilter.ID;
            dbm.FrnFlt = dbm.FrnFlt.Empty;
            // Limits currencies to those whose client FID equals the current client.
            dbm.Criteria.Add(TzCurrencyFilter.ClientFID, TzSQLOperator.EQUAL, TZ_CI.ClientID, true);
            dbm.Order.Add(TzCurrencyFilter.ID);

            DataTable dtCurrencyList = null;
            res = dbm.dbSelect(out dtCurrencyList);
            if (res != TzCommandError.NONE) return res;

            TZ_CI.AddOutTable(dtAccountList);
            TZ_CI.AddOutTable(dtCurrencyList);

            return res;
        }

        protected override bool HasStatic
        {
            get
            {
                return false;
            }
        }

        protected abstract Enum OpenInvoiceField { get; }
        protected abstract Enum PersonRoleInvoiceField { get; }

        /// <summary>
        /// Criteria value saved by HideOpenInvoiceFilter so that RestoreOpenInvoiceFilter can put
        /// it back; null until the first hide.
        /// </summary>
        private object openInvocieValue;
        /// <summary>
        /// Stores the open-invoice criterion and clears it; pair with RestoreOpenInvoiceFilter.
        /// Calling it twice in a row stores the null left by the first call, so the later restore
        /// writes null and not the original value.
        /// </summary>
        internal void HideOpenInvoiceFilter()
        {
            this.openInvocieValue = m_dataView[this.OpenInvoiceField].CriteriaField.SingleValue;

            m_dataView[this.OpenInvoiceField].CriteriaField.SingleValue = null;
        }
        /// <summary>
        /// Writes back whatever HideOpenInvoiceFilter saved; without an earlier hide this sets the
        /// criterion to null.
        /// </summary>
        internal void RestoreOpenInvoiceFilter()
        {
            m_dataView[this.OpenInvoiceField].CriteriaField.SingleValue = this.openInvocieValue;
        }

        protected abstract TzPersonRole PersonRole { get; }

        /// <summary>
        /// The role criterion is added before the base fill, so every query from this manager is
        /// limited to invoices whose person-role field equals the subclass role as an integer.
        /// </summary>
        internal override TzCommandError FillDBManager(TzDBManager dbm, bool onlyVisible)
        {
            dbm.Criteria.Add(this.PersonRoleInvoiceField, TzSQLOperator.EQUAL, (Int32)this.PersonRole, true);

            return base.FillDBManager(dbm, onlyVisible);
        }
    }

    /// <summary>
    /// Receivables invoices: filtered to the customer role, with single-invoice reports added to
    /// the schema.
    /// </summary>
    internal class TzReceivablesInvoiceDVManager : TzInvoiceDVManager
    {
        internal TzReceivablesInvoiceDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }
        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_INVOICE_RECEIVABLES;
            }
        }

        protected override Enum OpenInvoiceField
        {
            get
            {
                return TzReceivablesInvoiceDataView.OpenInvoices;
            }
        }

        protected override TzPersonRole PersonRole
        {
            get
            {
                return TzPersonRole.CUSTOMER;
            }
        }

        protected override Enum PersonRoleInvoiceField
        {
            get
            {
                return TzInvoiceFilter.PersonRoleFID;
            }
        }
        /// <summary>
        /// Runs the shared invoice schema (accounts and currencies) first, then selects the
        /// receivables reports of the single-invoice type for the client, VAT period and report
        /// language, without the types that TzReportHelper marks as not allowed.
        /// </summary>
        internal override TzCommandError FillSchema()
        {
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            TzCommandError res = base.FillSchema();
            if (res != TzCommandError.NONE) return res;
            DataTable dtReportList = null;

            res = TzReportsManager.SelectReportList(true, dbm, TzReportGroup.RECEIVABLES, new TzReportType[] { TzReportType.FI_SINGLE_INVOICE }, TZ_CI.ClientID, -1, TZ_CI.VatPeriodID, TZ_CI.RepLanguageID, null, TzReportHelper.GetNotAllowedTypes(TZ_CI), ref dtReportList);
            if (res != TzCommandError.NONE) return res;
            // Renames the report table before it is added, so it appears in the output as
            // "SingleInvoiceReport".
            dtReportList.TableName = "SingleInvoiceReport";

            TZ_CI.AddOutTable(dtReportList);

            return res;
        }

        protected override bool UseFiscalYearFilerOnExport
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Payables invoices: filtered to the vendor role and using the shared invoice schema without
    /// extra reports.
    /// </summary>
    internal class TzPayablesInvoiceDVManager : TzInvoiceDVManager
    {
        internal TzPayablesInvoiceDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }
        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_INVOICE_PAYABLES;
            }
        }

        protected override Enum OpenInvoiceField
        {
            get
            {
                return TzPayablesInvoiceDataView.OpenInvoices;
            }
        }

        protected override TzPersonRole PersonRole
        {
            get
            {
                return TzPersonRole.VENDOR;
            }
        }

        protected override Enum PersonRoleInvoiceField
        {
            get
            {
                return TzInvoiceFilter.PersonRoleFID;
            }
        }
        protected override bool UseFiscalYearFilerOnExport
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Reminder manager; it sets HasStatic to true and otherwise uses the base behaviour.
    /// </summary>
    internal class TzReminderDVManager : TzDBDataViewManager
    {
        internal TzReminderDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }
        protected override bool HasStatic
        {
            get
            {
                return true;
            }
        }
        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_REMINDER;
            }
        }
    }

    /// <summary>
    /// Base for payment managers: builds on the transaction manager, adds the account table to the
    /// schema and reports not confirmed unless a subclass overrides IsConfirmed.
    /// </summary>
    internal abstract class TzPaymentDVManager : TzTransactionDVManager
    {
        internal TzPaymentDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }

        /// <summary>
        /// Defaults to false; the payment-run and ESR managers override it to read their Settled
        /// criterion.
        /// </summary>
        public virtual Boolean IsConfirmed { get { return false; } }

        internal override TzCommandError FillSchema()
        {
            new TzDBManager(TZ_CI, false);
            // The account table is added only when both the base schema and the account lookup
            // return NONE.
            TzCommandError cmdError = base.FillSchema();
            if (cmdError != TzCommandError.NONE) return cmdError;

            DataTable dtAccountList = null;
            cmdError = OnAT.GetAccountTable(TZ_CI, ref dtAccountList);
            if (cmdError != TzCommandError.NONE) return cmdError;
            TZ_CI.AddOutTable(dtAccountList);

            return cmdError;
        }
    }
    internal class TzReceivablesManualPaymentsDVManager : TzPaymentDVManager
    {
        internal TzReceivablesManualPaymentsDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }

        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_RECEIVABLES_MANUAL_PAYMENTS;
            }
        }

        /// <summary>
        /// Clears the single, first and last values, removing both an exact payment-type criterion
        /// and a range on it.
        /// </summary>
        internal void ResetPaymentType()
        {
            this.m_dataView[TzReceivablesManualPaymentDataView.PaymentType].CriteriaField.SingleValue = null;
            this.m_dataView[TzReceivablesManualPaymentDataView.PaymentType].CriteriaField.FirstValue  = null;
            this.m_dataView[TzReceivablesManualPaymentDataView.PaymentType].CriteriaField.LastValue   = null;
        }

        /// <summary>
        /// Clears every date criterion, exact value and range bounds alike.
        /// </summary>
        internal void ResetDates()
        {
            this.m_dataView[TzReceivablesManualPaymentDataView.Date].CriteriaField.SingleValue = null;
            this.m_dataView[TzReceivablesManualPaymentDataView.Date].CriteriaField.FirstValue   = null;
            this.m_dataView[TzReceivablesManualPaymentDataView.Date].CriteriaField.LastValue    = null;
        }

        /// <summary>
        /// Returns the criteria field itself, so callers can read or set the confirmed criterion
        /// directly.
        /// </summary>
        public TzCriteriaFieldAttribute Confirmed
        {
            get
            {
                return m_dataView[TzReceivablesManualPaymentDataView.Confirmed].CriteriaField;
            }
        }
    }

    internal class TzPayablesManualPaymentsDVManager : TzPaymentDVManager
    {
        internal TzPayablesManualPaymentsDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }

        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_PAYABLES_MANUAL_PAYMENTS;
            }
        }

        /// <summary>
        /// Same reset as the receivables manager, applied to the payables payment-type field.
        /// </summary>
        internal void ResetPaymentType()
        {
            this.m_dataView[TzPayablesManualPaymentDataView.PaymentType_PAMAP].CriteriaField.SingleValue = null;
            this.m_dataView[TzPayablesManualPaymentDataView.PaymentType_PAMAP].CriteriaField.FirstValue  = null;
            this.m_dataView[TzPayablesManualPaymentDataView.PaymentType_PAMAP].CriteriaField.LastValue   = null;
        }

        internal void ResetDates()
        {
            this.m_dataView[TzPayablesManualPaymentDataView.Date].CriteriaField.SingleValue = null;
            this.m_dataView[TzPayablesManualPaymentDataView.Date].CriteriaField.FirstValue  = null;
            this.m_dataView[TzPayablesManualPaymentDataView.Date].CriteriaField.LastValue   = null;
        }

        /// <summary>
        /// Exposes the payables confirmed criterion so callers can read or change it.
        /// </summary>
        public TzCriteriaFieldAttribute Confirmed
        {
            get
            {
                return m_dataView[TzPayablesManualPaymentDataView.Confirmed].CriteriaField;
            }
        }
    }

    internal class TzReceivablesPaymentRunsDVManager : TzPaymentDVManager
    {
        internal TzReceivablesPaymentRunsDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }
        protected override bool HasStatic
        {
            get
            {
                return false;
            }
        }
        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_RECEIVABLES_PAYMENT_RUNS;
            }
        }
        public override Boolean IsConfirmed
        {
            get
            {
                // True only when the Settled criterion holds a value and that value is true; an
                // unset (null) criterion gives false. The cast requires any non-null value to be a
                // boxed Boolean.
                return this.m_dataView[TzReceivablesPaymentRunDataView.Settled].CriteriaField.SingleValue != null && ((Boolean)this.m_dataView[TzReceivablesPaymentRunDataView.Settled].CriteriaField.SingleValue);
            }
        }
    }
    internal class TzReceivablesESRPaymentsDVManager : TzPaymentDVManager
    {
        internal TzReceivablesESRPaymentsDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }

        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_RECEIVABLES_ESR_PAYMENTS;
            }
        }

        public override Boolean IsConfirmed
        {
            get
            {
                // Same Settled rule as the payment runs: null or false means not confirmed.
                return this.m_dataView[TzReceivablesESRPaymentDataView.Settled].CriteriaField.SingleValue != null && ((Boolean)this.m_dataView[TzReceivablesESRPaymentDataView.Settled].CriteriaField.SingleValue);
            }
        }
    }

    internal class TzPayablesPaymentRunsDVManager : TzPaymentDVManager
    {
        internal TzPayablesPaymentRunsDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }
        protected override bool HasStatic
        {
            get
            {
                return false;
            }
        }
        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_PAYABLES_PAYMENT_RUNS;
            }
        }

        /// <summary>
        /// Here Confirmed points at the Settled criterion, since this view has no separate
        /// confirmed field.
        /// </summary>
        public TzCriteriaFieldAttribute Confirmed
        {
            get
            {
                return m_dataView[TzPayablesPaymentRunDataView.Settled].CriteriaField;
            }
        }

        public override Boolean IsConfirmed
        {
            get
            {
                // Reads the same Settled field that Confirmed exposes: null or false gives false.
                return this.m_dataView[TzPayablesPaymentRunDataView.Settled].CriteriaField.SingleValue != null && ((Boolean)this.m_dataView[TzPayablesPaymentRunDataView.Settled].CriteriaField.SingleValue);
            }
        }
    }

    /// <summary>
    /// Receivables payment order: a payment manager with HasStatic set to true.
    /// </summary>
    internal class TzReceivablesPaymentOrderDVManager : TzPaymentDVManager
    {
        internal TzReceivablesPaymentOrderDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }
        protected override bool HasStatic
        {
            get
            {
                return true;
            }
        }
        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_RECEIVABLES_PAYMENT_ORDER;
            }
        }
    }
    /// <summary>
    /// Payables counterpart of the payment order manager, also with HasStatic set to true.
    /// </summary>
    internal class TzPayablesPaymentOrderDVManager : TzPaymentDVManager
    {
        internal TzPayablesPaymentOrderDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }
        protected override bool HasStatic
        {
            get
            {
                return true;
            }
        }
        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_PAYABLES_PAYMENT_ORDER;
            }
        }
    }

    /// <summary>
    /// Financial-report tree view with AlwaysWithSchema set to true; the tree to show is picked
    /// through the FRTreeFID criterion.
    /// </summary>
    internal class TzFRTreeViewDVManager : TzDBDataViewManager
    {
        internal TzFRTreeViewDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }

        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_FRTREEVIEW;
            }
        }
        internal override TzCommandError FillSchema()
        {
            return base.FillSchema();
        }
        protected override bool AlwaysWithSchema
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Returns -1 when no tree is selected, else the criterion value unboxed as Int32. Example:
        /// a fresh view reads -1; after setting 5 it reads 5. The setter stores the value as the
        /// criterion's single value.
        /// </summary>
        public Int32 FRTreeFID 
        {
            get { return this.m_dataView[TzFRTreeViewDataView.FRTreeFID].CriteriaField.SingleValue != null ? (Int32)this.m_dataView[TzFRTreeViewDataView.FRTreeFID].CriteriaField.SingleValue : -1; }
            set { this.m_dataView[TzFRTreeViewDataView.FRTreeFID].CriteriaField.SingleValue = value; }
        }
    }

    /// <summary>
    /// Cash-flow view reusing the tree-view logic, including FRTreeFID, with its own view type.
    /// </summary>
    internal class TzCashFlowDVManager : TzFRTreeViewDVManager
    {
        internal TzCashFlowDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }

        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_CASH_FLOW;
            }
        }
    }

    /// <summary>
    /// Chart-of-accounts tree view with AlwaysWithSchema set to true and an import hook that resets
    /// opening balances.
    /// </summary>
    internal class TzCOATreeViewDVManager : TzDBDataViewManager
    {
        internal TzCOATreeViewDVManager(TzNetClient TZ_CI) : base(TZ_CI) { }
        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_COA_TREEVIEW;
            }
        }
        internal override TzCommandError FillSchema()
        {
            return base.FillSchema();
        }
        protected override bool AlwaysWithSchema
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Only for import, startingBalance and startingBalanceFC are set to 0 on every Account row
        /// before the base runs; a plain export keeps the balances.
        /// </summary>
        protected override void OnPrepareExportedDS(TzNetClient TZ_CI, DataRow drImportSettings, DataSet ds, bool isForImport)
        {
            if (isForImport)
            {
                if (ds.Tables.Contains("Account"))
                {
                    foreach (DataRow dr in ds.Tables["Account"].Rows)
                    {
                        dr["startingBalance"] = 0;
                        dr["startingBalanceFC"] = 0;
                    }
                }
            }
            base.OnPrepareExportedDS(TZ_CI, drImportSettings, ds, isForImport);
        }
    }
}
