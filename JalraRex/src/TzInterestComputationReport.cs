/*
 * Builds an interest computation report from a date range, an account choice (-1 for all) and a
 * flag for foreign-currency amounts. CreateFilter adds these four filter columns, and
 * GetDataMember reads them back. GetDataMember produces one "Account" row per account assigned to
 * an interest definition, with child "InterestPosting" rows. For each account it walks the
 * statement postings in date order and inserts zero-amount rows where an interest rate changes. It
 * keeps a running balance and, per row, computes the days to the next row on a 30-day-month count,
 * the applicable debit and credit rates, and a rounded product of balance, days and rate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using TelbeNix;
using IxtaVik;

namespace JalraRex
{

    /// <summary>
    /// CreateFilter and GetFilter run the base version first and return its error unchanged if it
    /// is not none.
    /// </summary>
    internal class TzInterestComputationReport : TzGLReport
    {
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError err = base.CreateFilter(TZ_CI);
            if (err != TzCommandError.none)
                return err;

            DateTime dateFrom = DateTime.Now, dateUntil = DateTime.Now;
            // --------------------------------------------------
            // Datum bestimmen
            //
            err = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
            if (err != TzCommandError.none)
                return err;

            // The columns are added to the filter table the base call produced; Rows[0] below
            // assumes that table already holds its row.
            m_reportFilter.Columns.Add("dateFrom", typeof(DateTime));
            m_reportFilter.Columns.Add("dateUntil", typeof(DateTime));
            m_reportFilter.Columns.Add("accountFID", typeof(int));
            m_reportFilter.Columns.Add("showFCAmount", typeof(bool));

            DataRow filterRow = m_reportFilter.Rows[0];

            // Defaultwerte festlegen
            filterRow["showFCAmount"] = false;

            // gefundene Datumswerte außen in Filter schreiben
            filterRow["dateFrom"] = dateFrom;
            filterRow["dateUntil"] = dateUntil;
            // -1 stands for every account: GetDataMember only narrows to one account when
            // accountFID differs from -1.
            filterRow["accountFID"] = -1;

            return TzCommandError.none;
        }

        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError err = base.GetFilter(TZ_CI, dtFilter);
            if (err != TzCommandError.none)
                return err;

            TzDBManager manager = new TzDBManager(TZ_CI);

            DataTable accounts = null;

            // Loads the client's accounts and passes them out with the filter; on a load error the
            // table is not added.
            err = OnAT.GetAccountTable(TZ_CI, ref accounts, -1);
            if (err != TzCommandError.none)
                return err;

            AddOutReportFilterTable(TZ_CI, accounts);
            return err;
        }

        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError err = TzCommandError.none;

            TzDBManager manager = new TzDBManager(TZ_CI);

            // The casts expect the values CreateFilter wrote; a DBNull cell would throw
            // InvalidCastException here.
            int accountFID = (int)FilterRow["accountFID"];
            DateTime dateFrom = (DateTime)FilterRow["dateFrom"];
            DateTime dateUntil = (DateTime)FilterRow["dateUntil"];
            bool showFCAmount = (bool)FilterRow["showFCAmount"];

            // Zinsen holen
            DataTable interest = null;
            // Interest definitions of the current client; each becomes one assignment group below.
            manager.Table = TzTable.Interest;
            manager.SelFlt = TzSelectionFilter.All;
            manager.Criteria.Add(TzInterestFilter.clientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            err = manager.dbSelect(out interest);
            if (err != TzCommandError.none)
                return err;


            // Rate rows per interest definition, each with a fromDate and a debit and credit rate.
            DataTable interestRateFrn = null;
            manager.Table = TzTable.InterestRateFrn;
            manager.SelFlt = TzSelectionFilter.All;
            manager.Criteria.Add(TzInterestRateFrnFilter.clientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            err = manager.dbSelect(out interestRateFrn);
            if (err != TzCommandError.none)
                return err;


            DataTable accounts = null;
            manager.Table = TzTable.Account;
            manager.SelFlt = TzSelectionFilter.All;
            // Currency is included so each account row can carry its currencyCode.
            manager.FrnFlt = TzFilter.EmptyFilter | TzAccountFrnFilter.Empty | TzAccountFrnFilter.Currency;
            manager.Criteria.Add(TzAccountFrnFilter.clientFID, TzSQLOperator.Equal, TZ_CI.ClientID);

            err = manager.dbSelect(out accounts);
            if (err != TzCommandError.none)
                return err;

            // Moves every rate start back one day in memory, so a rate from 1 March is dated 28
            // February (in a non-leap year). A posting on that day already gets the new rate,
            // because rates are matched further down by fromDate <= docDate.
            foreach (DataRow dr in interestRateFrn.Rows)
            {
                dr["fromDate"] = ((DateTime)dr["fromDate"]).Date.AddDays(-1);
            }

            // Account IDs of tree entries with a treeViewID other than -1; they are handed with
            // the interest groups to GetAssignmentItems.
            DataTable treeview = null;
            manager.Table = TzTable.COATreeViewTable;
            manager.SelFlt = TzSelectionFilter.Empty | TzCOATreeViewFilter.accountID;
            manager.FrnFlt = TzCOATreeViewFrnFilter.Empty;
            manager.Criteria.Add(TzCOATreeViewFrnFilter.treeViewID, TzSQLOperator.NotEqual, -1);
            manager.Criteria.Add(TzCOATreeViewFrnFilter.clientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            err = manager.dbSelect(out treeview);
            if (err != TzCommandError.none)
                return err;

            List<TzNetClient.COAAssignmentGroup> coaCollection = new List<TzNetClient.COAAssignmentGroup>();
            // One InterestCOAGroup per interest row, built from interestID, which the loop below
            // reads back as GroupType.
            foreach (DataRow dr in interest.Rows)
            {
                coaCollection.Add(new TzNetClient.InterestCOAGroup((int)dr["interestID"]));
            }

            ArrayList coaItemGroup = new ArrayList();
            TzNetClient.COAItemManager coaItemManager = new TzNetClient.COAItemManager(TZ_CI);
            err = coaItemManager.GetAssignmentItems(SQLTransaction.TableColumnToArray(treeview, TzCOATreeViewFilter.accountID), coaCollection, out coaItemGroup);
            if (err != TzCommandError.none)
                return err;

            //Buchungen holen
            DataTable stateDt = null;
            // Fetches the postings of all assigned accounts between dateFrom and dateUntil in one
            // table; they are split per account by accountFID later.
            err = OnAT.GetStatement(TZ_CI, 0, coaItemGroup, -1, dateFrom, dateUntil, null, /*BeginnDate*/true, /*GetAllTables*/false, ref stateDt);
            if (err != TzCommandError.none)
                return err;

            // Parent table with one row per reported account; accountRel ties it to the
            // InterestPosting rows.
            m_dataMember = new DataTable("Account");
            m_dataMember.Columns.Add("accountRel", typeof(int));
            m_dataMember.Columns.Add("code", typeof(string));
            m_dataMember.Columns.Add("name", typeof(string));
            m_dataMember.Columns.Add("interestName", typeof(string));
            m_dataMember.Columns.Add("currencyCode", typeof(string));

            DataTable accountItemDT = new DataTable("InterestPosting");
            accountItemDT.Columns.Add("accountRel", typeof(int));
            accountItemDT.Columns.Add("docDate", typeof(DateTime));
            accountItemDT.Columns.Add("docNum", typeof(int));
            accountItemDT.Columns.Add("text", typeof(string));
            accountItemDT.Columns.Add("amount", typeof(decimal));
            accountItemDT.Columns.Add("balance", typeof(decimal));
            accountItemDT.Columns.Add("days", typeof(int));
            accountItemDT.Columns.Add("numbers", typeof(decimal));
            accountItemDT.Columns.Add("debitInterest", typeof(decimal));
            accountItemDT.Columns.Add("creditInterest", typeof(decimal));

            foreach (TzNetClient.InterestCOAGroup cg in coaCollection)
            {
                // Select(...)[0] expects the interest row of the group to exist and throws
                // otherwise.
                DataRow interestRow = interest.Select("interestID = " + cg.GroupType)[0];

                ArrayList coaItemGroup2 = cg.GetAssignmentItems();
                // Sorting fixes the order of the account rows within one interest group.
                coaItemGroup2.Sort();

                // Rate rows of this interest, oldest first; both the insertion of rate-change rows
                // and the rate lookup depend on this order.
                DataRow[] validRows = interestRateFrn.Select("interestFID = " + cg.GroupType, "fromDate ASC");
                List<DataRow> validDrList = new List<DataRow>(validRows);

                foreach (TzNetClient.COAItem acci in coaItemGroup2)
                {
                    // An account that appears in several interest groups gets a separate account
                    // row for each of them.
                    if (accountFID == -1 || acci.AccountID == accountFID)
                    {
                        // Postings of this account ordered by date, then document number; this
                        // order drives the running balance.
                        DataRow[] drState = stateDt.Select("accountFID = " + acci.AccountID, "docDate, docNum");

                        DataRow newDrAccount = m_dataMember.NewRow();
                        m_dataMember.Rows.Add(newDrAccount);
                        
                        // The account must be present in the account table loaded above, or [0]
                        // throws.
                        DataRow account = accounts.Select("accountID = " + acci.AccountID)[0];

                        newDrAccount["accountRel"] = acci.AccountID;
                        newDrAccount["code"] = acci.Code;
                        newDrAccount["name"] = acci.Name;
                        newDrAccount["interestName"] = interestRow["name"];
                        newDrAccount["currencyCode"] = account["currencyCode"];

                        decimal balance = 0;

                        List<DataRow> list = new List<DataRow>();
                        DataRow lastDr = null;
                        // First pass: the list gets each statement row, followed by zero-amount
                        // rows for every rate change strictly between that row's date and the next
                        // row's date (or dateUntil after the last row). An account with no
                        // postings keeps its account row but gets no posting rows.
                        for (int i = 0; i < drState.Length; i++)
                        {
                            DataRow drStateRow = drState[i];

                            // Wenn showFCAmount aktiviert ist werden die Werte in BC nicht ausgewertet und die FC-Werte anstatt der BC-Werte benutzt.
                            // Außer es ist ein KCAccount.
                            if (showFCAmount && !(bool)drStateRow["isKCAccount"])
                            {
                                drStateRow["balance"] = drStateRow["balanceFC"];
                                drStateRow["amount"] = drStateRow["fcAmount"];
                                drStateRow["debitAmount"] = drStateRow["debitFCAmount"];
                                drStateRow["creditAmount"] = drStateRow["creditFCAmount"];
                            }

                            // The first row's date moves back one day, so its interval counts one
                            // more day; this writes into the row of stateDt itself.
                            if (i == 0)
                                drStateRow["docDate"] = ((DateTime)drStateRow["docDate"]).AddDays(-1);

                            DateTime iDate = (DateTime)drStateRow["docDate"];
                            DateTime jDate = (DateTime)drStateRow["docDate"];

                            list.Add(drStateRow);

                            if (i + 1 < drState.Length)
                            {
                                jDate = (DateTime)drState[i + 1]["docDate"];
                            }
                            else
                                jDate = dateUntil;

                            // Scanning resumes at the last inserted rate row, whose date lies
                            // before the current row's date, so no rate change is inserted twice.
                            for (int j = lastDr == null ? 0 : validDrList.IndexOf(lastDr); j < validDrList.Count; j++)
                            {
                                DateTime currentDate = (DateTime)validDrList[j]["fromDate"];
                                if (currentDate > iDate && currentDate < jDate)
                                {
                                    lastDr = validDrList[j];
                                    // The filler row takes the statement table's columns but is
                                    // never added to it; with zero amounts it only splits the
                                    // interval at the rate change.
                                    DataRow newDr = drStateRow.Table.NewRow();
                                    newDr["amount"] = 0;
                                    newDr["creditAmount"] = 0;
                                    newDr["debitAmount"] = 0;
                                    newDr["docDate"] = currentDate;
                                    list.Add(newDr);
                                }
                            }
                        }

                        // Second pass turns each list row into an InterestPosting row with running
                        // balance, days, rates and the rounded product.
                        for (int i = 0; i < list.Count; i++)
                        {
                            DataRow drItem = list[i];
                            DataRow newDrInterestPosting = accountItemDT.NewRow();

                            // The first row's balance seeds the running balance and its amount
                            // stays empty; for person and participant accounts the seed is
                            // negated. Each later row adds debit minus credit: a seed of 1000,
                            // then a debit of 200 and a credit of 50, gives 1150.
                            if (i == 0)
                            {
                                balance = (decimal)drItem["balance"];
                                if (acci.DBAccountType == TzAccountTypeEnum.person || acci.DBAccountType == TzAccountTypeEnum.participant)
                                    balance = -balance;
                            }
                            else
                            {
                                newDrInterestPosting["amount"] = (decimal)drItem["debitAmount"] - (decimal)drItem["creditAmount"];
                                balance += (decimal)newDrInterestPosting["amount"];
                            }

                            newDrInterestPosting["docDate"] = drItem["docDate"];
                            accountItemDT.Rows.Add(newDrInterestPosting);

                            newDrInterestPosting["accountRel"] = acci.AccountID;
                            newDrInterestPosting["docNum"] = drItem["docNum"];
                            newDrInterestPosting["text"] = drItem["text"];
                            newDrInterestPosting["debitInterest"] = 0;
                            newDrInterestPosting["creditInterest"] = 0;
                            newDrInterestPosting["balance"] = balance;

                            DateTime j = (DateTime)newDrInterestPosting["docDate"];

                            // Each row's interval runs to the next row's date; the last row's
                            // interval runs to dateUntil.
                            if (i + 1 < list.Count)
                            {
                                j = (DateTime)(list[i + 1])["docDate"];
                            }
                            else
                                j = dateUntil;

                            int iple = GetDays(((DateTime)newDrInterestPosting["docDate"]).Date, j.Date);
                            newDrInterestPosting["days"] = iple;

                            // Keeps the rates of the last rate row whose shifted fromDate is on or
                            // before the row's date; if none qualifies, both rates stay 0.
                            foreach (DataRow drInterest in validRows)
                            {
                                if (((DateTime)drInterest["fromDate"]).Date > ((DateTime)newDrInterestPosting["docDate"]).Date)
                                    break;

                                newDrInterestPosting["debitInterest"] = drInterest["debitInterest"];
                                newDrInterestPosting["creditInterest"] = drInterest["creditInterest"];
                            }

                            // A positive balance uses the debit rate, while zero or negative
                            // balances use the credit rate. A balance of 1000 over 30 days at 5
                            // gives 1000*30*5/100 = 1500, and -1000 over 30 days at a credit rate
                            // of 2 gives -600.
                            if (balance > 0)
                                newDrInterestPosting["numbers"] = balance * (int)newDrInterestPosting["days"] * (decimal)newDrInterestPosting["debitInterest"] / (decimal)100.0;
                            else
                                newDrInterestPosting["numbers"] = balance * (int)newDrInterestPosting["days"] * (decimal)newDrInterestPosting["creditInterest"] / (decimal)100.0;

                            // Rounds to whole units with halves away from zero, so 12.5 becomes 13
                            // and -12.5 becomes -13.
                            newDrInterestPosting["numbers"] = Math.Round((decimal)newDrInterestPosting["numbers"], 0, MidpointRounding.AwayFromZero);
                        }
                    }
                }
            }

            // Links each account row to its posting rows through accountRel.
            AddRelation(m_dataMember.Columns["accountRel"], accountItemDT.Columns["accountRel"]);

            AddOutReportTable(TZ_CI, accountItemDT);

            return TzCommandError.none;

        }

        /// <summary>
        /// Counts days as if every month had 30 days: a 31st is treated as the 30th, while February
        /// keeps its real day numbers. For example, 31 Jan to 28 Feb gives 30 + 28 - 30 = 28, and
        /// 15 Jan to 15 Mar gives 60. The result is negative when dateUntil lies before dateFrom.
        /// </summary>
        private int GetDays(DateTime dateFrom, DateTime dateUntil)
        {
            if (dateFrom.Day > 30)
                dateFrom = dateFrom.AddDays(-1);

            if (dateUntil.Day > 30)
                dateUntil = dateUntil.AddDays(-1);

            return ((dateUntil.Year - dateFrom.Year) * 12 + dateUntil.Month - dateFrom.Month) * 30 + dateUntil.Day - dateFrom.Day;
        }

        /// <summary>
        /// Report type under which this report is identified.
        /// </summary>
        internal override TzReportType Type { get { return TzReportType.zinsberechnung; } }
    }
}
