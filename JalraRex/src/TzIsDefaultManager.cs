/*
 * Keeps the one company-settings row per client in step with the defaults and running counters
 * held on `parent`. Import writes the incoming row: it is inserted for a new client, or for an
 * existing client it is updated in place on the stored row's ID. Afterwards `GetValues` loads the
 * row into `parent` fields, which the other table managers read. `SetValues` works in the other
 * direction, building a row from those fields when none is supplied or none exists. `OnCheckRow`
 * fills unset (-1) references and moves the debtor party ID into `DefDebtorPartyFID`.
 * `FixAccounts` and `GetDefaults` let other code remap account IDs or reload the defaults later.
 */
using IxtaVik;
using System.Windows.Forms;
using ZenveRa;
using System.Data.Common;

namespace JalraRex
{
    internal class TzIsDefaultManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.CompanySetting; } }
        /// <summary>
        /// Holds the debtor party ID taken from the last row that passed through `OnCheckRow`,
        /// before that column is cleared in the row; it stays -1 until a row has been checked.
        /// </summary>
        internal int DefDebtorPartyFID = -1;

        internal override void Init()
        {
            base.Init();
            // XOR flips each listed column's bit in the update filter left by `base.Init`, so
            // whether these columns are written on update depends on their state at this point;
            // moving this above `base.Init` would change which columns an update touches.
            updFilter ^= TzFilter.EmptyFilter |
                TzIsDefaultFilter.IsDefaultPartyNumber |
                TzIsDefaultFilter.IsDefaultPurchaseInvoiceNumber |
                TzIsDefaultFilter.IsDefaultReminderNumber |
                TzIsDefaultFilter.IsDefaultSalesInvoiceNumber |
                TzIsDefaultFilter.IsDefaultAccrualAccountFID |
                TzIsDefaultFilter.IsDefaultBankAccountFID |
                TzIsDefaultFilter.IsDefaultCountryFID |
                TzIsDefaultFilter.IsDefaultCreditorAccountFID |
                TzIsDefaultFilter.IsDefaultCreditorDiscountAccountFID |
                TzIsDefaultFilter.IsDefaultCreditorWriteOffAccountFID |
                TzIsDefaultFilter.IsDefaultRoundDifferenceAccountFID |
                TzIsDefaultFilter.IsDefaultShippingAccountFID |
                TzIsDefaultFilter.IsDefaultChargeAccountFID |
                TzIsDefaultFilter.IsDefaultDiscountAccountFID |
                TzIsDefaultFilter.IsDefaultCurrencyFID |
                TzIsDefaultFilter.IsDefaultDebtorAccountFID |
                TzIsDefaultFilter.IsDefaultDebtorDiscountAccountFID |
                TzIsDefaultFilter.IsDefaultDebtorWriteOffAccountFID |
                TzIsDefaultFilter.IsDefaultDeferralAccountFID |
                TzIsDefaultFilter.IsDefaultPurchaseAccountFID |
                TzIsDefaultFilter.IsDefaultLanguageFID |
                TzIsDefaultFilter.IsDefaultDebtorPaymentTermFID |
                TzIsDefaultFilter.IsDefaultCreditorPaymentTermFID |
                TzIsDefaultFilter.IsDefaultRepLanguageFID |
                TzIsDefaultFilter.IsDefaultSalesInvoiceFreeNumber |
                TzIsDefaultFilter.IsDefaultPurchaseInvoiceFreeNumber;
        }

        internal override TzCommandError Import()
        {
            TzCommandError error = TzCommandError.NoError;
            TzDataTable companySettings = null;

            // Exactly one incoming settings row is expected. With zero or several rows the
            // incoming data is ignored, and only a new client gets a row, built from the defaults
            // already on `parent`.
            if (dt != null && dt.Rows.Count == 1)
            {
                // Marks that the company defaults are being rewritten; the language manager's
                // `PostImport` checks this flag before writing remapped language IDs back to this
                // table.
                parent.isUpdateDefaults = true;
                // A new client has no stored settings row yet, so the row is inserted; an existing
                // client's stored row is updated instead.
                TzCoincidenceAction ca = (parent.IsNewClient ? TzCoincidenceAction.Default : TzCoincidenceAction.Update);
                TzDataRow newRow = new TzDataRow(dt.Rows[0]);
                // The row is checked before either branch, so the -1 fallbacks and the debtor
                // party reset apply to inserts and updates alike.
                error = OnCheckRow(newRow);
                if (error != TzCommandError.NoError) return error;

                switch (ca)
                {
                    case TzCoincidenceAction.Default:
                        error = OnImportRow(newRow);
                        if (error != TzCommandError.NoError) return error;
                        break;
                    case TzCoincidenceAction.Update:
                        companySettings = null;
                        // Finds the client's stored settings row; the update below targets the ID
                        // of its first row.
                        error = parent.FindData(ref companySettings, TzTable.CompanySetting, enumClientFID, null);
                        if (error != TzCommandError.NoError) return error;


                        error = OnUpdateRow(companySettings.Rows[0].ID, newRow);
                        if (error != TzCommandError.NoError) return error;

                        // The Update branch loads `parent` from the incoming row and returns here,
                        // skipping the re-read below; the Default branch falls through to that
                        // re-read instead.
                        GetValues(newRow);

                        return error;
                }
            }
            else
            {
                if (parent.IsNewClient)
                {
                    parent.isUpdateDefaults = true;
                    TzDataRow row = new TzDataRow(TableEnum);
                    // Fills the empty row from `parent`'s current defaults and counters before the
                    // check, so `OnCheckRow` only replaces columns still left at -1.
                    SetValues(row);
                    error = OnCheckRow(row);
                    if (error != TzCommandError.NoError) return error;
                    error = OnImportRow(row);
                    if (error != TzCommandError.NoError) return error;
                }
            }

            // Reads the stored row back so that `parent`'s fields match what the database now
            // holds, whether after an insert or, for an existing client without a single incoming
            // row, without any import.
            companySettings = null;
            error = parent.FindData(ref companySettings, TzTable.CompanySetting, enumClientFID, null);
            if (error != TzCommandError.NoError) return error;

            GetValues(companySettings.Rows[0]);

            return error;
        }
   
        internal override TzCommandError PostImport()
        {
            TzCommandError ce = TzCommandError.NoError;

            // Only the primary key is selected, because the count alone decides whether this
            // client already has a settings row.
            dbm.Table = TableEnum;
            dbm.SelFlt = dbm.SelFlt.Empty | pKeyEnum;
            dbm.Criteria.Add(enumClientFID, TzSQLOperator.IsEqual, parent.clientID, true);
            int count = 0;
            ce = dbm.dbCount(out count);
            if (ce != TzCommandError.NoError) return ce;
            // When the client still has no settings row, one is created from `parent`'s current
            // values, with the client ID set explicitly, before `base.PostImport` runs.
            if (count == 0)
            {
                TzDataRow row = new TzDataRow(TableEnum);
                row[enumClientFID].Value = parent.clientID;
                SetValues(row);
                ce = ImportRow(row, false);
                if (ce != TzCommandError.NoError) return ce;
            }

            return base.PostImport();
        }

        internal override TzCommandError Export()
        {
            TzCommandError ce = TzCommandError.NoError;

            // A client ID of -1 exports a template row instead of reading the database: fixed
            // reference IDs, and the four counters (party, purchase invoice, sales invoice,
            // reminder) all at 1; other columns keep what a new row holds.
            if (parent.clientID == -1)
            {
                TzDataRow row = new TzDataRow(TableEnum);
                row[TzIsDefaultFilter.IsDefaultCountryFID].Value = 1;
				row[TzIsDefaultFilter.IsDefaultCurrencyFID].Value = 1;
				row[TzIsDefaultFilter.IsDefaultLanguageFID].Value = 1;
				row[TzIsDefaultFilter.IsDefaultCreditPaymentTypeFID].Value = 1;
				row[TzIsDefaultFilter.IsDefaultDebitPaymentTypeFID].Value = 5;
				row[TzIsDefaultFilter.IsDefaultBudgetPeriodFID].Value = 2;
                row[TzIsDefaultFilter.IsDefaultPartyNumber].Value = 1;
                row[TzIsDefaultFilter.IsDefaultPurchaseInvoiceNumber].Value = 1;
                row[TzIsDefaultFilter.IsDefaultSalesInvoiceNumber].Value = 1;
                row[TzIsDefaultFilter.IsDefaultReminderNumber].Value = 1;

                DS_OUT.Tables.Add(row.ExportPrimaryToDataTable());
                return TzCommandError.NoError;
            }
            else return base.Export();
        }

        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            // On a non-local import, a single foreign payment term is copied to both the debtor
            // and creditor term only when both are unset; e.g. foreign term 7, debtor -1, creditor
            // -1 gives debtor 7 and creditor 7, while a set debtor term blocks the copy entirely.
            if (!parent.IsLocal && row[TzIsDefaultFrnFilter.IsDefaultPaymentTermFID].IntValue != -1 && row[TzIsDefaultFilter.IsDefaultDebtorPaymentTermFID].IntValue == -1 && row[TzIsDefaultFilter.IsDefaultCreditorPaymentTermFID].IntValue == -1)
            {
                row[TzIsDefaultFilter.IsDefaultDebtorPaymentTermFID].Value = row[TzIsDefaultFrnFilter.IsDefaultPaymentTermFID].IntValue;
                row[TzIsDefaultFilter.IsDefaultCreditorPaymentTermFID].Value = row[TzIsDefaultFrnFilter.IsDefaultPaymentTermFID].IntValue;
            }

            // -1 marks an unset reference; unset payment types and budget period take the defaults
            // currently on `parent`.
            if (row[TzIsDefaultFilter.IsDefaultDebitPaymentTypeFID].IntValue == -1)
            {
				row[TzIsDefaultFilter.IsDefaultDebitPaymentTypeFID].Value = parent.defDebitPaymentTypeFID;
            }
            if (row[TzIsDefaultFilter.IsDefaultCreditPaymentTypeFID].IntValue == -1)
            {
				row[TzIsDefaultFilter.IsDefaultCreditPaymentTypeFID].Value = parent.defCreditPaymentTypeFID;
            }
            if (row[TzIsDefaultFilter.IsDefaultBudgetPeriodFID].IntValue == -1)
            {
				row[TzIsDefaultFilter.IsDefaultBudgetPeriodFID].Value = parent.defBudgetPeriodFID;
            }
            // Party country and language fall back to the company country and language from the
            // same row; if those are also -1, the party value stays -1.
            if (row[TzIsDefaultFilter.IsDefaultPartyCountryFID].IntValue == -1)
            {
                row[TzIsDefaultFilter.IsDefaultPartyCountryFID].Value = row[TzIsDefaultFilter.IsDefaultCountryFID].Value;
            }
            if (row[TzIsDefaultFilter.IsDefaultPartyLanguageFID].IntValue == -1)
            {
                row[TzIsDefaultFilter.IsDefaultPartyLanguageFID].Value = row[TzIsDefaultFilter.IsDefaultLanguageFID].Value;
            }

            // This must be read before the reset below; swapping the two lines would store -1.
            DefDebtorPartyFID = row[TzIsDefaultFilter.IsDefaultDebtorPartyFID].IntValue;
            row[TzIsDefaultFilter.IsDefaultDebtorPartyFID].Value = -1;	// Must be set to -1 because DebtorPartyFID refers to Party table, and the coming import sets another value

            return base.OnCheckRow(row);
        }

        private void GetValues(TzDataRow row)
        {
            // For a new client, the payment types and budget period on `parent` are left as they
            // are, matching `SetValues`, which writes them only for an existing client.
            if (!parent.IsNewClient)
            {
                parent.defDebitPaymentTypeFID = row[TzIsDefaultFilter.IsDefaultDebitPaymentTypeFID].IntValue;
                parent.defCreditPaymentTypeFID = row[TzIsDefaultFilter.IsDefaultCreditPaymentTypeFID].IntValue;
                parent.defBudgetPeriodFID = row[TzIsDefaultFilter.IsDefaultBudgetPeriodFID].IntValue;
            }
            parent.defBankAccountFID = row[TzIsDefaultFilter.IsDefaultBankAccountFID].IntValue;
			parent.defCountryFID = row[TzIsDefaultFilter.IsDefaultCountryFID].IntValue;
			parent.defCurrencyFID = row[TzIsDefaultFilter.IsDefaultCurrencyFID].IntValue;
			parent.defLanguageFID = row[TzIsDefaultFilter.IsDefaultLanguageFID].IntValue;
			parent.defDebtorPaymentTermFID = row[TzIsDefaultFilter.IsDefaultDebtorPaymentTermFID].IntValue;
			parent.defCreditorPaymentTermFID = row[TzIsDefaultFilter.IsDefaultCreditorPaymentTermFID].IntValue;
			parent.defPartyCountryFID = row[TzIsDefaultFilter.IsDefaultPartyCountryFID].IntValue;
			parent.defPartyLanguageFID = row[TzIsDefaultFilter.IsDefaultPartyLanguageFID].IntValue;
            // The purchase account column feeds `parent.defFeeAccountFID`, and `SetValues` writes
            // it back from the same field, so the two lines form a pair.
            parent.defFeeAccountFID = row[TzIsDefaultFilter.IsDefaultPurchaseAccountFID].IntValue;
            parent.defDebtorAccountFID = row[TzIsDefaultFilter.IsDefaultDebtorAccountFID].IntValue;
            parent.defCreditorAccountFID = row[TzIsDefaultFilter.IsDefaultCreditorAccountFID].IntValue;
            parent.defDebtorDiscountAccountFID = row[TzIsDefaultFilter.IsDefaultDebtorDiscountAccountFID].IntValue;
            parent.defCreditorDiscountAccountFID = row[TzIsDefaultFilter.IsDefaultCreditorDiscountAccountFID].IntValue;
            parent.defDebtorWriteOffAccountFID = row[TzIsDefaultFilter.IsDefaultDebtorWriteOffAccountFID].IntValue;
            parent.defCreditorWriteOffAccountFID = row[TzIsDefaultFilter.IsDefaultCreditorWriteOffAccountFID].IntValue;
            parent.defRoundDifferenceAccountFID = row[TzIsDefaultFilter.IsDefaultRoundDifferenceAccountFID].IntValue;
            parent.defShippingAccountFID = row[TzIsDefaultFilter.IsDefaultShippingAccountFID].IntValue;
            parent.defChargeAccountFID = row[TzIsDefaultFilter.IsDefaultChargeAccountFID].IntValue;
            parent.defDiscountAccountFID = row[TzIsDefaultFilter.IsDefaultDiscountAccountFID].IntValue;
            parent.defAccrualAccountFID = row[TzIsDefaultFilter.IsDefaultAccrualAccountFID].IntValue;
            parent.defDeferralAccountFID = row[TzIsDefaultFilter.IsDefaultDeferralAccountFID].IntValue;
            parent.defRepLanguageFID = row[TzIsDefaultFilter.IsDefaultRepLanguageFID].IntValue;

            parent.updateDailyRate = row[TzIsDefaultFilter.IsDefaultUpdateDailyRate].BooleanValue;
            // `controlMDISO` loaded here is the switch that turns on ISO code checking in the
            // language manager's `OnCheckRow`; the free-number columns below are strings with
            // surrounding spaces trimmed.
            parent.controlMDISO = row[TzIsDefaultFilter.IsDefaultControlMDISO].BooleanValue;
            parent.currPartyNum = row[TzIsDefaultFilter.IsDefaultPartyNumber].IntValue;
            parent.currPurchaseInvoiceNum = row[TzIsDefaultFilter.IsDefaultPurchaseInvoiceNumber].IntValue;
            parent.currSalesInvoiceNum = row[TzIsDefaultFilter.IsDefaultSalesInvoiceNumber].IntValue;
            parent.currPurchaseInvoiceFreeNum = row[TzIsDefaultFilter.IsDefaultPurchaseInvoiceFreeNumber].StringTrimValue;
            parent.currSalesInvoiceFreeNum = row[TzIsDefaultFilter.IsDefaultSalesInvoiceFreeNumber].StringTrimValue;
            parent.currReminderNum = row[TzIsDefaultFilter.IsDefaultReminderNumber].IntValue;
        }


        private void SetValues(TzDataRow row)
        {
            // Mirrors `GetValues` column for column, so a row built here and the `parent` fields
            // it came from carry the same values; a column added to one method belongs in the
            // other too.
            if (!parent.IsNewClient)
            {
                row[TzIsDefaultFilter.IsDefaultDebitPaymentTypeFID].Value = parent.defDebitPaymentTypeFID;
                row[TzIsDefaultFilter.IsDefaultCreditPaymentTypeFID].Value = parent.defCreditPaymentTypeFID;
                row[TzIsDefaultFilter.IsDefaultBudgetPeriodFID].Value = parent.defBudgetPeriodFID;
            }
            row[TzIsDefaultFilter.IsDefaultBankAccountFID].Value = parent.defBankAccountFID;
			row[TzIsDefaultFilter.IsDefaultCountryFID].Value = parent.defCountryFID;
			row[TzIsDefaultFilter.IsDefaultCurrencyFID].Value = parent.defCurrencyFID;
			row[TzIsDefaultFilter.IsDefaultLanguageFID].Value = parent.defLanguageFID;
			row[TzIsDefaultFilter.IsDefaultDebtorPaymentTermFID].Value = parent.defDebtorPaymentTermFID;
			row[TzIsDefaultFilter.IsDefaultCreditorPaymentTermFID].Value = parent.defCreditorPaymentTermFID;
			row[TzIsDefaultFilter.IsDefaultPartyCountryFID].Value = parent.defPartyCountryFID;
			row[TzIsDefaultFilter.IsDefaultPartyLanguageFID].Value = parent.defPartyLanguageFID;
            row[TzIsDefaultFilter.IsDefaultPurchaseAccountFID].Value = parent.defFeeAccountFID;
            row[TzIsDefaultFilter.IsDefaultDebtorAccountFID].Value = parent.defDebtorAccountFID;
            row[TzIsDefaultFilter.IsDefaultCreditorAccountFID].Value = parent.defCreditorAccountFID;
            row[TzIsDefaultFilter.IsDefaultDebtorDiscountAccountFID].Value = parent.defDebtorDiscountAccountFID;
            row[TzIsDefaultFilter.IsDefaultCreditorDiscountAccountFID].Value = parent.defCreditorDiscountAccountFID;
            row[TzIsDefaultFilter.IsDefaultDebtorWriteOffAccountFID].Value = parent.defDebtorWriteOffAccountFID;
            row[TzIsDefaultFilter.IsDefaultCreditorWriteOffAccountFID].Value = parent.defCreditorWriteOffAccountFID;
            row[TzIsDefaultFilter.IsDefaultRoundDifferenceAccountFID].Value = parent.defRoundDifferenceAccountFID;
            row[TzIsDefaultFilter.IsDefaultShippingAccountFID].Value = parent.defShippingAccountFID;
            row[TzIsDefaultFilter.IsDefaultChargeAccountFID].Value = parent.defChargeAccountFID;
            row[TzIsDefaultFilter.IsDefaultDiscountAccountFID].Value = parent.defDiscountAccountFID;
            row[TzIsDefaultFilter.IsDefaultAccrualAccountFID].Value = parent.defAccrualAccountFID;
            row[TzIsDefaultFilter.IsDefaultDeferralAccountFID].Value = parent.defDeferralAccountFID;
            row[TzIsDefaultFilter.IsDefaultRepLanguageFID].Value = parent.defRepLanguageFID;

            row[TzIsDefaultFilter.IsDefaultPartyNumber].Value = parent.currPartyNum;
            row[TzIsDefaultFilter.IsDefaultPurchaseInvoiceNumber].Value = parent.currPurchaseInvoiceNum;
            row[TzIsDefaultFilter.IsDefaultSalesInvoiceNumber].Value = parent.currSalesInvoiceNum;
            row[TzIsDefaultFilter.IsDefaultPurchaseInvoiceFreeNumber].Value = parent.currPurchaseInvoiceFreeNum;
            row[TzIsDefaultFilter.IsDefaultSalesInvoiceFreeNumber].Value = parent.currSalesInvoiceFreeNum;
            row[TzIsDefaultFilter.IsDefaultReminderNumber].Value = parent.currReminderNum;
        }

        /// <summary>
        /// A new client's default accounts, imported before the accounts with their source IDs,
        /// by the accounts' new IDs (called by the account import); an account not imported stays.
        /// </summary>
        internal TzCommandError FixAccounts()
        {
            TzDataTable companySettings = null;
            TzCommandError error = parent.FindData(ref companySettings, TableEnum, enumClientFID, null);
            // With no settings row, or more than one, nothing is remapped and `FindData`'s result
            // is returned, which is `NoError` when only the row count failed.
            if (error != TzCommandError.NoError || companySettings.Rows.Count != 1) return error;
            dbm.Table = TableEnum;
            // The update filter starts empty and gains only the columns whose account was found,
            // so unmapped columns keep their stored IDs.
            dbm.UpdFlt = dbm.UpdFlt.Empty;
            bool mapped = false;
            // Thirteen account columns are remapped; the bank account column is not among them.
            foreach (TzIsDefaultFilter column in new[] { TzIsDefaultFilter.IsDefaultPurchaseAccountFID, TzIsDefaultFilter.IsDefaultDebtorAccountFID, TzIsDefaultFilter.IsDefaultCreditorAccountFID,
                TzIsDefaultFilter.IsDefaultDebtorDiscountAccountFID, TzIsDefaultFilter.IsDefaultCreditorDiscountAccountFID, TzIsDefaultFilter.IsDefaultDebtorWriteOffAccountFID,
                TzIsDefaultFilter.IsDefaultCreditorWriteOffAccountFID, TzIsDefaultFilter.IsDefaultRoundDifferenceAccountFID, TzIsDefaultFilter.IsDefaultShippingAccountFID,
                TzIsDefaultFilter.IsDefaultChargeAccountFID, TzIsDefaultFilter.IsDefaultDiscountAccountFID, TzIsDefaultFilter.IsDefaultAccrualAccountFID, TzIsDefaultFilter.IsDefaultDeferralAccountFID })
            {
                int newID = -1;
                // The stored ID is looked up in the Account import map; e.g. a stored debtor
                // account 40 imported as 112 sets that column to 112 and adds it to the filter.
                if (parent.FindID(TzTable.Account, companySettings.Rows[0][column].IntValue, ref newID))
                {
                    dbm.DataRow[column].Value = newID;
                    dbm.UpdFlt |= column;
                    mapped = true;
                }
            }
            // If no column mapped, no update is issued and `NoError` is returned.
            if (!mapped) return error;
            // The update targets the settings row by its primary key.
            dbm.Criteria.Add(pKeyEnum, TzSQLOperator.Equal, companySettings.Rows[0].ID, true);
            return dbm.dbUpdate();
        }

        internal TzCommandError GetDefaults()
        {
            TzCommandError error = TzCommandError.NoError;

            // With client ID -1 there is no stored row to read, so `parent`'s defaults are left
            // untouched and `NoError` is returned.
            if (parent.clientID != -1)
            {
                dbm.Table = TableEnum;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(enumClientFID, TzSQLOperator.IsEqual, parent.clientID, true);
                TzDataTable dt = null;
                error = dbm.dbSelect(out dt);
                if (error != TzCommandError.NoError) return error;
                // Anything other than exactly one settings row for the client is reported as a
                // processing error, before `parent` is changed.
                if (dt.Rows.Count != 1) return TzCommandError.ProcessingError;
                GetValues(dt.Rows[0]);
            }

            return error;
        }

    }



}
