/*
 * Builds a statement per cost center, or per project when IsProject is overridden. CreateFilter
 * adds a date range, layout flags and a cost center code range to the single filter row, and
 * GetFilter publishes the cost center list. GetDataMember selects the cost centers into
 * m_dataMember and loads the client's cost center methods, which are master/child links with a
 * percentage. It then loads the postings and, for each non-group cost center, takes its own
 * postings plus those of its masters, scaled by the percentage. From these it builds a running
 * balance, either per posting or summed per account, and relates the result to the cost centers
 * through costCenterRel.
 */
using System;
using System.Linq;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzCostCenterStatementReport : TzGLReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceCostCenterStatementType; } }

        internal override IxtaVik.TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            IxtaVik.TzCommandError cmdError = base.CreateFilter(TZ_CI);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            // Both values are only placeholders here, because GetDates overwrites them through
            // ref.
            DateTime dateFrom = DateTime.Now;
            DateTime dateUntil = DateTime.Now;

            cmdError = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            // The columns are added to the filter table that the base class created, and the
            // values go into its single row.
            m_reportFilter.Columns.Add("dateFrom", typeof(DateTime));
            m_reportFilter.Columns.Add("dateUntil", typeof(DateTime));
            m_reportFilter.Columns.Add("newPagePerCostCenter", typeof(bool));
            m_reportFilter.Columns.Add("includeEmpty", typeof(bool));
            m_reportFilter.Columns.Add("withDetail", typeof(bool));
            m_reportFilter.Columns.Add("suppressInvisible", typeof(bool));
            m_reportFilter.Columns.Add("costCenterCodeFrom", typeof(string));
            m_reportFilter.Columns.Add("costCenterCodeTo", typeof(string));

            DataRow dr = m_reportFilter.Rows[0];
            dr["dateFrom"] = dateFrom;
            dr["dateUntil"] = dateUntil;
            dr["newPagePerCostCenter"] = true;
            dr["includeEmpty"] = false;
            dr["withDetail"] = true;
            dr["suppressInvisible"] = true;
            // An empty code means no bound, because GetDataMember adds a code criterion only for
            // non-empty values.
            dr["costCenterCodeFrom"] = string.Empty;
            dr["costCenterCodeTo"] = string.Empty;

            return IxtaVik.TzCommandError.Ok;
        }

        internal override IxtaVik.TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            IxtaVik.TzCommandError cmdError = base.GetFilter(TZ_CI, dtFilter);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            IxtaVik.TzDBManager dbManager = new IxtaVik.TzDBManager(TZ_CI);
            DataTable dt = null;

            // IsProject decides whether project cost centers or ordinary cost centers are listed
            // for the filter.
            cmdError = TZ_CI.GetCostCenterTable(true, this.IsProject, true, true, ref dt);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            TzReportBase.AddOutReportFilterTable(TZ_CI, dt);

            return IxtaVik.TzCommandError.Ok;
        }

        /// <summary>
        /// Hooks that the project statement overrides: IsProject selects project cost centers, and
        /// IsProjectWhole removes the date range from the posting query.
        /// </summary>
        protected virtual bool IsProject { get { return false; } }
        protected virtual bool IsProjectWhole { get { return false; } }

        internal override IxtaVik.TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            IxtaVik.TzCommandError cmdError = IxtaVik.TzCommandError.Ok;
            DateTime dateFrom = (DateTime)m_reportFilter.Rows[0]["dateFrom"];
            DateTime dateUntil = (DateTime)m_reportFilter.Rows[0]["dateUntil"];
            bool includeEmpty = (bool)m_reportFilter.Rows[0]["includeEmpty"];
            bool suppressInvisible = (bool)m_reportFilter.Rows[0]["suppressInvisible"];
            bool withDetail = (bool)m_reportFilter.Rows[0]["withDetail"];

            // Only the first date from GetDates is used, as the carried-forward cutoff; the second
            // is discarded.
            DateTime dateBalanceCF = DateTime.Now;
            DateTime dateDummy = DateTime.Now;

            cmdError = SQLTransaction.GetDates(TZ_CI, ref dateBalanceCF, ref dateDummy);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;


            string reportTitle = string.Empty;

            DataTable dt = null;
            cmdError = TZ_CI.dbGetStringByID(35068, ref dt, ref reportTitle);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            IxtaVik.TzDBManager dbManager = new IxtaVik.TzDBManager(TZ_CI);

            string costCenterFrom = m_reportFilter.Rows[0]["costCenterCodeFrom"].ToString();
            string costCenterTo = m_reportFilter.Rows[0]["costCenterCodeTo"].ToString();

            dbManager.Table = IxtaVik.TzTable.CostCenterTable;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty | IxtaVik.TzCostCenterFrnFilter.IsGroup;
            dbManager.Criteria.Add(IxtaVik.TzCostCenterFilter.IsProject, IxtaVik.TzSQLOperator.Equal, IsProject);
            dbManager.Criteria.Add(IxtaVik.TzCostCenterFilter.ClientFID, IxtaVik.TzSQLOperator.Equal, TZ_CI.ClientID);
            // The bounds are inclusive string comparisons on the code; with From "200" and To
            // "299", codes "200" through "299" qualify.
            if (costCenterFrom != string.Empty)
                dbManager.Criteria.Add(IxtaVik.TzCostCenterFilter.Code, IxtaVik.TzSQLOperator.GreaterEqual, costCenterFrom);
            if (costCenterTo != string.Empty)
                dbManager.Criteria.Add(IxtaVik.TzCostCenterFilter.Code, IxtaVik.TzSQLOperator.SmallerEqual, costCenterTo);

            // m_dataMember still contains group cost centers at this point; the loop below removes
            // them.
            cmdError = dbManager.dbSelect(out m_dataMember);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            // Setting the table starts the reused manager over, so no cost-center criterion is left;
            // the client's methods are those of its cost centers (ClientFID through the child).
            dbManager.Table = IxtaVik.TzTable.CostCenterMethodTable;
            DataTable dtCostCenterMethod = null;

            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(IxtaVik.TzCostCenterMethodFrnFilter.ClientFID, IxtaVik.TzSQLOperator.Equal, TZ_CI.ClientID);
            cmdError = dbManager.dbSelect(out dtCostCenterMethod);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;


            DataTable dtPosting = null;
            dbManager.Table = TzTable.Posting;
            dbManager.SumFlt = dbManager.SumFlt.Empty | TzPostingFilter.Amount | TzPostingFilter.FcAmount;
            dbManager.GrpFlt = dbManager.GrpFlt.Empty | TzPostingFilter.IsDebit | TzPostingFilter.CostCenterFID;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzPostingFilter.IsDebit | TzPostingFilter.CostCenterFID;

            if (IsProjectWhole == false)
                dbManager.Criteria.Add(TzPostingFilter.CostCenterFID, TzSQLOperator.InList, SQLTransaction.TableColumnToArray(m_dataMember, TzCostCenterFilter.CostCenterID));
            else
                dbManager.Criteria.Add(TzPostingFilter.CostCenterFID, TzSQLOperator.InList, new object[] { });


            dbManager.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.Smaller, dateFrom);
            if (this.IsProject == false)
                dbManager.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.GreaterEqual, dateBalanceCF);
            dbManager.Criteria.Add(TzPostingFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dbManager.Criteria.Add(TzPostingFrnFilter.IsSystem, TzSQLOperator.Equal, false);

            cmdError = dbManager.dbSelect(out dtPosting);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;


            // Only postings booked directly on a selected cost center are loaded, so a master's
            // postings can be shared out to a child only if the master's code is also inside the
            // selected range.
            DataTable dtOut = null;
            dbManager.Table = TzTable.Posting;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty |
                TzPostingFrnFilter.Amount | TzPostingFrnFilter.FcAmount |
                TzPostingFrnFilter.AccountCode | TzPostingFrnFilter.AccountName |
                TzPostingFrnFilter.Index | TzPostingFrnFilter.PostingIndex | TzPostingFrnFilter.DocDate |
                TzPostingFrnFilter.DocNumber |
                TzPostingFrnFilter.IsDebit | TzPostingFrnFilter.Text | TzPostingFrnFilter.DocEntryID |
                TzPostingFrnFilter.FcAbbreviation;

            dbManager.Criteria.Add(TzPostingFilter.CostCenterFID, TzSQLOperator.InList, SQLTransaction.TableColumnToArray(m_dataMember, TzCostCenterFilter.CostCenterID));
            // A deleted transaction (DeleteTransaction keeps it marked, its balances taken back) is in no statement.
            dbManager.Criteria.Add(TzPostingFrnFilter.IsDeleted, TzSQLOperator.Equal, false);
            // For a whole project every posting date is included; otherwise only dateFrom through
            // dateUntil, both inclusive.
            if (IsProjectWhole == false)
            {
                dbManager.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.GreaterEqual, dateFrom);
                dbManager.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.SmallerEqual, dateUntil);
            }
            // The groups build the condition "not a CF posting, or a CF posting dated exactly
            // dateUntil or dateFrom"; for a whole project the date part is left out, so every CF
            // posting passes.
            if (suppressInvisible == true)
            {
                dbManager.Criteria.BeginGroup();

                dbManager.Criteria.Add(TzPostingFilter.IsCFPosting, TzSQLOperator.Equal, false);
                dbManager.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                dbManager.Criteria.BeginGroup();

                dbManager.Criteria.Add(TzPostingFilter.IsCFPosting, TzSQLOperator.Equal, true);
                dbManager.Criteria.GroupOperator(TzSQLGroupOperator.And);
                if (IsProjectWhole == false)
                {
                    dbManager.Criteria.BeginGroup();

                    dbManager.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.Equal, dateUntil);
                    dbManager.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                    dbManager.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.Equal, dateFrom);

                    dbManager.Criteria.EndGroup();
                }
                dbManager.Criteria.EndGroup();
                dbManager.Criteria.EndGroup();
            }

            TzDBDataViewManager dataViewManager = null;
            // The LongStatement data view adds its own criteria to the same query before it runs.
            cmdError = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.LongStatement, ref dataViewManager);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;
            dataViewManager.FillDBManagerCriteria(dbManager);

            cmdError = dbManager.dbSelect(out dtOut);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            dtOut.Columns.Add("currencyFID", typeof(int));
            dtOut.Columns.Add("costCenterCode", typeof(string));
            dtOut.Columns.Add("costCenterName", typeof(string));
            dtOut.Columns.Add("balance", typeof(decimal));
            dtOut.Columns.Add("debitAmount", typeof(decimal));
            dtOut.Columns.Add("debitFcAmount", typeof(decimal));
            dtOut.Columns.Add("creditAmount", typeof(decimal));
            dtOut.Columns.Add("creditFcAmount", typeof(decimal));
            dtOut.Columns.Add("isCFPosting", typeof(bool));
            dtOut.Columns.Add("isKCAccount", typeof(bool));


            // Clone copies only the schema, including the columns added above; rows are imported
            // one by one, so a master posting can appear once under each child cost center it is
            // shared with.
            DataTable dtOut2 = dtOut.Clone();


            // After each RemoveAt, i-- keeps the index on the row that moved into the freed
            // position.
            for (int i = 0; i < m_dataMember.Rows.Count; i++)
            {
                TzDataRow drCostCenter = new TzDataRow(m_dataMember.Rows[i]);
                // Group cost centers are dropped, so only leaf cost centers get statements.
                if (drCostCenter[TzCostCenterFrnFilter.IsGroup].BooleanValue == true)
                {
                    m_dataMember.Rows.RemoveAt(i--);
                    continue;
                }

                DataRow[] drs = null;
                decimal output = 0;
                // With detail, rows are sorted by account, date and posting index; without it,
                // sorting by account alone makes each account's rows adjacent so they can be
                // summed.
                if (withDetail == true)
                    drs = dtOut.Select(GetSelectPostingString(drCostCenter, dtCostCenterMethod), "accountCode, docDate, postingIndex");
                else
                    drs = dtOut.Select(GetSelectPostingString(drCostCenter, dtCostCenterMethod), "accountCode");
                // A cost center with no matching postings is removed unless includeEmpty is set.
                if (drs.Length == 0 && includeEmpty == false && output == 0)
                {
                    m_dataMember.Rows.RemoveAt(i--);
                    continue;
                }

                // output is a running balance in which debits add and credits subtract; a debit of
                // 100 then a credit of 30 gives balances of 100 and then 70.
                foreach (DataRow dr in drs)
                {
                    dr["isCFPosting"] = false;
                    if ((bool)dr["isDebit"] == true)
                    {
                        // The amount is written onto the shared dtOut row before it is imported,
                        // so each imported copy keeps this cost center's share, even if a later
                        // child overwrites the same source row.
                        dr["debitAmount"] = GetCostCenterAmount(drCostCenter, dtCostCenterMethod, dr);
                        dr["creditAmount"] = 0;
                        output += (decimal)dr["debitAmount"];
                    }
                    else
                    {
                        dr["creditAmount"] = GetCostCenterAmount(drCostCenter, dtCostCenterMethod, dr);
                        dr["debitAmount"] = 0;
                        output -= (decimal)dr["creditAmount"];
                    }
                    dr["balance"] = output;

                    if (withDetail == true)
                        dtOut2.ImportRow(dr);
                    else
                        if (dtOut2.Rows.Count == 0 || (int)dtOut2.Rows[dtOut2.Rows.Count - 1]["costCenterFID"] != drCostCenter.PKey.IntValue || (int)dtOut2.Rows[dtOut2.Rows.Count - 1]["accountFID"] != (int)dr["accountFID"])
                            dtOut2.ImportRow(dr);
                        else
                        {
                            dtOut2.Rows[dtOut2.Rows.Count - 1]["debitAmount"] = (decimal)dtOut2.Rows[dtOut2.Rows.Count - 1]["debitAmount"] + (decimal)dr["debitAmount"];
                            dtOut2.Rows[dtOut2.Rows.Count - 1]["creditAmount"] = (decimal)dtOut2.Rows[dtOut2.Rows.Count - 1]["creditAmount"] + (decimal)dr["creditAmount"];
                            dtOut2.Rows[dtOut2.Rows.Count - 1]["balance"] = output;
                        }

                    // The posting's own cost center, possibly a master, is replaced by the current
                    // one, so shared master postings hang under the child and the comparison in
                    // the aggregation branch matches.
                    dtOut2.Rows[dtOut2.Rows.Count - 1]["costCenterFID"] = drCostCenter.PKey.IntValue;
                }

            }

            // Both key columns get the same name so the relation can link cost centers to their
            // statement rows.
            m_dataMember.Columns["costCenterID"].ColumnName = "costCenterRel";
            dtOut2.Columns["costCenterFID"].ColumnName = "costCenterRel";

            AddRelation(m_dataMember.Columns["costCenterRel"], dtOut2.Columns["costCenterRel"]);

            TzReportBase.AddOutReportTable(TZ_CI, dtOut2);

            return IxtaVik.TzCommandError.Ok;
        }

        /// <summary>
        /// Builds a DataTable.Select filter for the cost center's own postings and those of every
        /// master it is a child of, skipping self links; for cost center 7 with master 3 the result
        /// is " costCenterFID = 7 OR  costCenterFID = 3".
        /// </summary>
        private string GetSelectPostingString(TzDataRow drCostCenter, DataTable dtCostCenterMethods)
        {
            DataRow[] drs = dtCostCenterMethods.Select("costCenterChildFID = " + drCostCenter.PKey.IntValue);
            string result = string.Empty;
            result += " costCenterFID = " + drCostCenter.PKey.IntValue;
            foreach (DataRow dr in drs)
            {
                if ((int)dr["costCenterMasterFID"] != drCostCenter.PKey.IntValue)
                    result += " OR  costCenterFID = " + (int)dr["costCenterMasterFID"];

            }
            return result;
        }

        private decimal GetCostCenterAmount(TzDataRow drCostCenter, DataTable dtCostCenterMethods, System.Data.DataRow drPosting)
        {
            return GetCostCenterAmount(drCostCenter, true, dtCostCenterMethods, drPosting);
        }

        /// <summary>
        /// A posting on the cost center itself counts in full; a master posting counts at the
        /// method's percentage, so 200 at 25 gives 50. The method row always exists here, because
        /// the posting was selected only through a link that GetSelectPostingString found in the
        /// same table.
        /// </summary>
        private decimal GetCostCenterAmount(TzDataRow drCostCenter, bool isKC, DataTable dtCostCenterMethods, System.Data.DataRow drPosting)
        {
            if ((int)drPosting["costCenterFID"] == drCostCenter.PKey.IntValue)
            {
                // isKC chooses between amount and fcAmount; the three-argument overload always
                // passes true.
                return (decimal)drPosting[isKC ? "amount" : "fcAmount"];
            }
            DataRow[] drs = dtCostCenterMethods.Select
                ("costCenterMasterFID = " + (int)drPosting["costCenterFID"] + " AND costCenterChildFID = " + drCostCenter.PKey.IntValue);

            return (decimal)(drPosting[isKC ? "amount" : "fcAmount"]) / 100 * (decimal)drs[0]["percentage"];
        }

    }
}
