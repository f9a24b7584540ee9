using System;
using System.Collections.Generic;
using System.Data;

using IxtaVik;

namespace JalraRex
{
    //N0400 TzAccount
    internal class TzAccountManager : TzTableManager
    {
        /// <summary>
        /// Existing accounts whose tree position the chart-of-accounts import changed (queued by
        /// the COA tree view manager); PostImport writes them back.
        /// </summary>
        internal List<TzDataRow> listToFix = new List<TzDataRow>();

        internal override TzTable TableEnum { get { return TzTable.Account; } }

        internal override void Init()
        {
            base.Init();
            listToFix.Clear();
        }

        /// <summary>
        /// The account's chart-of-accounts node, currency and VAT code get their new IDs; a node
        /// imported before that names its account by number gives the account that node.
        /// </summary>
        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            int newTreeViewID = -1;
            if (parent.FindID(TzTable.COATreeView, row[TzAccountFilter.COATreeViewFID].IntValue, ref newTreeViewID))
                row[TzAccountFilter.COATreeViewFID].Value = newTreeViewID;

            TzCOATreeViewManager coaManager = parent.GetManager(TzTable.COATreeView) as TzCOATreeViewManager;
            List<object> treeViewIDs;
            if (coaManager != null && coaManager.Accounts.TryGetValue(row[TzAccountFilter.ExternAccountNumber].IntValue, out treeViewIDs))
                row[TzAccountFilter.COATreeViewFID].Value = treeViewIDs[0];
            // Its currency and VAT code, imported before it, by their new IDs.
            int newID = -1;
            if (parent.FindID(TzTable.Currency, row[TzAccountFilter.CurrencyFID].IntValue, ref newID))
                row[TzAccountFilter.CurrencyFID].Value = newID;
            if (parent.FindID(TzTable.VAT, row[TzAccountFilter.vatFID].IntValue, ref newID))
                row[TzAccountFilter.vatFID].Value = newID;
            return base.OnCheckRow(row);
        }

        /// <summary>
        /// A new client's account gets its balance row in each fiscal year of the client, as
        /// NewAccount gives an account one (the fiscal years' import makes them only for the
        /// accounts a client already has).
        /// </summary>
        internal override TzCommandError OnImportRow(TzDataRow row)
        {
            TzCommandError err = base.OnImportRow(row);
            if (err != TzCommandError.OK || !parent.IsNewClient)
                return err;
            TzDataTable years = null;
            err = parent.FindData(ref years, TzTable.FiscalYear, TzFiscalYearFilter.ClientFID, null);
            for (int i = 0; err == TzCommandError.OK && i < years.Rows.Count; i++)
            {
                dbm.Table = TzTable.Balance;
                dbm.DataRow[TzBalanceFilter.AccountFID].Value = insertedRow.ID;
                dbm.DataRow[TzBalanceFilter.FiscalYearFID].Value = years.Rows[i].ID;
                err = dbm.dbInsert();
            }
            return err;
        }

        /// <summary>
        /// Accounts come after the tables that refer to them. Those managers kept the source
        /// account IDs (fiscal years, VAT codes and rates, currencies' profit and loss accounts,
        /// the chart's items, a new client's defaults); now that the accounts have their new IDs,
        /// the references are written, then the queued accounts.
        /// </summary>
        internal override TzCommandError PostImport()
        {
            TzCommandError err = FixAccounts(TzTable.FiscalYear, TzFiscalYearFilter.tz_AccountFID, m => ((TzFiscalYearManager)m).Accounts);
            if (err == TzCommandError.OK)
                err = FixAccounts(TzTable.VATRate, TzVATRateFilter.AccountID, m => ((TzVATRateManager)m).Accounts);
            if (err == TzCommandError.OK)
                err = FixAccounts(TzTable.Currency, TzCurrencyFilter.tz_CurrencyProfitGLAccountFID, m => ((TzCurrencyManager)m).ProfitAccounts);
            if (err == TzCommandError.OK)
                err = FixAccounts(TzTable.Currency, TzCurrencyFilter.tz_CurrencyLossGLAccountFID, m => ((TzCurrencyManager)m).LossAccounts);
            if (err == TzCommandError.OK)
                err = FixAccounts(TzTable.VAT, TzVATFilter.AccountFID, m => ((TzVATManager)m).Accounts);
            if (err == TzCommandError.OK)
                err = FixAccounts(TzTable.COATreeView, TzCOATreeViewFilter.AccountFID, m => ((TzCOATreeViewManager)m).ItemAccounts);
            if (err == TzCommandError.OK && parent.IsNewClient)
                err = ((TzIsDefaultManager)parent.GetManager(TzTable.IsDefault)).FixAccounts();
            if (err != TzCommandError.OK)
                return err;

            foreach (TzDataRow row in listToFix)
            {
                dbm.Table = TableEnum;
                dbm.DataRow = row;
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzAccountFilter.COATreeViewFID | TzAccountFilter.AccountGroupFID | TzAccountFilter.ManualDebitCredit | TzAccountFilter.DebitOB;
                dbm.Criteria.Add(PKeyEnum, TzSQLOperator.Equal, row.ID, true);
                err = dbm.dbUpdate();
                if (err != TzCommandError.OK)
                    return err;
            }
            listToFix.Clear();
            return base.PostImport();
        }

