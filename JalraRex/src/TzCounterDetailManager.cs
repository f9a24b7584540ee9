/*
 * Imports counter detail rows with bulk insert, remapping their account and counterpart references
 * to target chart of accounts entries before each row is accepted. After import, PostImport takes
 * each of the client's category 3 accounts and walks level by level through the counter details
 * reached from it, following each detail's coaTreeViewFID column to the next level. Any detail
 * that leads back to the starting account is deleted, and CVMissingDetailAccounts is logged for
 * that account.
 */
using System;
using System.Collections;
using System.Data;
using IxtaVik;

namespace JalraRex {
    class TzCounterDetailManager : TzTableManager {
        internal override TzTable TableEnum { get { return TzTable.CounterDetail; } }

        internal override void Init() {
            base.Init();
            bulkInsert = true;
        }

        /// <summary>
        /// Either reference missing from the COATreeView mapping rejects the row with its own error
        /// code; the account is checked first, so a row failing both reports only the account.
        /// </summary>
        internal override TzCommandError OnCheckRow(TzDataRow row) {
            int accountFID = row[TzCounterDetailFilter.AccountingFID].IntValue;
            int targetID = -1;
            if(parent.FindID(TzTable.COATreeView, accountFID, ref targetID)) {
                row[TzCounterDetailFilter.AccountingFID].Value = targetID;
            } else {
                return TzCommandError.CVInvalidChartOfAccountBalanceFID;
            }

            int counterpartFID = row[TzCounterDetailFilter.CounterpartFID].IntValue;
            int targetCounterpartFID = -1;
            if(parent.FindID(TzTable.COATreeView, counterpartFID, ref targetCounterpartFID)) {
                row[TzCounterDetailFilter.CounterpartFID].Value = targetCounterpartFID;
            } else {
                return TzCommandError.CVInvalidChartOfAccountBalanceCounterpartFID;
            }

            return base.OnCheckRow(row);
        } 

        internal override TzCommandError PostImport() {
            TzDataTable dt = null;
            dbm.Table = TzTable.COATreeView;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzCOATreeViewFilter.COTACOTACategory, TzSQLOperator.equal, 3, true);
            dbm.Criteria.Add(TzCOATreeViewFrnFilter.COTAClientFID, TzSQLOperator.equal, parent.clientID, true);
            TzCommandError error = dbm.dbSelect(out dt);
            if(error != TzCommandError.None) {
                return error;
            }

            // Breadth-first walk from each account: list holds the current level's account IDs and
            // visited every ID already queued, so no account is queued twice for the same start.
            // Example: start 10, details give 11 and 12; from {11, 12} they give 10 and 11; the 10
            // detail is deleted and logged, 11 is skipped as visited, and with nothing new the
            // walk ends.
            foreach (TzDataRow row in dt.Rows) {
                System.Collections.IList list = new System.Collections.ArrayList();
                list.Add(row.ID);
                System.Collections.IList visited = new System.Collections.ArrayList();
                visited.Add(row.ID);

                bool goOn = true;
                // goOn stays true only while a level adds an account not yet visited, so a level
                // with nothing new stops the walk.
                while ((list.Count != 0) & goOn) {
                    goOn = false;
                    DataTable details = null;
                    dbm.Table = TzTable.CounterDetail;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.Criteria.Add(TzCounterDetailFilter.AccountingFID, TzSQLOperator.inList, list, true);
                    dbm.Criteria.Add(TzCounterDetailFrnFilter.COTACategory, TzSQLOperator.equal, (byte)3, true);
                    error = dbm.dbSelect(out details);
                    if(error != TzCommandError.None) {
                        return error;
                    }
                    list.Clear();
                    if(details != null && details.Rows.Count > 0) {
                        for(int i=0; i< details.Rows.Count; i++) {
                            DataRow drDetail = details.Rows[i];
                            // A detail whose coaTreeViewFID is the starting account closes a loop
                            // back to it; the account row is loaded only to go into the error
                            // item.
                            if((int)drDetail["coaTreeViewFID"] == row.ID) {
                                TzDataTable dtAccount = null;
                                dbm.Table = TzTable.COATreeView;
                                dbm.SelFlt = dbm.SelFlt.All;
                                dbm.Criteria.Add(TzCOATreeViewFilter.COTAID, TzSQLOperator.equal, (int)drDetail["coaTreeViewFID"], true);
                                error = dbm.dbSelect(out dtAccount);
                                if(error != TzCommandError.None) {
                                    return error;
                                }
                                // The error item is added directly to errProtocol, not through
                                // AddError.
                                errProtocol.Add(new TzErrorItem(TzCommandError.CVMissingDetailAccounts, dtAccount.Rows[0]));
                                dbm.Table = TzTable.CounterDetail;
                                dbm.Criteria.Add(TzCounterDetailFilter.CounterDetailID, TzSQLOperator.equal, (int)drDetail["counterDetID"], true);
                                error = dbm.dbDelete();
                                if(error != TzCommandError.None) {
                                    return error;
                                }
                                // The detail is also removed from the in-memory table, and i is
                                // stepped back so the row that moves into index i is not skipped.
                                details.Rows.RemoveAt(i);
                                i--;
                            } else if(!visited.Contains((int)drDetail["coaTreeViewFID"])) {
                                goOn = true;
                                list.Add((int)drDetail["coaTreeViewFID"]);
                                visited.Add((int)drDetail["coaTreeViewFID"]);
                            }
                        }
                    } else {
                        list.Clear();
                    }
                }
            }
            return base.PostImport();
        }
    }
}
