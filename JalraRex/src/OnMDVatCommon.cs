/*
 * Handles the server side of VAT periods and VAT codes for one connected client. Each handler is a
 * static method that takes the request context TZ_CI, checks and reads its input tables, queries
 * or changes the database, and adds result tables to the client's output. Every handler returns a
 * TzCommandError and stops at the first step that does not return Success. Inside a handler, one
 * TzDBManager is reused for several queries. Before each dbSelect, dbCount, dbInsert, dbUpdate or
 * dbDelete it is pointed at a table, and its column filters, criteria and order are set. The
 * period handlers also update the client cache and tell other connections of the same client or
 * user that global data changed.
 */
namespace JalraRex
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows.Forms;
    using TelbeNix;
    using JalraRex;
    using IxtaVik;

    /// <summary>
    /// Holds only the nested handler classes; the outer class has no members of its own.
    /// </summary>
    internal class OnMDVatCommon : SQLTransaction
    {
        /// <summary>
        /// Handlers for VAT periods. Apart from bllDeleteByDate, which takes client IDs from its
        /// input, they are scoped to the caller's client, TZ_CI.ClientID, or to its current period,
        /// TZ_CI.VatPeriodID.
        /// </summary>
        internal class OnMDVatPeriod : SQLTransaction
        {
            /// <summary>
            /// Collects everything an editor needs for one VAT period. It first picks the period:
            /// the requested ID, or the client's latest period when the ID is -1. Then it loads, in
            /// order, the client's VAT codes, the codes with their rates in that period, the
            /// account table, the period's groups, its group details, the group master list and the
            /// report entries. Every loaded table is added to TZ_CI's output.
            /// </summary>
            internal static TzCommandError bllWizard(TzNetClient TZ_CI, System.Data.DataSet ds_in, System.Data.DataSet ds_out)
            {
                System.Data.DataTable table;
                TzCommandError success = TzCommandError.Successful;
                TzTable vatPeriod = TzTable.VatPeriod;
                TzTableProvider.Instance.GetTableName(vatPeriod);

                // Checks the incoming VatPeriod table against an expected row count of 1 and the
                // ID column before Rows[0] is read below. Any non-success result goes straight
                // back to the caller.
                success = TzDataManager.CheckInputValues(TZ_CI, vatPeriod, 1, TzFilter.EmptyFilter | TzVATPeriodFilter.ID);
                if (success != TzCommandError.Success) {
                    return success;
                }

                System.Data.DataTable inTable = TZ_CI.GetDataTableIn(vatPeriod);

                // The requested period's key; -1 asks for no specific period.
                int filterValue = new TzDataRow(inTable.Rows[0]).PKey.IntValue;
                TzDBManager manager = new TzDBManager(TZ_CI, TzTable.VatPeriod);
                manager.SelFlt = manager.SelFlt.All;
                // Filter: Client
                manager.Criteria.Add(TzVATPeriodFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                // Filter: VatPeriod
                if (filterValue != -1) {
                    // Without this criterion every period of the client matches. The descending
                    // Accountancy order on the next line then puts the latest one first. Example:
                    // periods with Accountancy in months 1, 4 and 7 come back as 7, 4, 1, so
                    // Rows[0] is the month-7 period.
                    manager.Criteria.Add(TzVATPeriodFilter.ID, TzSQLOperator.Equal, filterValue, true);
                }
                manager.Order.Add(TzVATPeriodFilter.Accountancy, SortOrder.Descending);
                success = manager.dbSelect(out table);
                if (success != TzCommandError.Success) {
                    return success;
                }

                // Fallback when the client has no period, or the ID matches none: a blank
                // VatPeriod row with Accountancy set to DateTime.MinValue. That row's ID then
                // feeds the period-scoped queries below.
                TzDataRow row = new TzDataRow(TzTable.VatPeriod);
                row[TzVATPeriodFilter.Accountancy].Value = DateTime.MinValue;
                if (table.Rows.Count != 0) {
                    // Keeps only the first row, which is the requested period or the latest one.
                    row = new TzDataRow(table.Rows[0]);
                }
                TZ_CI.AddOutTable(row.ExportToDataTable(), null, true);

                System.Data.DataTable accountTable = null;

                // Second query on the same manager: all VAT codes of the client, with no period
                // criterion. Foreign columns add the deviating, tax and clearing account codes and
                // the quote.
                manager.Table = TzTable.VAT;
                manager.SelFlt = manager.SelFlt.All;
                manager.FrnFlt = manager.FrnFlt.Empty
                                        | TzVATFrnFilter.DeviatingAccountCode
                                        | TzVATFrnFilter.TaxAccountCode
                                        | TzVATFrnFilter.ClearingAccountCode
                                        | TzVATFrnFilter.Quote;
                // Filter: Client
                manager.Criteria.Add(TzVATFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                manager.Order.Add(TzVATFilter.Code);
                success = manager.dbSelect(out accountTable);
                if (success != TzCommandError.Success) {
                    return success;
                }

                // Gives this client-wide code list its own table name. That keeps it apart from
                // the period-scoped VAT table, rateInTable, which is added at the end.
                accountTable.TableName = "VATLast";

                TzDataTable rateInTable = null;
                manager.Table = TzTable.VAT;
                manager.SelFlt = manager.SelFlt.All;
                manager.FrnFlt = manager.FrnFlt.All;
                // Period-scoped VAT query. The VatPeriodFID foreign criterion ties the codes to
                // the chosen period's rates, and FrnFlt.All brings in all foreign columns.
                manager.Criteria.Add(TzVATFrnFilter.VatPeriodFID, TzSQLOperator.Equal, row.ID, true);
                manager.SetParam(TzFieldParam.Language, row.ID);
                manager.Order.Add(TzVATFilter.Code);
                success = manager.dbSelect(out rateInTable);
                if (success != TzCommandError.Success) {
                    return success;
                }

                System.Data.DataTable accountingTable = null;
                // The account table is loaded by OnAT.GetAccountTable rather than by this manager;
                // its result goes to output near the end.
                success = OnAT.GetAccountTable(TZ_CI, ref accountingTable, -1);
                if (success != TzCommandError.Success) {
                    return success;
                }

                TzDataTable groupInTable = null;
                manager.Table = TzTable.VatPeriodGroup;
                manager.SelFlt = manager.SelFlt.All;
                // Groups attached to the chosen period, sorted by their group code.
                manager.Criteria.Add(TzVATPeriodGroupFilter.VatPeriodFID, TzSQLOperator.Equal, row.ID, true);
                manager.Order.Add(TzVATPeriodGroupFrnFilter.GroupCode);
                success = manager.dbSelect(out groupInTable);
                if (success != TzCommandError.Success) {
                    return success;
                }

                TZ_CI.AddOutTable(groupInTable);

                TzDataTable groupDetailInTable = null;
                manager.Table = TzTable.VatGroupDetail;
                manager.SelFlt = manager.SelFlt.All;
                // Group details of the period, with the VAT description added as a foreign column.
                manager.FrnFlt = manager.FrnFlt.Empty | TzVATGroupDetailFrnFilter.VatDescription;
                manager.Criteria.Add(TzVATGroupDetailFrnFilter.VatPeriodID, TzSQLOperator.Equal, row.ID, true);
                success = manager.dbSelect(out groupDetailInTable);
                if (success != TzCommandError.Success) {
                    return success;
                }

                TZ_CI.AddOutTable(groupDetailInTable);

                TzDataTable groupMasterInTable = null;
                // Master list of VAT groups, sorted by code. No client or period criterion is
                // added in this step.
                manager.Table = TzTable.VatGroup;
                manager.SelFlt = manager.SelFlt.All;
                manager.Order.Add(TzVATGroupFilter.Code);
                success = manager.dbSelect(out groupMasterInTable);
                if (success != TzCommandError.Success) {
                    return success;
                }

                TZ_CI.AddOutTable(groupMasterInTable);

                TzDataTable reportInTable = null;
                manager.Table = TzTable.Report;
                manager.SelFlt = manager.SelFlt.All;
                manager.FrnFlt = manager.FrnFlt.Empty | TzReportFrnFilter.ReportName;
                // Reports are limited to the connection's report language (RepLanguageID) and to
                // the report type given on the next line. Only the ReportName foreign column is
                // added.
                manager.Criteria.Add(TzReportFrnFilter.LanguageFID, TzSQLOperator.Equal, TZ_CI.RepLanguageID, true);
                manager.Criteria.Add(TzReportFilter.ReportTypeFID, TzSQLOperator.Equal, 0x20, true); // VAT-Liste
                success = manager.dbSelect(out reportInTable);
                if (success != TzCommandError.Success) {
                    return success;
                }

                TZ_CI.AddOutTable(reportInTable);

                // Output order is the period row, groups, group details, group master, reports,
                // accounts, "VATLast", and finally the period's VAT codes with rates.
                TZ_CI.AddOutTable(accountingTable, null, true);
                TZ_CI.AddOutTable(accountTable, null, true);
                TZ_CI.AddOutTable(rateInTable);

                return success;
            }

            /// <summary>
            /// Saves a whole VAT period from four input tables: the period, its VAT codes, its
            /// groups and its group details. A new period (ID -1) is inserted first. New codes are
            /// inserted one by one so their IDs are known. Rates are rebuilt, groups no longer
            /// submitted are removed, and codes, rates, groups and the period are imported in one
            /// step. Last, the period's group details are replaced by resolving each submitted
            /// group code and VAT code to IDs.
            /// </summary>
            internal static TzCommandError bllSave(TzNetClient TZ_CI, System.Data.DataSet ds_in, System.Data.DataSet ds_out)
            {
                // The period input must be exactly one row carrying ID, Accountancy and
                // LinkVATReport.
                TzCommandError error = TzDataManager.CheckInputValues(TZ_CI, TzTable.VatPeriod, 1, TzFilter.EmptyFilter | TzVATPeriodFilter.ID | TzVATPeriodFilter.Accountancy | TzVATPeriodFilter.LinkVATReport);
                if (error != TzCommandError.Success) {
                    return error;
                }

                // The other three inputs are checked with -1 as the row count, unlike the
                // single-row period check, together with the columns each later step reads.
                error = TzDataManager.CheckInputValues(TZ_CI, TzTable.VAT, -1, TzFilter.EmptyFilter | TzVATFilter.Code | TzVATFilter.Description | TzVATFilter.AccountFID | TzVATFilter.ID | TzVATFrnFilter.IsInclusive | TzVATFrnFilter.IsInputTax | TzVATFrnFilter.Rate | TzVATFrnFilter.Quote);
                if (error != TzCommandError.Success) {
                    return error;
                }

                error = TzDataManager.CheckInputValues(TZ_CI, TzTable.VatPeriodGroup, -1, TzFilter.EmptyFilter | TzVATPeriodGroupFilter.GroupGUID | TzVATPeriodGroupFilter.Tax | TzVATPeriodGroupFrnFilter.GroupCode | TzVATPeriodGroupFrnFilter.GroupDescription);
                if (error != TzCommandError.Success) {
                    return error;
                }

                error = TzDataManager.CheckInputValues(TZ_CI, TzTable.VatGroupDetail, -1, TzFilter.EmptyFilter | TzVATGroupDetailFrnFilter.VatPeriodGroupCode | TzVATGroupDetailFrnFilter.VatCode);
                if (error != TzCommandError.Success) {
                    return error;
                }

                TzDataRow row = new TzDataRow(TZ_CI.GetDataTableIn(TzTable.VatPeriod).Rows[0]);
                TzDataTable VATTable = new TzDataTable(TZ_CI.GetDataTableIn(TzTable.VAT));
                TzDataTable groupTable = new TzDataTable(TZ_CI.GetDataTableIn(TzTable.VatPeriodGroup));
                TzDataTable groupDetailTable = new TzDataTable(TZ_CI.GetDataTableIn(TzTable.VatGroupDetail));
                TzDBManager manager = new TzDBManager(TZ_CI, false);
                TzDataTable newVatPeriodTable = null;
                // An ID of -1 marks a period that does not exist yet and must be inserted before
                // anything can be linked to it.
                if (row.ID == -1) {
                    int count = 0;
                    manager.Table = TzTable.VatPeriod;
                    manager.SelFlt = manager.SelFlt.All;
                    // Filter: Client
                    manager.Criteria.Add(TzVATPeriodFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                    // A new period must start after every existing period of the client. Example:
                    // existing periods start in months 1 and 7. A new one in month 7 or earlier
                    // gives count ≥ 1, so the method returns VatPeriodDateExists. A new one in
                    // month 10 gives count 0 and is inserted.
                    manager.Criteria.Add(TzVATPeriodFilter.Accountancy, TzSQLOperator.Bigger_Equal, row[TzVATPeriodFilter.Accountancy].DateValue, true);
                    error = manager.dbCount(out count);
                    if (error != TzCommandError.Success) {
                        return error;
                    }
                    if (count > 0) {
                        return TzCommandError.VatPeriodDateExists;
                    }
                    manager.Table = TzTable.VatPeriod;
                    manager.DataRow = row;
                    manager.SelFlt = manager.SelFlt.All;
                    // The client key is set on the manager's data row to the caller's client
                    // before the insert.
                    manager.DataRow[TzVATPeriodFilter.ClientFID].Value = TZ_CI.ClientID;
                    error = manager.dbInsert(out newVatPeriodTable);
                    if (error != TzCommandError.Success) {
                        return error;
                    }
                    // From here on, row comes from the insert result. Its ID is what the rate,
                    // group and detail rows below are linked to.
                    row = newVatPeriodTable.Rows[0];
                }
                TzDataTable table = new TzDataTable(TzTable.VAT);
                TzDataTable rateTable = new TzDataTable(TzTable.VATRate);
                List<int> vatIdList = new List<int>();
                // Each submitted code gets a rate row for this period. A code with ID -1 is also
                // inserted into VAT on the spot, so the rate row can refer to its new ID.
                foreach (TzDataRow vatRow in VATTable.Rows) {
                    // A code that is empty after trimming aborts the save with VatCodeNotValid.
                    if (vatRow[TzVATFilter.Code].StringTrimValue == string.Empty) {
                        return TzCommandError.VatCodeNotValid;
                    }
                    if (vatRow.ID == -1) {
                        int codeCount = 0;
                        manager.Table = TzTable.VAT;
                        manager.SelFlt = manager.SelFlt.All;
                        // Codes must be unique per client. An existing row with the same trimmed
                        // code makes the save return VatCodeExists.
                        manager.Criteria.Add(TzVATFilter.Code, TzSQLOperator.Equal, vatRow[TzVATFilter.Code].StringTrimValue, true);
                        manager.Criteria.Add(TzVATFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                        error = manager.dbCount(out codeCount);
                        if (error != TzCommandError.Success) {
                            return error;
                        }
                        if (codeCount > 0) {
                            return TzCommandError.VatCodeExists;
                        }
                        TzDataTable insertedVat = null;
                        manager.DataRow = vatRow;
                        manager.SelFlt = manager.SelFlt.All;
                        manager.DataRow[TzVATFilter.ClientFID].Value = TZ_CI.ClientID;
                        error = manager.dbInsert(out insertedVat);
                        if (error != TzCommandError.Success) {
                            return error;
                        }
                        // Writes the inserted code's ID back into the submitted row. VATTable,
                        // which is later exported for the import, then carries real IDs instead of
                        // -1.
                        vatRow.ID = insertedVat.Rows[0].ID;
                    }

                    vatIdList.Add(vatRow.ID);
                    table.Rows.Add(vatRow.Clone() as TzDataRow);
                    TzDataRow vatRateRow = rateTable.NewRow();
                    rateTable.Rows.Add(vatRateRow);
                    // Maps the submitted fields onto the rate row: Rate to Rate, IsInclusive to
                    // Rate1, IsInputTax to Rate2 and Quote to Rate3. VatFID and VatPeriodFID link
                    // the rate to the code and the period.
                    vatRateRow[TzVATRateFilter.VatFID].Value = vatRow.ID;
                    vatRateRow[TzVATRateFilter.VatPeriodFID].Value = row.ID;
                    vatRateRow[TzVATRateFilter.Rate].Value = vatRow[TzVATFrnFilter.Rate].Value;
                    vatRateRow[TzVATRateFilter.Rate1].Value = vatRow[TzVATFrnFilter.IsInclusive].Value;
                    vatRateRow[TzVATRateFilter.Rate2].Value = vatRow[TzVATFrnFilter.IsInputTax].Value;
                    vatRateRow[TzVATRateFilter.Rate3].Value = vatRow[TzVATFrnFilter.Quote].Value;
                }

                // validation of groupDetail versus group
                int cnt = 0;
                // Counts group details of this period that refer to a code outside the submitted
                // list. Example: submitted IDs {4, 7} and a detail pointing at code 9 give cnt =
                // 1, so the save returns VatCodeInUse. When no codes are submitted the NotIn
                // criterion is skipped, so any detail of the period counts.
                manager.Table = TzTable.VatGroupDetail;
                manager.SelFlt = manager.SelFlt.All;
                manager.Criteria.Add(TzVATGroupDetailFrnFilter.VatPeriodID, TzSQLOperator.Equal, row.ID, true);
                if (vatIdList.Count > 0) {
                    manager.Criteria.Add(TzVATGroupDetailFilter.VatFID, TzSQLOperator.NotIn, vatIdList, true);
                }
                error = manager.dbCount(out cnt);
                if (error != TzCommandError.Success) {
                    return error;
                }
                if (cnt > 0) {
                    return TzCommandError.VatCodeInUse;
                }

                // delete obsolete vatrates
                manager.Table = TzTable.VATRate;
                // All rate rows of the period are deleted. The import below re-adds the full set
                // built in rateTable.
                manager.Criteria.Add(TzVATRateFilter.VatPeriodFID, TzSQLOperator.Equal, row.ID, true);
                manager.dbDelete(); // delete must not fail if row does not exist

                if (error != TzCommandError.Success) {
                    return error;
                }

                TzDataTable groupMasterTable = new TzDataTable(TzTable.VatGroup);
                TzDataTable groupInTable = new TzDataTable(TzTable.VatPeriodGroup);
                List<Guid> groupGuidList = new List<Guid>();
                // Builds one period-group row per submitted group. A group is added to the
                // VatGroup master list only when its GUID is still empty.
                foreach (TzDataRow groupRow in groupTable.Rows) {

                    // An empty GUID marks a group not yet in the master list. Its code must not
                    // already appear there, otherwise the save returns GroupCodeNotUnique. It then
                    // gets a fresh GUID and a master row with its code and description.
                    if (groupRow[TzVATPeriodGroupFilter.GroupGUID].GuidValue == Guid.Empty) {
                        TzDataTable sameCodeGroups = null;

                        manager.Table = TzTable.VatGroup;
                        manager.SelFlt = manager.SelFlt.Empty | TzVATGroupFilter.GroupGUID;
                        manager.Criteria.Add(TzVATGroupFilter.Code, TzSQLOperator.Equal, groupRow[TzVATPeriodGroupFrnFilter.GroupCode].Value, true);
                        error = manager.dbSelect(out sameCodeGroups);
                        if (error != TzCommandError.Success) {
                            return error;
                        }
                        if (sameCodeGroups.Rows.Count > 0) {
                            return TzCommandError.GroupCodeNotUnique;
                        }
                        groupRow[TzVATPeriodGroupFilter.GroupGUID].Value = Guid.NewGuid();

                        TzDataRow groupMasterRow = groupMasterTable.NewRow();
                        groupMasterRow[TzVATGroupFilter.Code].Value = groupRow[TzVATPeriodGroupFrnFilter.GroupCode].Value;
                        groupMasterRow[TzVATGroupFilter.Description].Value = groupRow[TzVATPeriodGroupFrnFilter.GroupDescription].Value;
                        groupMasterRow[TzVATGroupFilter.GroupGUID].Value = groupRow[TzVATPeriodGroupFilter.GroupGUID].Value;
                        groupMasterTable.Rows.Add(groupMasterRow);
                    }
                    // Every submitted group's GUID, new or old, is collected. The clean-up below
                    // keeps exactly these groups.
                    groupGuidList.Add(groupRow[TzVATPeriodGroupFilter.GroupGUID].GuidValue);
                    TzDataRow periodGroupRow = groupInTable.NewRow();
                    periodGroupRow[TzVATPeriodGroupFilter.GroupGUID].Value = groupRow[TzVATPeriodGroupFilter.GroupGUID].Value;
                    periodGroupRow[TzVATPeriodGroupFilter.VatPeriodFID].Value = row.ID;
                    periodGroupRow[TzVATPeriodGroupFilter.Tax].Value = groupRow[TzVATPeriodGroupFilter.Tax].Value;
                    groupInTable.Rows.Add(periodGroupRow);
                    TzDataTable existingPeriodGroups = null;

                    manager.Table = TzTable.VatPeriodGroup;
                    manager.SelFlt = manager.SelFlt.Empty | TzVATPeriodGroupFilter.ID;
                    manager.Criteria.Add(TzVATPeriodGroupFilter.VatPeriodFID, TzSQLOperator.Equal, row.ID, true);
                    manager.Criteria.Add(TzVATPeriodGroupFilter.GroupGUID, TzSQLOperator.Equal, groupRow[TzVATPeriodGroupFilter.GroupGUID].GuidValue, true);
                    // Looks up whether the period already has a group row with this GUID. If it
                    // does, that row's ID is reused as described in the comment below.
                    error = manager.dbSelect(out existingPeriodGroups);
                    if (error != TzCommandError.Success) {
                        return error;
                    }
                    if (existingPeriodGroups.Rows.Count > 0) {
                        periodGroupRow.ID = existingPeriodGroups.Rows[0].ID;
                        // mark new VatPerioGroup as existing -> will not be deleted below
                        // new tax-rates will be imported - existing deleted if necessary below
                    }
                }
                 // collect group from newVatPeriod
                manager.Table = TzTable.VatPeriodGroup; 
                // Finds the period's group rows whose GUID was not submitted and removes them
                // through TzRemover. Example: stored GUIDs {A, B, C} and submitted {A, C} remove
                // B. With no submitted groups the NotIn criterion is skipped, so every group of
                // the period is removed.
                TzDataTable synchroTable = null;
                manager.SelFlt = manager.SelFlt.Empty | TzVATPeriodGroupFilter.ID;
                manager.Criteria.Add(TzVATPeriodGroupFilter.VatPeriodFID, TzSQLOperator.Equal, row.ID, true);
                if (groupGuidList.Count != 0) {
                    manager.Criteria.Add(TzVATPeriodGroupFilter.GroupGUID, TzSQLOperator.NotIn, groupGuidList, true);
                }
                error = manager.dbSelect(out synchroTable);
                if (error != TzCommandError.Success) {
                    return error;
                }

                if (synchroTable.Rows.Count > 0) {
                    TzRemover remover = new TzRemover(synchroTable);
                    error = remover.Remove(TZ_CI, TZ_CI.ds_out);
                    if (error != TzCommandError.Success) {
                        return error;
                    }
                }

                // Gathers the codes, rates, new master groups, period groups and the period row
                // into one DataSet. A single Import with TzImportKind.Add then writes these five
                // tables.
                System.Data.DataSet dataset = new System.Data.DataSet();
                VATTable.ExportToDataSet(dataset);
                rateTable.ExportToDataSet(dataset);
                groupMasterTable.ExportToDataSet(dataset);
                groupInTable.ExportToDataSet(dataset);
                dataset.Tables.Add(row.ExportToDataTable());

                TzDataManager dataManager = new TzDataManager(TZ_CI, true);
                error = dataManager.Import(TzImportKind.Add, TzFilter.EmptyFilter | TzTable.VatPeriod | TzTable.VAT | TzTable.VATRate | TzTable.VatGroup | TzTable.VatPeriodGroup, dataset, false);
                if (error != TzCommandError.Success) {
                    return error;
                }

                // adds or updates vatPeriodGroupID(s) to VatGroupDetail
                TzDataTable groupTable2 = null;
                // Reads the period's groups with their group code, as they stand after the import.
                // Each detail row can then be resolved from its group code to a vatPeriodGroupID.
                manager.Table = TzTable.VatPeriodGroup;
                manager.SelFlt = manager.SelFlt.Empty | TzVATPeriodGroupFilter.ID;
                manager.FrnFlt = manager.FrnFlt.Empty | TzVATPeriodGroupFrnFilter.GroupCode;
                manager.Criteria.Add(TzVATPeriodGroupFilter.VatPeriodFID, TzSQLOperator.Equal, row.ID, true);

                error = manager.dbSelect(out groupTable2); 
                // table contains all native vatPeriodGroup
                // validates if every group of groupDetail is contained

                if (error != TzCommandError.Success) {
                    return error;
                }
                TzDataTable vatTable = null;
                // Reads the ID and code of each VAT code tied to this period, so detail rows can
                // be resolved from code to vatID.
                manager.Table = TzTable.VAT;
                manager.SelFlt = manager.SelFlt.Empty | TzVATFilter.ID | TzVATFilter.Code;
                manager.Criteria.Add(TzVATFrnFilter.VatPeriodFID, TzSQLOperator.Equal, row.ID, true);
                manager.SetParam(TzFieldParam.Language, row.ID);
                error = manager.dbSelect(out vatTable);
                // table contains all vat of this period
                if (error != TzCommandError.Success) {
                    return error;
                }

                // replace all VatGroupDetails of this vatPeriod
                manager.Table = TzTable.VatGroupDetail;
                // Every stored detail of the period is deleted. The loop below recreates them from
                // the submitted groupDetailTable.
                manager.Criteria.Add(TzVATGroupDetailFrnFilter.VatPeriodID, TzSQLOperator.Equal, row.ID, true);
                error = manager.dbDelete(); // delete must not fail if no object found :)
                if (error != TzCommandError.Success) {
                    return error;
                }

                foreach (TzDataRow groupDetailRow in groupDetailTable.Rows)
                {
                    // DataTable.Select uses a filter expression in which a quote inside a string
                    // literal must be doubled. For example, group code O'X becomes groupCode =
                    // 'O''X'. If several rows match, the first one is taken.
                    DataRow[] groupDt = groupTable2.Select("groupCode = '" + groupDetailRow[TzVATGroupDetailFrnFilter.VatPeriodGroupCode].StringTrimValue.Replace("'", "''") + "'");
                    if (groupDt.Length == 0)
                    {
                        // A detail whose group code is not among the period's groups stops the
                        // save with VatGroupCodeNotValid.
                        return TzCommandError.VatGroupCodeNotValid;
                    }
                    // The VAT code is resolved the same way against vatTable. An unknown code
                    // returns VatGroupVatCodeNotValid.
                    DataRow[] vatRows = vatTable.Select("code = '" + groupDetailRow[TzVATGroupDetailFrnFilter.VatCode].StringTrimValue.Replace("'", "''") + "'");
                    if (vatRows.Length == 0)
                    {
                        return TzCommandError.VatGroupVatCodeNotValid;
                    }
                    manager.Table = TzTable.VatGroupDetail;
                    // The manager's data row is reused on every pass. Both foreign keys are
                    // overwritten before each insert, taken from the looked-up vatPeriodGroupID
                    // and vatID columns.
                    manager.DataRow[TzVATGroupDetailFilter.VatPeriodGroupFID].Value = groupDt[0]["vatPeriodGroupID"];
                    manager.DataRow[TzVATGroupDetailFilter.VatFID].Value = vatRows[0]["vatID"];
                    error = manager.dbInsert();
                    if (error != TzCommandError.Success) {
                        return error;
                    }
                }

                TZ_CI.AddOutTable(newVatPeriodTable);
                // Every connection with the same client GUID receives SendGlobalClients from this
                // connection, including connections of other users.
                foreach (INetClient client in TZ_CI.Server.FindClientsByClientGUID(TZ_CI.ClientGUID)) {
                    client.SendGlobalClients(TZ_CI);
                }
                return error;
            }

            /// <summary>
            /// Deletes a VAT period, but only the client's latest one and never its only one. It
            /// then removes the period from the client cache and makes the previous period the
            /// global one. Last, it notifies every connection of the client.
            /// </summary>
            internal static TzCommandError bllDelete(TzNetClient TZ_CI)
            {
                TzCommandError success = TzCommandError.Success;
                TzTable vatPeriod = TzTable.VatPeriod;
                TzTableProvider.Instance.GetTableName(vatPeriod);

                success = TzDataManager.CheckInputValues(TZ_CI, vatPeriod, 1, TzFilter.EmptyFilter | TzVATPeriodFilter.ID);
                if (success != TzCommandError.Success) {
                    return success;
                }

                System.Data.DataTable inTable = TZ_CI.GetDataTableIn(vatPeriod);

                TzDataRow row = new TzDataRow(inTable.Rows[0]);
                int vatPeriodID = row.ID;

                TzDBManager manager = new TzDBManager(TZ_CI, TzTable.VatPeriod);
                manager.SelFlt = manager.SelFlt.Empty | TzVATPeriodFilter.ID;
                // Filter: Client
                manager.Criteria.Add(TzVATPeriodFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                // Sorts ascending by Accountancy, so the last row is the latest period.
                manager.Order.Add(TzVATPeriodFilter.Accountancy);

                TzDataTable periodTable = null;
                success = manager.dbSelect(out periodTable);
                if (success != TzCommandError.Success) {
                    return success;
                }

                int vatPeriodCnt = periodTable.Rows.Count;
                // Example: the client's periods in date order have IDs 3, 5 and 8. Deleting 8
                // passes. Deleting 5 fails because the last row is 8. A client with a single
                // period always fails with VatPeriodOrderErrorOnDelete.
                if ((vatPeriodCnt <= 1) || (periodTable.Rows[vatPeriodCnt - 1].ID != vatPeriodID))
                {
                    return TzCommandError.VatPeriodOrderErrorOnDelete;
                }

                // Removal works on the input table itself, whose single row carries the period ID.
                TzRemover remover = new TzRemover(inTable);
                success = remover.Remove(TZ_CI, TZ_CI.ds_out);
                if (success != TzCommandError.Success) {
                    return success;
                }
    
                ClientDataCache clientData = TZ_CI.sqlHelper.ClientCache.GetData(TZ_CI.ClientGUID);
                clientData.VATPeriods.Find(vp => vp.ID == vatPeriodID);
                // Drops the deleted ID from the cached VAT periods of the caller's client GUID.
                clientData.DeleteVATPeriods(new List<int> { vatPeriodID });


                // Rows[vatPeriodCnt - 2] is the period just before the deleted one in date order.
                // The check above ensures at least two rows, so this index is valid.
                vatPeriodID = periodTable.Rows[vatPeriodCnt - 2].ID;
                success = TZ_CI.SetGlobalVatPeriod(vatPeriodID, DateTime.MinValue);
                if (success != TzCommandError.Success) {
                    return success;
                }

                foreach (INetClient client in TZ_CI.Server.FindClientsByClientGUID(TZ_CI.ClientGUID)) {
                    client.SendGlobalClients(TZ_CI);
                }

                return success;
            }

            /// <summary>
            /// Deletes every period with Accountancy on or after a given date for a list of
            /// clients. User-client links that pointed at a deleted period are repointed to their
            /// locked client's latest remaining period, or to -1. Every affected user's connections
            /// are then notified. If no period matches, it returns Success without changing
            /// anything.
            /// </summary>
            internal static TzCommandError bllDeleteByDate(TzNetClient TZ_CI)
            {
                TzCommandError success = TzCommandError.Success;
                TzTable vatPeriod = TzTable.VatPeriod;
                TzTableProvider.Instance.GetTableName(vatPeriod);

                // Needs one period row carrying only the cut-off date, plus a client table of any
                // size with the client IDs.
                success = TzDataManager.CheckInputValues(TZ_CI, vatPeriod, 1, TzFilter.EmptyFilter | TzVATPeriodFilter.Accountancy);
                if (success != TzCommandError.Success) {
                    return success;
                }

                success = TzDataManager.CheckInputValues(TZ_CI, TzTable.Client, -1, TzFilter.EmptyFilter | TzClientFilter.ID);
                if (success != TzCommandError.Success) {
                    return success;
                }

                System.Data.DataTable inTable = TZ_CI.GetDataTableIn(vatPeriod);
                System.Data.DataTable inClientTable = TZ_CI.GetDataTableIn(TzTable.Client);
       
                TzDataRow row = new TzDataRow(inTable.Rows[0]);
                DateTime filterDate = row[TzVATPeriodFilter.Accountancy].DateValue;
    
                TzDBManager manager = new TzDBManager(TZ_CI, TzTable.VatPeriod);
                manager.SelFlt = manager.SelFlt.Empty | TzVATPeriodFilter.ID | TzVATPeriodFilter.ClientFID;
                // Filter: Client
                manager.Criteria.Add(TzVATPeriodFilter.ClientFID, TzSQLOperator.In, SQLTransaction.TableColumnToArray(inClientTable, TzClientFilter.ID), true);
                manager.Criteria.Add(TzVATPeriodFilter.Accountancy, TzSQLOperator.Bigger_Equal, filterDate, true);
                manager.Order.Add(TzVATPeriodFilter.Accountancy);

                System.Data.DataTable periodTable = null; // List of Periods to delete
                success = manager.dbSelect(out periodTable);
                if (success != TzCommandError.Success) {
                    return success;
                }

                int vatPeriodCnt = periodTable.Rows.Count;
 
                // get all user <-> client tables
                manager.Table = TzTable.UserClient;
                manager.SelFlt = manager.SelFlt.All;
                // User-client links that point at one of the selected periods. They are read while
                // those period rows still exist and are repointed after the removal.
                manager.Criteria.Add(TzUserClientFilter.VatPeriodFID, TzSQLOperator.In, SQLTransaction.TableColumnToArray(periodTable, TzVATPeriodFilter.ID), true);
                TzDataTable allToDelUserClients = null;
                success = manager.dbSelect(out allToDelUserClients);
                if (success != TzCommandError.Success)
                {
                    return success;
                }

                // No matching period means there is nothing to remove or repoint.
                if (vatPeriodCnt == 0) {
                    return TzCommandError.Success;
                }

                //delete vatPeriods
                TzRemover remover = new TzRemover(periodTable);
                success = remover.Remove(TZ_CI, TZ_CI.ds_out);
                if (success != TzCommandError.Success) {
                    return success;
                }

                // test if we can delete the clients this user was locked to
                TzDataTable clientTable = null;
                List<int> vatPeriodIdsList = new List<int>();
                // The removed IDs, kept as a list for the cache update near the end.
                foreach (int id in SQLTransaction.TableColumnToArray(periodTable, TzVATPeriodFilter.ID))
                {
                    vatPeriodIdsList.Add(id);
                }
                manager.Table = TzTable.Client;
                manager.SelFlt = manager.SelFlt.All;
                // Loads the clients that owned removed periods, taken from the ClientFID column of
                // the selected periods.
                manager.Criteria.Add(TzClientFilter.ID, TzSQLOperator.In,
                    SQLTransaction.TableColumnToArray(periodTable, TzVATPeriodFilter.ClientFID), true);
                success = manager.dbSelect(out clientTable);
                if (success != TzCommandError.Success)
                {
                    return success;
                }
                foreach (TzDataRow clientRow in clientTable.Rows)
                {
                    manager.Table = TzTable.VatPeriod;
                    manager.SelFlt = manager.SelFlt.Empty | TzVATPeriodFilter.ID;
                    // Filter: Client
                    manager.Criteria.Add(TzVATPeriodFilter.ClientFID, TzSQLOperator.Equal, clientRow[TzClientFilter.ID].IntValue, true);
                    manager.Order.Add(TzVATPeriodFilter.Accountancy, SortOrder.Descending);

                    success = manager.dbSelect(out inTable);
                    if (success != TzCommandError.Success)
                    {
                        return success;
                    }
                    // This runs after the removal. A client whose every period started on or after
                    // the cut-off now has none, and the method returns NoVatPeriodFound.
                    if (inTable.Rows.Count == 0)
                    { // we cant delete the client, becaue no vatperiods are existing
                        return TzCommandError.NoVatPeriodFound;
                    }
                }

                // user <-> client table (Locked Client)
                foreach (TzDataRow tableRow in allToDelUserClients.Rows) {
                    manager.Table = TzTable.VatPeriod;
                    manager.SelFlt = manager.SelFlt.Empty | TzVATPeriodFilter.ID;
                     // The link's locked client is queried for its remaining periods, latest
                     // first.
                     manager.Criteria.Add(TzVATPeriodFilter.ClientFID, TzSQLOperator.Equal, tableRow[TzUserClientFilter.LockedClientID].IntValue, true);
                     manager.Order.Add(TzVATPeriodFilter.Accountancy, SortOrder.Descending);

                    success = manager.dbSelect(out inTable);
                    if (success != TzCommandError.Success) {
                        return success;
                    }

                    // Last datum finden
                    int vatPeriodID = -1;
                    if (inTable.Rows.Count > 0) {
                        // Rows[0] is the latest remaining period because of the descending order.
                        // When there is none, the link gets -1.
                        vatPeriodID = (int)inTable.Rows[0]["vatPeriodID"];
                    }

                    manager.Table = TzTable.UserClient;
                    // UpdFlt limits the update to the VatPeriodFID column of the one link matched
                    // by its ID.
                    manager.UpdFlt = manager.UpdFlt.Empty | TzUserClientFilter.VatPeriodFID;
                    manager.DataRow[TzUserClientFilter.VatPeriodFID].Value = vatPeriodID;
                    manager.Criteria.Add(TzUserClientFilter.ID, TzSQLOperator.Equal, tableRow.ID, true);
                    success = manager.dbUpdate();
                    if (success != TzCommandError.Success) {
                        return success;
                    }
                }

                // Send "ClientChanged" to all (User and Client)
                manager.Table = TzTable.UserClient;
                manager.SelFlt = manager.SelFlt.All;
                manager.FrnFlt = manager.FrnFlt.Empty | TzUserClientFrnFilter.UserCode;
                // Re-reads allToDelUserClients as every link locked to an affected client, now
                // with the user code. It no longer holds only links to removed periods. These
                // users are the ones notified below.
                manager.Criteria.Add(TzUserClientFilter.LockedClientID, TzSQLOperator.In, SQLTransaction.TableColumnToArray(periodTable, TzVATPeriodFilter.ClientFID), true);
                success = manager.dbSelect(out allToDelUserClients);
                if (success != TzCommandError.Success) {
                    return success;
                }

                // The removed IDs are dropped from the cached data of the caller's client GUID.
                TZ_CI.sqlHelper.ClientCache.GetData(TZ_CI.ClientGUID).DeleteVATPeriods(vatPeriodIdsList);
                foreach (TzDataRow userRow in allToDelUserClients.Rows) {
                    // Each affected user code is resolved to all its open connections, and each
                    // one receives SendGlobalClients.
                    foreach (INetClient client in TZ_CI.Server.FindAllClientsByUserID(userRow[TzUserClientFrnFilter.UserCode].StringTrimValue)) {
                        client.SendGlobalClients(TZ_CI);
                    }
                }

                return success;
            }

            /// <summary>
            /// Stores a report-link GUID on a VAT period. The target is the connection's current
            /// period, TZ_CI.VatPeriodID, not an ID from the input. UpdFlt limits the update to the
            /// LinkVATReport column.
            /// </summary>
            internal static TzCommandError bllLinkVATReport(TzNetClient TZ_CI)
            {
                TzCommandError success = TzCommandError.Success;
                TzTable vatPeriod = TzTable.VatPeriod;
                TzTableProvider.Instance.GetTableName(vatPeriod);

                success = TzDataManager.CheckInputValues(TZ_CI, vatPeriod, 1, TzFilter.EmptyFilter | TzVATPeriodFilter.LinkVATReport);
                if (success != TzCommandError.Success) {
                    return success;
                }

                TzDataRow inRow = new TzDataRow(TZ_CI.GetDataTableIn(vatPeriod).Rows[0]);
                // The GUID is read from the single checked input row and written as is; an empty
                // GUID is stored like any other.
                Guid linkGuid = inRow[TzVATPeriodFilter.LinkVATReport].GuidValue;

                TzDBManager manager = new TzDBManager(TZ_CI, TzTable.VatPeriod);
                manager.DataRow[TzVATPeriodFilter.LinkVATReport].Value = linkGuid;
                manager.UpdFlt = manager.UpdFlt.Empty | TzVATPeriodFilter.LinkVATReport;
                manager.Criteria.Add(TzVATPeriodFilter.ID, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);
                success = manager.dbUpdate();
                return success;
            }
        }

        /// <summary>
        /// Handlers for single VAT codes within the connection's current client and VAT period.
        /// </summary>
        internal class OnMDVat : SQLTransaction
        {
            /// <summary>
            /// Returns the client's VAT codes for the current period through the VAT data view. The
            /// view manager fills the query, then FillDBTable runs it.
            /// </summary>
            internal static TzCommandError bllGet(TzNetClient TZ_CI)
            {
                TzCommandError success = TzCommandError.Successful;
                TzDBManager dbManager = new TzDBManager(TZ_CI, TzTable.VAT);

                // filter: client
                dbManager.Criteria.Add(TzVATFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                // filter: vatPeriod
                dbManager.Criteria.Add(TzVATFrnFilter.VatPeriodFID, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);
                // The same language parameter is set here, in bllWizard and in OnMDVat.bllSave,
                // each time with the period ID as its value.
                dbManager.SetParam(TzFieldParam.Language, TZ_CI.VatPeriodID);

                TzDBDataViewManager viewManager = null;
                success = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.VATView, ref viewManager);
                if (success != TzCommandError.Success) {
                    return success;
                }
                // The column filters are assigned after FillDBManager, so they are the ones in
                // place when FillDBTable runs.
                viewManager.FillDBManager(dbManager, true);
                // The VAT view has no columns of its own: the codes with their rate in the period and their account's code.
                dbManager.SelFlt = dbManager.SelFlt.All ^ TzVATFilter.Rate;
                dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzVATFrnFilter.Rate | TzVATFrnFilter.AccountCode;

                DataTable outTable = null;
                success = viewManager.FillDBTable(dbManager, ref outTable);
                if (success != TzCommandError.Success) {
                    return success;
                }

                TZ_CI.AddOutTable(outTable, null, true);
                return success;
            } // bllGet

            internal static TzCommandError bllGetByClientID(TzNetClient TZ_CI)
            {
                // Requires one Client row with a clientGUID column of type System.Guid.
                TzCommandError success = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Client", 1, new object[] { "clientGUID", "System.Guid" });
                if (success != TzCommandError.Success) {
                    return success;
                }
                // The column is read as "clientGuid" while the check names "clientGUID". DataRow
                // lookup by name falls back to a case-insensitive match, so both refer to the same
                // column.
                Guid clientGuid = (Guid)TZ_CI.ds_in.Tables["Client"].Rows[0]["clientGuid"];
                var linkInfo = TZ_CI.sqlHelper.FindDB(clientGuid);
                // If no database is found for the GUID, the method returns Success with no output
                // table.
                if (linkInfo == null) {
                    return TzCommandError.Success;
                }
                
                // connect others service instances
                success = TZ_CI.sqlHelper.InitSQL(null, null, true, true, false, false, true, null, true, false, null, false, null);
                if (success != TzCommandError.Success) { 
                    return success;
                }

                TzDBManager manager = new TzDBManager(TZ_CI, false);
                manager.Table = TzTable.VAT;
                // Every VAT column except ClientFID, plus the inclusive, input-tax, account-code
                // and description foreign columns.
                manager.SelFlt = manager.SelFlt.All ^ TzVATFilter.ClientFID;
                manager.FrnFlt = manager.FrnFlt.Empty | TzVATFrnFilter.IsInclusive | TzVATFrnFilter.IsInputTax | TzVATFrnFilter.AccountCode | TzVATFrnFilter.Description;
                // The client's numeric ID is looked up in the client cache from the GUID and used
                // as the only criterion.
                manager.Criteria.Add(TzVATFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.sqlHelper.ClientCache.FindClient(clientGuid).ID, true);
                manager.Order.Add(TzVATFilter.Code);
                manager.Order.Add(TzVATFrnFilter.Description);
                System.Data.DataTable outTable = null;
                success = manager.dbSelect(out outTable);
                if (success != TzCommandError.Success) {
                    return success;
                }

                TZ_CI.AddOutTable(outTable, null, true);
                return success;
            } // bllGetByClientID

            // blattax vat
            internal static TzCommandError bllSave(TzNetClient TZ_CI)
            {
                // Saves one VAT code together with its rate in the connection's current period.
                // For a new code (vatID -1), a fresh rate row is built. For an existing code, the
                // single stored rate row of the period is loaded and its values are overwritten.
                // Both rows are imported together. The saved code is then read back with all
                // columns into ds_out.
                TzCommandError code = TzCommandError.Successful;
                System.Data.DataSet ds_in = TZ_CI.ds_in;
                System.Data.DataSet ds_out = TZ_CI.ds_out;
                TzDBManager manager = new TzDBManager(TZ_CI, false);
                string tableName = TzTableProvider.Instance.GetTableName(TzTable.VAT);

                // Grundsätzliche Datenintegrität prüfen (AIS-Check)
                if ((code = SQLTransaction.CheckOnInputValues(ds_in, tableName, 1, new object[] {
                    "vatID", "System.Int32",
                    "vatPeriodFID", "System.Int32",
                    "code", "System.String", 22, 1,
                    "description", "System.String", 80,
                    "accountFID", "System.Int32",
                    "isInclusive", "System.Boolean",
                    "isInputTax", "System.Boolean",
                    "rate", "System.Decimal",
                    "quote", "System.Decimal"
                })) != TzCommandError.Success)
                {
                    return code;
                }

                // Only the first input row is used, as the check requires exactly one.
                TzDataTable vatTable = new TzDataTable(TzTable.VAT, ds_in);
                TzDataRow VATRow = vatTable.Rows[0];
                TzDataRow rateRow = null;

                int vatID = VATRow.ID;
                int vatPeriodID = TZ_CI.VatPeriodID;

                if (vatID == -1)
                {
                    VATRow.ID = 0; // necessary because of AIS check which causes an exception
                    rateRow = new TzDataRow(TzTable.VATRate);
                    rateRow[TzVATRateFilter.Rate].Value = VATRow[TzVATFrnFilter.Rate].Value;
                    rateRow[TzVATRateFilter.Rate1].Value = VATRow[TzVATFrnFilter.IsInclusive].Value;
                    rateRow[TzVATRateFilter.Rate2].Value = VATRow[TzVATFrnFilter.IsInputTax].Value;
                    rateRow[TzVATRateFilter.Rate3].Value = VATRow[TzVATFrnFilter.Quote].Value;
                    // For a new code the rate's VatFID is the 0 set just above, not a stored VAT
                    // ID; the import receives it in that form.
                    rateRow[TzVATRateFilter.VatFID].Value = VATRow.ID;
                    rateRow[TzVATRateFilter.VatPeriodFID].Value = vatPeriodID;
                }
                else 
                {
                    manager.Table = TzTable.VATRate;
                    manager.SelFlt = manager.SelFlt.All;
                    manager.FrnFlt = manager.FrnFlt.Empty;
                    manager.Criteria.Add(TzVATRateFilter.VatFID, TzSQLOperator.Equal, vatID, true);
                    manager.Criteria.Add(TzVATRateFilter.VatPeriodFID, TzSQLOperator.Equal, vatPeriodID, true);

                    TzDataTable rateTable = null;
                    code = manager.dbSelect(out rateTable);
                    if (code != TzCommandError.Success) {
                        return code;
                    }

                    // An existing code must have exactly one rate row in the current period. Zero
                    // or several rows return VatRateInvalid before anything is written.
                    if (rateTable.Rows.Count != 1)
                    {
                        return TzCommandError.VatRateInvalid;
                    }
                    rateRow = rateTable.Rows[0];

                    // chaneg Value and not better row because vatid and vatperiodid stays the same in rateRow
                    rateRow[TzVATRateFilter.Rate].Value = VATRow[TzVATFrnFilter.Rate].Value;
                    rateRow[TzVATRateFilter.Rate1].Value = VATRow[TzVATFrnFilter.IsInclusive].Value;
                    rateRow[TzVATRateFilter.Rate2].Value = VATRow[TzVATFrnFilter.IsInputTax].Value;
                    rateRow[TzVATRateFilter.Rate3].Value = VATRow[TzVATFrnFilter.Quote].Value;
                }

                System.Data.DataSet clientDS = new System.Data.DataSet();
                clientDS.Tables.Add(VATRow.ExportToDataTable());
                clientDS.Tables.Add(rateRow.ExportToDataTable());

                TzDataManager dataManager = new TzDataManager(TZ_CI, true);
                code = dataManager.Import(TzImportKind.Add, TzFilter.EmptyFilter | TzTable.VAT | TzTable.VATRate, clientDS, false);
                if (code != TzCommandError.Success) {
                    return code;
                }

                // For both new and existing codes, the VAT ID to read back is taken from the VAT
                // manager's LastID after the import.
                vatID = ((TzVATManager)dataManager.GetManager(TzTable.VAT)).LastID;

                System.Data.DataTable outTable = null;
                manager.Table = TzTable.VAT;
                manager.SelFlt = manager.SelFlt.All;
                manager.FrnFlt = manager.FrnFlt.All;
                // Filter: primary key
                manager.Criteria.Add(TzVATFilter.ID, TzSQLOperator.Equal, vatID, true);
                // Filter: vatPeriod
                manager.Criteria.Add(TzVATFrnFilter.VatPeriodFID, TzSQLOperator.Equal, vatPeriodID, true);
                manager.SetParam(TzFieldParam.Language, vatPeriodID);

                code = manager.dbSelect(out outTable);
                if (code != TzCommandError.Success) {
                    return code;
                }
                // The result is added to ds_out directly rather than through AddOutTable.
                ds_out.Tables.Add(outTable);
                return code;
            } // bllSave

            /// <summary>
            /// Removes every row of the input VAT table through TzRemover. On success, a copy of
            /// that same input table is returned in ds_out as confirmation.
            /// </summary>
            internal static TzCommandError bllDelete(TzNetClient TZ_CI)
            {
                TzCommandError code = TzCommandError.Successful;

                System.Data.DataSet ds_in = TZ_CI.ds_in;
                System.Data.DataSet ds_out = TZ_CI.ds_out;

                string tableName = TzTableProvider.Instance.GetTableName(TzTable.VAT);
                System.Data.DataTable table = ds_in.Tables[tableName];

                // remove vat 
                code = new TzRemover(table).Remove(TZ_CI, TZ_CI.ds_out);
                if (code != TzCommandError.Success) {
                    return code;
                }

                ds_out.Tables.Add(table.Copy());
                return TzCommandError.Success;
            } // bllDelete

            /// <summary>
            /// Checks the client's VAT-related data by a round trip. VAT periods, VAT codes,
            /// accounts, cost centers, currencies, client settings, account groups and account
            /// types are exported into a temporary DataSet, which is imported straight back with
            /// the same table filter.
            /// </summary>
            internal static TzCommandError bllVATVerify(TzNetClient TZ_CI)
            {
                TzCommandError ok = TzCommandError.Success;
                // export 
                TzExportSettings ES = new TzExportSettings();
                ES.ExportKind = TzExportKind.Add;
                ES.TableFilter = TzFilter.EmptyFilter | TzTable.VatPeriod | TzTable.VAT |
                                  TzTable.Account | TzTable.CostCenter |
                                  TzTable.Currency | TzTable.ClientSetting | TzTable.AccountGroup | TzTable.AccountType;
                ES.SystemDataState = CheckState.Unchecked;
                TzDataManager Manager = new TzDataManager(TZ_CI, false);
                // Validation is off and errors cancel the run. The first failing export or import
                // result is returned, and the using block disposes the DataSet either way.
                Manager.withValidation = false;
                Manager.clientID = TZ_CI.ClientID;
                Manager.systemDataState = CheckState.Unchecked;
                Manager.errHandling = TzDataManager.ErrorHandling.Cancel;
                using (System.Data.DataSet clientDataSet = new System.Data.DataSet()) {
                    // export VAT to clientDataSet
                    ok = Manager.Export(ES, clientDataSet);
                    if (ok != TzCommandError.Success) {
                        return ok;
                    }

                    // import clientDataSet to local data
                    ok = Manager.Import(TzImportKind.Add, ES.TableFilter, clientDataSet, false);
                    if (ok != TzCommandError.Success) {
                        return ok;
                    }
                } // using (System.Data.DataSet ClientDataSet = new System.Data.DataSet())
                return ok;
            }
        }

        internal class OnMDVatGroupDetail : SQLTransaction
        {
        }
    }
}