        /// <summary>
        /// Sets the account column of the rows another manager imported (source account ID to
        /// the rows' new IDs) to the account's new ID; a source account that was not imported
        /// leaves the column at -1.
        /// </summary>
        private TzCommandError FixAccounts(TzTable table, Enum accountField, Func<TzBaseManager, TzImportHashtable> accounts)
        {
            TzBaseManager manager = parent.GetManager(table);
            if (manager == null)
                return TzCommandError.OK;
            foreach (KeyValuePair<int, List<object>> item in accounts(manager))
            {
                int newAccountID = -1;
                if (!parent.FindID(TableEnum, item.Key, ref newAccountID))
                    continue;
                foreach (object rowID in item.Value)
                {
                    dbm.Table = table;
                    dbm.UpdFlt = dbm.UpdFlt.Empty | accountField;
                    dbm.DataRow[accountField].Value = newAccountID;
                    dbm.Criteria.Add(dbm.DataRow.PKeyEnum, TzSQLOperator.Equal, rowID, true);
                    TzCommandError err = dbm.dbUpdate();
                    if (err != TzCommandError.OK)
                        return err;
                }
            }
            return TzCommandError.OK;
        }
    }

    //PayMethod TzPayMethod
    internal class TzPayMethodManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.PayMethod; } }

        /// <summary>The pay method belongs to a party of this import; its account (-1: none) and its bank, where the import holds it, are mapped as well.</summary>
        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            int newPartyID = -1;
            if (!parent.FindID(TzTable.Party, row[TzPayMethodFilter.PartyFID].IntValue, ref newPartyID))
                return TzCommandError.InvalidImportDataSource;
            row[TzPayMethodFilter.PartyFID].Value = newPartyID;

            int newBankID = -1;
            if (parent.FindID(TzTable.Bank, row[TzPayMethodFilter.bankFID].IntValue, ref newBankID))
                row[TzPayMethodFilter.bankFID].Value = newBankID;

            int accountID = row[TzPayMethodFilter.AccountFID].IntValue;
            if (accountID != -1)
            {
                int newAccountID = -1;
                if (!parent.FindID(TzTable.Account, accountID, ref newAccountID))
                    return TzCommandError.UnknownAccount;
                row[TzPayMethodFilter.AccountFID].Value = newAccountID;
            }
            return base.OnCheckRow(row);
        }

        /// <summary>
        /// The name of a payment method the import creates: the account's code and the payment
        /// type, e.g. "1020 / 6"; the account ID when the account is not found.
        /// </summary>
        internal string CreateName(int payTypeID, int accountID)
        {
            string account = accountID.ToString();
            dbm.Table = TzTable.Account;
            dbm.SelFlt = dbm.SelFlt.Empty | TzAccountFilter.Code;
            dbm.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal, accountID, true);
            TzDataTable dt = null;
            if (dbm.dbSelect(out dt) == TzCommandError.OK && dt.Rows.Count > 0 && dt.Rows[0][TzAccountFilter.Code].StringTrimValue.Length > 0)
                account = dt.Rows[0][TzAccountFilter.Code].StringTrimValue;
            return account + " / " + payTypeID;
        }
    }

    //PayTerm TzPayTerm
    internal class TzPayTermManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.PayTerm; } }

        internal override void Init()
        {
            base.Init();
            bulkInsert = true;
        }

        /// <summary>
        /// The defaults' payment terms (an import of the defaults leaves them to this table's import, as the
        /// countries' and currencies' imports do theirs) by their IDs in the client.
        /// </summary>
        internal override TzCommandError PostImport()
        {
            if (!parent.isUpdateDefaults)
                return TzCommandError.OK;
            int debtor = -1, creditor = -1;
            parent.FindID(TzTable.PayTerm, parent.defDebtorPaymentTermFID, ref debtor, true);
            parent.FindID(TzTable.PayTerm, parent.defCreditorPaymentTermFID, ref creditor, true);
            parent.defDebtorPaymentTermFID = debtor;
            parent.defCreditorPaymentTermFID = creditor;
            dbm.Table = TzTable.IsDefault;
            dbm.DataRow[TzIsDefaultFilter.IsDefaultDebtorPaymentTermFID].Value = debtor;
            dbm.DataRow[TzIsDefaultFilter.IsDefaultCreditorPaymentTermFID].Value = creditor;
            dbm.UpdFlt = dbm.UpdFlt.Empty | TzIsDefaultFilter.IsDefaultDebtorPaymentTermFID | TzIsDefaultFilter.IsDefaultCreditorPaymentTermFID;
            dbm.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, parent.clientID, true);
            return dbm.dbUpdate();
        }
    }

    //PayTermDetail TzPayTermDetail
    internal class TzPayTermDetailManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.PayTermDetail; } }

        /// <summary>The detail belongs to a payment term of this import (or of the database).</summary>
        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            int newPayTermID = -1;
            if (!parent.FindID(TzTable.PayTerm, row[TzPayTermDetailFilter.PayTerm].IntValue, ref newPayTermID))
                return TzCommandError.InvalidImportDataSource;
            row[TzPayTermDetailFilter.PayTerm].Value = newPayTermID;
            return base.OnCheckRow(row);
        }
    }

    //Person TzPerson
    internal class TzPersonManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.Person; } }

        /// <summary>The person belongs to a party of this import (or of the database).</summary>
        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            int newPartyID = -1;
            if (!parent.FindID(TzTable.Party, row[TzPersonFilter.PartyFID].IntValue, ref newPartyID))
                return TzCommandError.InvalidImportDataSource;
            row[TzPersonFilter.PartyFID].Value = newPartyID;
            return base.OnCheckRow(row);
        }
    }

    //PartyProduct TzPartyProduct
    internal class TzPartyProductManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.PartyProduct; } }

        /// <summary>The product belongs to a party; its account (-1: none) is mapped as well.</summary>
        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            int newPartyID = -1;
            if (!parent.FindID(TzTable.Party, row[TzPartyProductFilter.PartyFID].IntValue, ref newPartyID))
                return TzCommandError.InvalidImportDataSource;
            row[TzPartyProductFilter.PartyFID].Value = newPartyID;

            int accountID = row[TzPartyProductFilter.AccountFID].IntValue;
            if (accountID != -1)
            {
                int newAccountID = -1;
                if (!parent.FindID(TzTable.Account, accountID, ref newAccountID))
                    return TzCommandError.UnknownAccount;
                row[TzPartyProductFilter.AccountFID].Value = newAccountID;
            }
            return base.OnCheckRow(row);
        }
    }

    //RecurrentTransactionLink TzRecurrentTransactionLink
    internal class TzRecurrentTransactionLinkManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.RecurrentTransactionLink; } }

        /// <summary>
        /// Both sides of the link are optional (an empty Guid); a side that is set must have been
        /// imported (or be in the database).
        /// </summary>
        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            TzCommandError err = GuidLinks.Map(parent, row, TzRecurrentTransactionLinkFilter.transactionFID, TzTable.Transaction);
            if (err == TzCommandError.OK)
                err = GuidLinks.Map(parent, row, TzRecurrentTransactionLinkFilter.recurrentTransactionFID, TzTable.RecurrentTransaction);
            return err != TzCommandError.OK ? err : base.OnCheckRow(row);
        }
    }

    internal static class GuidLinks
    {
        /// <summary>
        /// A Guid reference to a row of another table takes that row's new ID; an empty Guid (no
        /// link) stays, an ID neither imported nor in the database rejects the row.
        /// </summary>
        internal static TzCommandError Map(TzDataManager parent, TzDataRow row, Enum field, TzTable table)
        {
            Guid id = row[field].GuidValue;
            if (id == Guid.Empty)
                return TzCommandError.OK;
            Guid newID = Guid.Empty;
            if (!parent.FindID(table, id, ref newID))
                return TzCommandError.InvalidImportDataSource;
            row[field].Value = newID;
            return TzCommandError.OK;
        }
    }

    //Reminder TzReminder
    internal class TzReminderManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.Reminder; } }
    }

    //ReminderDetail TzReminderDetail
    internal class TzReminderDetailManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.ReminderDetail; } }

        /// <summary>A detail names its reminder and the invoice it reminds of.</summary>
        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            TzCommandError err = GuidLinks.Map(parent, row, TzReminderDetailFilter.reminderFID, TzTable.Reminder);
            if (err == TzCommandError.OK)
                err = GuidLinks.Map(parent, row, TzReminderDetailFilter.invoiceFID, TzTable.Invoice);
            return err != TzCommandError.OK ? err : base.OnCheckRow(row);
        }
    }

    //ReminderFee TzReminderFee
    internal class TzReminderFeeManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.ReminderFee; } }

        internal override void Init()
        {
            base.Init();
            bulkInsert = true;
        }
    }

    //ReminderMessage TzReminderMessage
    internal class TzReminderMessageManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.ReminderMessage; } }
    }

    //ReminderMessageTitle TzReminderMessageTitle
    internal class TzReminderMessageTitleManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.ReminderMessageTitle; } }
    }

    //RepLanguage TzRepLanguage
    internal class TzRepLanguageManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.RepLanguage; } }
    }

    //Report TzReport
    internal class TzReportManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.Report; } }
    }

    //ReportBody TzReportBody
    internal class TzReportBodyManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.ReportBody; } }
    }
}
