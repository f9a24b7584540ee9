/*
 * Per-table managers that plug into the TzTableManager import and export pipeline, each tying one
 * TzTable to overrides of the base hooks. During import, OnCheckRow rewrites a row's foreign keys
 * from source IDs to the IDs already assigned in the target through parent.FindID, and rejects the
 * row with a specific TzCommandError when a required reference has no mapping; -1 in an optional
 * key means no reference and is passed through unchanged. PreImport, Import and PostImport read
 * data held by other managers through parent.GetManager and write client defaults into tb_N0500,
 * so the tables they depend on must already be handled when those hooks run. Database work goes
 * through the shared dbm object, whose Table, filters and Criteria are set before each select,
 * update or delete. Export hooks only add criteria drawn from parent's export settings before
 * deferring to the base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Timers;

using DocuWare.Platform.ServerClient;
using Microsoft.SharePoint.Client;

using IxtaVik.IBAN;

using IxtaVik;

using combit.ListLabel21;


namespace JalraRex
{
    //K0484 TZuAccountArea
    internal class TzAccountAreaManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.tb_K0484; } }

        internal override void Init()
        {
            base.Init();
            bulkInsert = true;
        }

        /// <summary>
        /// Blocks a change to the e-banking flag of an account area while any tb_N0400 account
        /// still references it through actStdAccAreaFID; other updates go straight to the base. It
        /// first reads the stored flag for dbID, restricted to parent.clientID, compares it with
        /// the incoming row, and runs the second select only when the flag changes.
        /// </summary>
        internal override TzCommandError OnUpdateRow(object dbID, TzDataRow row)
        {
            TzCommandError error = TzCommandError.None;

            dbm.Table = TableEnum;
            // Only the e-banking column is needed from the stored row, so the select filter is
            // reset to that single field.
            dbm.SelFlt = dbm.SelFlt.Empty | TzAccountAreaFilter.areIsEBanking;
            dbm.Criteria.Add(TzAccountAreaFilter.areID, TzSQLOperator.opEqu, dbID);
            dbm.Criteria.Add(TzAccountAreaFilter.areClientFID, TzSQLOperator.opEqu, parent.clientID);
            TzDataTable selectTable = null;

            error = dbm.dbSelect(out selectTable);
            if (error != TzCommandError.None)
            {
                return error;
            }

            // Because the stored value is compared with the incoming one, writing the flag with
            // the value it already has never triggers the reference check.
            if (selectTable.Rows[0][TzAccountAreaFilter.areIsEBanking].BooleanValue != row[TzAccountAreaFilter.areIsEBanking].BooleanValue)
            {
                dbm.Table = TzTable.tb_N0400;
                dbm.SelFlt = dbm.SelFlt.Empty | TzAccountFilter.actID;
                dbm.Criteria.Add(TzAccountFrnFilter.actStdAccAreaFID, TzSQLOperator.opEqu, dbID);

                DataTable selectSuppAccAreaTable = null;

                error = dbm.dbSelect(out selectSuppAccAreaTable);
                if (error != TzCommandError.None)
                {
                    return error;
                }
                if (selectSuppAccAreaTable.Rows.Count > 0)
                {
                    // A single referencing account is enough to reject the whole update with
                    // DataAccessError, and base.OnUpdateRow is then not reached.
                    return TzCommandError.DataAccessError;
                }
            }

            return base.OnUpdateRow(dbID, row);
        }

        internal override TzCommandError Export()
        {
            return base.Export();
        }

        /// <summary>
        /// When the export filter names specific account area IDs, the export is narrowed to them
        /// with an IN criterion; an empty list leaves all areas in.
        /// </summary>
        internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
        {
            if (parent.exportDataFilter.AccountArea_IDs.Count > 0)
            {
                criteria.Add(TzAccountAreaFilter.areID, TzSQLOperator.opIn, parent.exportDataFilter.AccountArea_IDs);
            }
            return base.PrepareExportCriteria(criteria);
        }
    }

    //K0481 TzAssignment
    internal class TzAssignmentManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.tb_K0481; } }

        internal override void Init()
        {
            base.Init();
            bulkInsert = true;
        }

        /// <summary>
        /// Remaps the five foreign keys of an assignment in a fixed order and returns at the first
        /// one without a mapping, so the keys after it are left with their source values. The
        /// account key is always looked up, with no -1 exemption, while invoice, credit account,
        /// debit account and VAT key are skipped and kept as -1 when they hold -1.
        /// </summary>
        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            int accountID = row[TzAssignmentFilter.asgAccountFID].IntValue;
            int newAccountID = -1;

            if (parent.FindID(TzTable.tb_N0400, accountID, ref newAccountID))
            {
                row[TzAssignmentFilter.asgAccountFID].Value = newAccountID;
            }
            else
            {
                return TzCommandError.InvalidAccountID;
            }

            int invoiceID = row[TzAssignmentFilter.asgInvoiceFID].IntValue;

            if (invoiceID != -1)
            {
                int newInvoiceID = -1;

                if (parent.FindID(TzTable.tb_K0051, invoiceID, ref newInvoiceID))
                {
                    row[TzAssignmentFilter.asgInvoiceFID].Value = newInvoiceID;
                }
                else
                {
                    return TzCommandError.InvalidInvoiceID;
                }
            }

            int creditAccountID = row[TzAssignmentFilter.asgCreditAccFID].IntValue;

            if (creditAccountID != -1)
            {
                int newCreditAccountID = -1;

                // Credit and debit accounts both map through tb_V0066, not through the tb_N0400
                // accounts used for asgAccountFID.
                if (parent.FindID(TzTable.tb_V0066, creditAccountID, ref newCreditAccountID))
                {
                    row[TzAssignmentFilter.asgCreditAccFID].Value = newCreditAccountID;
                }
                else
                {
                    return TzCommandError.InvalidCreditAccountID;
                }
            }

            int debitAccountID = row[TzAssignmentFilter.asgDebitAccFID].IntValue;

            if (debitAccountID != -1)
            {
                int newDebitAccountID = -1;

                if (parent.FindID(TzTable.tb_V0066, debitAccountID, ref newDebitAccountID))
                {
                    row[TzAssignmentFilter.asgDebitAccFID].Value = newDebitAccountID;
                }
                else
                {
                    return TzCommandError.InvalidDebitAccountID;
                }
            }

            int vatKeyID = row[TzAssignmentFilter.asgVATKeyFID].IntValue;

            if (vatKeyID != -1)
            {
                int newVatKeyID = -1;

                if (parent.FindID(TzTable.tb_N0431, vatKeyID, ref newVatKeyID))
                {
                    row[TzAssignmentFilter.asgVATKeyFID].Value = newVatKeyID;
                }
                else
                {
                    return TzCommandError.InvalidVATKeyID;
                }
            }

            return base.OnCheckRow(row);
        }
    }

    //N0488 TzAutoText
    internal class TzAutoTextManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.tb_N0488; } }

        internal override void Init()
        {
            base.Init();
            bulkInsert = true;
        }
    }

    //N0426 TzBank
    internal class TzBankManager : TzTableManager
    {
        internal override TzTable TableEnum
        {
            get { return TzTable.tb_N0426; }
        }

        internal override void Init()
        {
            base.Init();
            isRemoveDuplicatedRows = true;
            bulkInsert = true;
        }

        /// <summary>
        /// Remaps the bank's country and checks its post number. A post number that is non-empty
        /// after trimming and not exactly 11 characters long is flagged unless the mapped country's
        /// cntKFZKZ, upper-cased, is "CH"; a 9-character number on a bank in any other country is
        /// flagged, while the same number on a CH bank passes. An unmapped country rejects the row
        /// in local mode; otherwise the country is cleared and only a warning is recorded.
        /// </summary>
        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            int countryID = row[TzBankFilter.bnkInvCountryFID].IntValue;

            if (countryID != -1)
            {
                int newCountryID = -1;

                if (parent.FindID(TzTable.tb_N0018, countryID, ref newCountryID))
                {
                    row[TzBankFilter.bnkInvCountryFID].Value = newCountryID;

                    if (row[TzBankFilter.bnkPostNo].StringTrimValue.Length > 0 && row[TzBankFilter.bnkPostNo].StringTrimValue.Length != 11)
                    {
                        // FindRow fetches the target country row by its new ID; a null result
                        // rejects the row as UnknownCountry even though FindID found a mapping.
                        TzDataRow newCountry = parent.FindRow(TzTable.tb_N0018, TzCountryFilter.cntID, newCountryID);

                        if (newCountry == null)
                        {
                            return TzCommandError.UnknownCountry;
                        }

                        if (newCountry[TzCountryFilter.cntKFZKZ].StringValue.ToUpper() != "CH")
                        {
                            // In local mode the warning code is returned directly, which stops the
                            // row instead of recording the warning and going on.
                            if (parent.IsLocal)
                            {
                                //Just show critical errors
                                return TzCommandError.BankPostNumberWarning;
                            }

                            // Outside local mode the warning is collected and the row continues;
                            // only a non-None result from AddError aborts it.
                            TzCommandError preError = AddError(new TzWarningItem(TzCommandError.BankPostNumberWarning, row));

                            if (preError != TzCommandError.None)
                            {
                                return preError;
                            }
                        }


                    }
                }
                else
                {
                    if (parent.IsLocal)
                    {
                        return TzCommandError.UnknownCountry;
                    }

                    //MANDAHOST
                    countryID = -1;
                    // Storing -1 keeps the bank without a country so the row can still be
                    // imported, and the warning records the dropped reference.
                    row[TzBankFilter.bnkInvCountryFID].Value = countryID;
                    TzCommandError preError = AddError(new TzWarningItem(TzCommandError.UnknownCountry, row));

                    if (preError != TzCommandError.None)
                    {
                        return preError;
                    }
                }
            }

            return base.OnCheckRow(row);
        }
    }
    //K0427 TzBankAccount
    internal class TzBankAccountManager : TzTableManager
    {
        /// <summary>
        /// Maps the local note ID a bank account carried in the source to the bank account's new
        /// database ID; OnFixRow fills it and other code reads it through Accounts.
        /// </summary>
        private TzImportHashtable hash_Account;

        internal override TzTable TableEnum { get { return TzTable.tb_K0427; } }

        internal TzImportHashtable Accounts
        {
            get { return hash_Account; }
        }

        internal override void Init()
        {
            base.Init();
            hash_Account = new TzImportHashtable();
            isRemoveDuplicatedRows = true;
        }

        /// <summary>
        /// Normalises and checks the IBAN, then resolves the local note, bank and account
        /// references, returning the first error met.
        /// </summary>
        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            if (row[TzBankAccountFilter.accIBAN].StringTrimValue != String.Empty)
            {
                // The IBAN is upper-cased and stripped of every whitespace character before the
                // check, so a value typed in lower case with spaces between groups of four is
                // stored as one upper-case block.
                String iBAN = row[TzBankAccountFilter.accIBAN].StringTrimValue.ToUpper();
                iBAN = System.Text.RegularExpressions.Regex.Replace(iBAN, @"\s", "");
                row[TzBankAccountFilter.accIBAN].Value = iBAN;

                TzCommandError error = IBANNumber.CheckIBAN(row[TzBankAccountFilter.accIBAN].StringTrimValue);

                if (error != TzCommandError.None)
                {
                    return error;
                }
            }
            // In local mode the note reference is remapped directly against tb_K0401 and an
            // unknown note rejects the row.
            if (parent.IsLocal)
            {
                int localNoteID = row[TzBankAccountFilter.accLocalNoteFID].IntValue;

                if (localNoteID != -1)
                {
                    int newLocalNoteID = -1;

                    if (parent.FindID(TzTable.tb_K0401, localNoteID, ref newLocalNoteID))
                    {
                        row[TzBankAccountFilter.accLocalNoteFID].Value = newLocalNoteID;
                    }
                    else
                    {
                        return TzCommandError.UnknownLocalNote;
                    }
                }
            }
            else
            {
                //LocalNoteID is stored till the BankAccounts are imported to set sort number in K0401
                int parentLocalNoteID = row[TzBankAccountFilter.accLocalNoteFID].IntValue;

                // Only positive IDs are stashed in the fix tag; -1 and 0 are just cleared below.
                if (parentLocalNoteID > 0)
                {
                    AddFixTag(row, new FixTag() { intData1 = parentLocalNoteID }); //TPS-4207 05.03.2013
                }

                // The field is cleared in every non-local case, so the row is first stored without
                // a note and the link survives only through the fix tag.
                row[TzBankAccountFilter.accLocalNoteFID].Value = -1;
            }

            int bankID = row[TzBankAccountFilter.accBankFID].IntValue;

            if (bankID != -1)
            {
                int newBankID = -1;

                if (parent.FindID(TzTable.tb_N0426, bankID, ref newBankID))
                {
                    row[TzBankAccountFilter.accBankFID].Value = newBankID;
                }
                else
                {
                    return TzCommandError.UnknownBankAccount;
                }
            }

            int accountID = row[TzBankAccountFilter.accAccountFID].IntValue;

            if (accountID != -1)
            {
                int newAccountID = -1;

                if (parent.FindID(TzTable.tb_N0400, accountID, ref newAccountID))
                {
                    row[TzBankAccountFilter.accAccountFID].Value = newAccountID;
                }
                else
                {
                    return TzCommandError.UnknownAccount;
                }
            }

            return base.OnCheckRow(row);
        }

        /// <summary>
        /// Called with the tag stashed in OnCheckRow once the row has its database ID, pairing the
        /// source note ID held in intData1 with the new bank account ID.
        /// </summary>
        internal override void OnFixRow(FixTag tag)
        {
            hash_Account.Add(tag.intData1, tag.dbID);
        }
        /// <summary>
        /// When parent.isUpdateDefaults is set, writes the client's default bank account into
        /// tb_N0500 after the import; otherwise it does nothing and returns None.
        /// </summary>
        internal override TzCommandError PostImport()
        {
            TzCommandError error = TzCommandError.None;

            if (parent.isUpdateDefaults)
            {
                if (parent.defBankAccountFID == -1)
                {
                    // With no default set, the first value enumerated from hashIDs becomes the
                    // default and the loop stops after it; if hashIDs is empty the default stays
                    // -1.
                    foreach (int defaultBankAccFID in hashIDs.Values)
                    {
                        parent.defBankAccountFID = defaultBankAccFID;
                        break;
                    }
                }
                else
                {
                    int newDefBankAccFID = -1;

                    // An existing default holds a source ID, so it is translated to its new
                    // tb_K0427 ID; the result of FindID is not checked, and whatever
                    // newDefBankAccFID holds afterwards, -1 if left untouched, is written.
                    parent.FindID(TzTable.tb_K0427, parent.defBankAccountFID, ref newDefBankAccFID, true);
                    parent.defBankAccountFID = newDefBankAccFID;
                }

                // Only idfBankAccountFID is updated, on the tb_N0500 row of the current client.
                dbm.Table = TzTable.tb_N0500;
                dbm.DataRow[TzIsDefaultFilter.idfBankAccountFID].Value = parent.defBankAccountFID;
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzIsDefaultFilter.idfBankAccountFID;
                dbm.Criteria.Add(TzIsDefaultFilter.idfClientFID, TzSQLOperator.opEqu, parent.clientID);
                error = dbm.dbUpdate();

                return error;
            }

            return error;
        }
    }
    //K0429 TzBankConnectionSettings
    internal class TzBankConnectionSettingsManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.tb_K0429; } }

    }

    //K0482 TzBudget
    internal class TzBudgetManager : TzTableManager
    {
        /// <summary>
        /// Fiscal year rows obtained from the tb_K0474 manager in PreImport; PostImport walks them
        /// to link each fiscal year to a budget.
        /// </summary>
        DataTable dt_FiscalYears;

        internal override TzTable TableEnum { get { return TzTable.tb_K0482; } }

        internal override void Init()
        {
            base.Init();
            bulkInsert = true;
        }

        /// <summary>
        /// Runs the base PreImport first, then requires the fiscal year manager's data; without it
        /// the import stops with InvalidImportDataSource, which also gives PostImport a non-null
        /// table to loop over.
        /// </summary>
        internal override TzCommandError PreImport()
        {
            TzCommandError error = base.PreImport();

            if (error != TzCommandError.None)
            {
                return error;
            }

            TzTableManager tm = (TzTableManager)parent.GetManager(TzTable.tb_K0474);

            if (tm != null)
            {
                tm.GetData(ref dt_FiscalYears);
            }

            //Fiscal Years e.g. Gesch. Jahr 2010-05 instead of 2010 data
            if (dt_FiscalYears == null)
            {
                return TzCommandError.InvalidImportDataSource;
            }

            return error;
        }

        /// <summary>
        /// A budget whose fiscal year has no mapping is rejected, since every budget must belong to
        /// a target fiscal year.
        /// </summary>
        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            int fiscalYear = row[TzBudgetFilter.budFiscalYearFID].IntValue;
            int newFiscalYear = -1;

            if (parent.FindID(TzTable.tb_K0474, fiscalYear, ref newFiscalYear))
            {
                row[TzBudgetFilter.budFiscalYearFID].Value = newFiscalYear;
            }
            else
            {
                return TzCommandError.UnknownBudgetFiscalYear;
            }

            return base.OnCheckRow(row);
        }

        /// <summary>
        /// Writes parent.defBudgetPeriodFID as the client's default budget, then, for each fiscal
        /// year row, selects the budgets of that year and stores the first one's ID in the year's
        /// fyBudgetFID. A year with no budget gets -1, so it is reset rather than left pointing at
        /// an earlier ID. Any failing statement ends the loop and skips base.PostImport.
        /// </summary>
        internal override TzCommandError PostImport()
        {
            TzCommandError error = TzCommandError.None;
            dbm.Table = TzTable.tb_N0500;


            //Update Default BudgetID
            dbm.DataRow[TzIsDefaultFilter.idfBudgetFID].Value = parent.defBudgetPeriodFID;
            dbm.UpdFlt = dbm.UpdFlt.Empty | TzIsDefaultFilter.idfBudgetFID;
            dbm.Criteria.Add(TzIsDefaultFilter.idfClientFID, TzSQLOperator.opEqu, parent.clientID);

            error = dbm.dbUpdate();

            if (error != TzCommandError.None)
            {
                return error;
            }

            foreach (object fy in dt_FiscalYears.Rows)
            {
                TzDataRow fiscalYear = new TzDataRow(fy as DataRow);
                // The row's ID is used as is in the budget criteria and in the fiscal year update.
                int fyID = fiscalYear.ID;

                int budgetID = -1;

                //Get rowIndex for current BudgetID
                dbm.Table = TableEnum;
                dbm.SelFlt = dbm.SelFlt.Empty | TzBudgetFilter.budID;
                dbm.Criteria.Add(TzBudgetFilter.budFiscalYearFID, TzSQLOperator.opEqu, fyID);
                TzDataTable budget_DT = null;
                error = dbm.dbSelect(out budget_DT);
                if (error != TzCommandError.None)
                {
                    return error;
                }

                // With several budgets for one fiscal year, only the first returned row is linked.
                if (budget_DT.Rows.Count > 0)
                {
                    budgetID = budget_DT.Rows[0][TzBudgetFilter.budID].IntValue;
                }

                //Update K0474 with BudgetID
                dbm.Table = TzTable.tb_K0474;
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzFiscalYearFilter.fyBudgetFID;
                dbm.DataRow[TzFiscalYearFilter.fyBudgetFID].Value = budgetID;
                dbm.Criteria.Add(TzFiscalYearFilter.fyID, TzSQLOperator.opEqu, fyID);

                error = dbm.dbUpdate();

                if (error != TzCommandError.None)
                {
                    return error;
                }
            }
            return base.PostImport();
        }

        /// <summary>
        /// The two export kinds are tested separately: fiscal-year exports keep only budgets of
        /// parent.fiscalYearID, and Mandalink exports only those with budModDate up to
        /// parent.mandalinkDocDate.
        /// </summary>
        internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
        {
            if (parent.ExportKind == TzExportKind.ekFiscalYear)
            {
                criteria.Add(TzBudgetFilter.budFiscalYearFID, TzSQLOperator.opEqu, parent.fiscalYearID);
            }
            if (parent.ExportKind == TzExportKind.ekMandalink)
            {
                criteria.Add(TzBudgetFrnFilter.budModDate, TzSQLOperator.opLessEqu, parent.mandalinkDocDate);
            }
            return base.PrepareExportCriteria(criteria);
        }
    }

    //K0483 TzBudgetPeriod
    internal class TzBudgetPeriodManager : TzTableManager
    {
        DataTable dt_FiscalYears;
        DataTable dt_Budget;

        internal override TzTable TableEnum { get { return TzTable.tb_K0483; } }

        internal override void Init()
        {
            base.Init();
            bulkInsert = true;
            // The base coincidence check is switched off for budget periods, whose rows Import
            // rebuilds itself.
            checkCoincedence = false;
        }

        /// <summary>
        /// Loads the fiscal year and budget data from their managers; GetFiscalYear reads both
        /// tables, so a missing one stops the import here with InvalidImportDataSource.
        /// </summary>
        internal override TzCommandError PreImport()
        {
            TzCommandError error = base.PreImport();

            if (error != TzCommandError.None)
            {
                return error;
            }

            TzTableManager tm = (TzTableManager)parent.GetManager(TzTable.tb_K0474);

            if (tm != null)
            {
                tm.GetData(ref dt_FiscalYears);
            }

            //Fiscal Years e.g. Gesch. Jahr 2010-05 instead of 2010 data
            if (dt_FiscalYears == null)
            {
                return TzCommandError.InvalidImportDataSource;
            }

            tm = (TzTableManager)parent.GetManager(TzTable.tb_K0482);

            if (tm != null)
            {
                tm.GetData(ref dt_Budget);
            }

            if (dt_Budget == null)
            {
                return TzCommandError.InvalidImportDataSource;
            }

            return error;
        }

        //Creates monthly budgets-periods
        private void AddPeriod(DataView dvBudgetPeriod, TzDataRow drFiscalYear, TzDataRow drNewPeriod)
        {
            // Adjust dates to 1st of the month
            DateTime periodDate = GetBudgetPeriodDate(drNewPeriod[TzBudgetPeriodFilter.bprPeriodDate].DateValue);
            // Finds the rows in dvBudgetPeriod with the same budget, account and cost-center
            // template as drNewPeriod; the view must be sorted on exactly those three columns in
            // that order for FindRows to match. If none exist, a zero-amount row is made for every
            // month of the fiscal year, and then the month equal to the rounded period date
            // receives drNewPeriod's amount, replacing any earlier value.
            DataRow[] resultRows = dvBudgetPeriod.FindRows(new object[] { drNewPeriod[TzBudgetPeriodFilter.bprBudgetFID].IntValue, drNewPeriod[TzBudgetPeriodFilter.bprAccountFID].Value, drNewPeriod[TzBudgetPeriodFilter.bprCCTemplateFID].Value }).Select(x => x.Row).ToArray();
            // The amount is read before the loop below overwrites drNewPeriod's amount with 0.
            Decimal amount = drNewPeriod[TzBudgetPeriodFilter.bprAmount].DecimalValue;

            // No matches found for a period, so create 12 months
            if (resultRows.Length == 0)
            {
                DateTime fyStart = drFiscalYear[TzFiscalYearFilter.fyStart].DateValue;
                DateTime fyEnd = drFiscalYear[TzFiscalYearFilter.fyEnd].DateValue;

                List<DataRow> newRows = new List<DataRow>();
                // drNewPeriod itself serves as the template: its amount, ID and date are
                // overwritten for each month, so the caller's row no longer holds its own values
                // afterwards. A fiscal year starting on the 1st of month 5 and ending on the last
                // day of month 4 a year later yields twelve rows, each dated the 1st of its month.
                do
                {
                    drNewPeriod[TzBudgetPeriodFilter.bprAmount].Value = 0;
                    // ID -1 marks every generated row as new.
                    drNewPeriod[TzBudgetPeriodFilter.bprID].Value = -1;
                    drNewPeriod[TzBudgetPeriodFilter.bprPeriodDate].Value = new DateTime(fyStart.Year, fyStart.Month, 1);
                    newRows.Add(drNewPeriod.ExportToDataRow(dvBudgetPeriod.Table));
                    fyStart = fyStart.AddMonths(1);
                } while (fyStart < fyEnd);
                resultRows = newRows.ToArray();
            }

            // Update the correct month
            foreach (DataRow dr in resultRows)
            {
                // Rows are compared on their stored date, already the 1st of a month, against the
                // rounded periodDate; if no month matches, as for a date outside the fiscal year,
                // the amount is dropped without an error.
                TzDataRow tdr = new TzDataRow(dr);
                if (tdr[TzBudgetPeriodFilter.bprPeriodDate].DateValue == periodDate)
                {
                    // Only the first matching month is set, and the column is addressed by the
                    // name "amount".
                    dr["amount"] = amount;
                    return;
                }
            }
            return;
        }

        /// <summary>
        /// Rounds a date to the 1st of its month, or of the next month when the day lies past half
        /// the month's length in integer division. In a 30-day or 31-day month half is 15, so day
        /// 15 stays and day 16 moves on; in a 28-day month half is 14, so day 15 already moves to
        /// the next month.
        /// </summary>
        private DateTime GetBudgetPeriodDate(DateTime periodDate)
        {
            int day = periodDate.Day;
            periodDate = new DateTime(periodDate.Year, periodDate.Month, 1);
            if (day > DateTime.DaysInMonth(periodDate.Year, periodDate.Month) / 2)
            {
                periodDate = periodDate.AddMonths(1);
            }
            return periodDate;
        }

        /// <summary>
        /// Finds the budget row for budgetID in dt_Budget, then the fiscal year row its
        /// fiscalYearFID points to in dt_FiscalYears, returning UnknownBudgetPeriod or
        /// UnknownBudgetFiscalYear when a step finds nothing. Only the first match of each Select
        /// is used, and the filter strings name the columns budgetID and fiscalYearID directly.
        /// </summary>
        private TzCommandError GetFiscalYear(int budgetID, out TzDataRow drFiscalYear)
        {
            drFiscalYear = null;

            DataRow[] drs = dt_Budget.Select("budgetID = " + budgetID);
            if (drs.Length == 0)
            {
                return TzCommandError.UnknownBudgetPeriod;
            }

            DataRow[] drs2 = dt_FiscalYears.Select("fiscalYearID = " + drs[0]["fiscalYearFID"]);
            if (drs2.Length == 0)
            {
                return TzCommandError.UnknownBudgetFiscalYear;
            }

            drFiscalYear = new TzDataRow(drs2[0]);
            return TzCommandError.None;
        }


        /// <summary>
        /// Replaces a plain import of budget periods with a merge: for each budget the incoming
        /// rows touch, the stored periods are read and deleted from the database, spread into one
        /// row per fiscal-year month together with the incoming values in dt_Temp, and dt_Temp is
        /// then handed to base.Import in place of the incoming table. Incoming rows whose budget
        /// has no mapping are recorded as errors and skipped, while any other failure ends the
        /// whole import.
        /// </summary>
        internal override TzCommandError Import()
        {
            TzCommandError error = TzCommandError.None;
            // Serves as a set of new budget IDs already merged, so each budget is processed once
            // however many incoming rows reference it.
            Hashtable htFiscalLimits = new Hashtable();
            // need to filter on existing entries
            TzDataTable tzdt = new TzDataTable(TzTable.tb_K0483);
            DataTable dt_Temp = tzdt.Export(new TzFilter(typeof(TzBudgetPeriodFilter)).All);
            // dvAll views dt_Temp sorted on the three key columns AddPeriod searches by; rows
            // AddPeriod creates land in dt_Temp.
            DataView dvAll = new DataView(dt_Temp, "", "budgetFID ASC, accountFID ASC, costCenterFID ASC", DataViewRowState.CurrentRows);

            // Filter Data to be imported
            if (this.dt != null)
            {
                // Sorting on budgetFID lets FindRows fetch all incoming rows of one budget by
                // their source budget ID.
                DataView dvData = new DataView(this.dt, "", "budgetFID ASC", DataViewRowState.CurrentRows);

                foreach (DataRow drData in dt.Rows)
                {
                    TzDataRow tdr = new TzDataRow(drData);
                    int budgetFID = tdr[TzBudgetPeriodFilter.bprBudgetFID].IntValue;
                    int newBudgetID = -1;
                    if (!parent.FindID(TzTable.tb_K0482, budgetFID, ref newBudgetID))
                    {
                        AddError(new TzErrorItem(TzCommandError.UnknownBudgetPeriod, new TzDataRow(drData)));
                    }
                    else
                    {
                        if (!htFiscalLimits.ContainsKey(newBudgetID))
                        {
                            // Marked on first sight; later incoming rows of the same budget are
                            // already covered by the FindRows call below.
                            htFiscalLimits.Add(newBudgetID, newBudgetID);

                            TzDataRow drFiscalYear;
                            error = GetFiscalYear(newBudgetID, out drFiscalYear);
                            if (error != TzCommandError.None)
                            {
                                return error;
                            }

                            // Get all periods for this BudgetID
                            TzDataTable storedPeriods = null;
                            dbm.Table = TzTable.tb_K0483;
                            dbm.SelFlt = dbm.SelFlt.All;
                            dbm.Criteria.Add(TzBudgetPeriodFilter.bprBudgetFID, TzSQLOperator.opEqu, newBudgetID);
                            // Stored periods are read before the delete so their amounts survive
                            // in dt_Temp; swapping these two steps would lose them, as deleted
                            // rows come back only through base.Import.
                            error = dbm.dbSelect(out storedPeriods);
                            if (error != TzCommandError.None)
                            {
                                return error;
                            }

                            // Delete all periods for this BudgetID
                            dbm.Table = TzTable.tb_K0483;
                            dbm.Criteria.Add(TzBudgetPeriodFilter.bprBudgetFID, TzSQLOperator.opEqu, newBudgetID);
                            error = dbm.dbDelete();
                            if (error != TzCommandError.None)
                            {
                                return error;
                            }

                            // Add back the records, so they can broken down into a monthly entry
                            foreach (TzDataRow tzdr in storedPeriods.Rows)
                            {
                                // Stored rows already hold target IDs, so they go into AddPeriod
                                // without remapping and ahead of the incoming rows, which then
                                // override a stored month with the same key and date.
                                AddPeriod(dvAll, drFiscalYear, tzdr);
                            }

                            // Looked up by the source budgetFID, because dvData still holds the
                            // incoming, unmapped values.
                            var records = dvData.FindRows(budgetFID).Select(x => x.Row).ToArray();
                            foreach (DataRow drPeriod in records)
                            {
                                // A copy: AddPeriod sets its key to -1, which the incoming table holds once (its primary key).
                                TzDataRow tdr2 = new TzDataRow(drPeriod, true);
                                int oldAccountID = tdr2[TzBudgetPeriodFilter.bprAccountFID].IntValue;
                                int newAccountID = -1;
                                // An unmapped account ends the whole import instead of skipping
                                // the row.
                                if (!parent.FindID(TzTable.tb_N0400, oldAccountID, ref newAccountID))
                                {
                                    return TzCommandError.UnknownBudgetPeriodAccount;
                                }
                                int oldCCTemplateID = tdr2[TzBudgetPeriodFilter.bprCCTemplateFID].IntValue;
                                int newCCTemplateID = -1;
                                // -1 means no cost-center template. It is kept as -1, because
                                // newCCTemplateID starts at -1.
                                if (oldCCTemplateID != -1)
                                {
                                    if (!parent.FindID(TzTable.tb_N0420, oldCCTemplateID, ref newCCTemplateID))
                                    {
                                        return TzCommandError.UnknownBudgetCC;
                                    }
                                }
                                // All three key fields carry target IDs before AddPeriod, matching
                                // the stored rows already in dvAll.
                                tdr2[TzBudgetPeriodFilter.bprBudgetFID].Value = newBudgetID;
                                tdr2[TzBudgetPeriodFilter.bprAccountFID].Value = newAccountID;
                                tdr2[TzBudgetPeriodFilter.bprCCTemplateFID].Value = newCCTemplateID;
                                AddPeriod(dvAll, drFiscalYear, tdr2);
                            }
                        }
                    }
                }

                // Delete the temporary data table and add the combined updated
                this.DS_IN.Tables.Remove(this.TableName);
                // The incoming table is swapped for dt_Temp so base.Import works on the merged
                // rows; when dt is null this step is skipped and base.Import runs on unchanged
                // data.
                this.DS_IN.Tables.Add(dt_Temp);
            }


            return base.Import();
        }

        /// <summary>
        /// Narrows the export the same way as for budgets, through the period's fiscal year and
        /// modification date fields.
        /// </summary>
        internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
        {
            if (parent.ExportKind == TzExportKind.ekFiscalYear)
            {
                criteria.Add(TzBudgetPeriodFrnFilter.budFiscalYearFID, TzSQLOperator.opEqu, parent.fiscalYearID);
            }
            if (parent.ExportKind == TzExportKind.ekMandalink)
            {
                criteria.Add(TzBudgetPeriodFrnFilter.budModDate, TzSQLOperator.opLessEqu, parent.mandalinkDocDate);
            }
            return base.PrepareExportCriteria(criteria);
        }
    }
}
