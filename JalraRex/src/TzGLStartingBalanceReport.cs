/*
 * A starting balance report that turns on RespectToBalanceCF and, in GetFilter, sets accAreaFID to
 * the first non-deleted account area of the client.
 */
using System;
using System.Data;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzGLStartingBalanceReport : TzGLCOABaseReport
    {
        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceCOAStartingBalanceType; } }

        protected override bool RespectToBalanceCF { get { return true; } }

        /// <summary>
        /// Unlike TzBudgetReport, this overwrites accAreaFID on every call, even when a value is
        /// already set; if no area is found, the existing value stays.
        /// </summary>
        internal override IxtaVik.TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            IxtaVik.TzCommandError cmdError = base.GetFilter(TZ_CI, dtFilter);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            IxtaVik.TzDBManager dbManager = new IxtaVik.TzDBManager(TZ_CI);
            IxtaVik.TzDataTable dt = null;

            // No ordering criterion is set, so "first" means the first row the query returns.
            dbManager.Table = IxtaVik.TzTable.AccountAreaTable;
            dbManager.SelFlt = dbManager.SelFlt.Empty | IxtaVik.TzAccountAreaFilter.Code | IxtaVik.TzAccountAreaFilter.AccountAreaID;
            dbManager.Criteria.Add(IxtaVik.TzAccountAreaFilter.IsDeleted, IxtaVik.TzSQLOperator.Equal, false);
            dbManager.Criteria.Add(IxtaVik.TzAccountAreaFilter.ClientFID, IxtaVik.TzSQLOperator.Equal, TZ_CI.ClientID);

            cmdError = dbManager.dbSelect(out dt);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            // falls es keine G&V Kontenklasse gibt werden einfach alle Konten benutzt
            if (dt.Rows.Count > 0)
                FilterRow["accAreaFID"] = dt.Rows[0].PKey.IntValue;

            return IxtaVik.TzCommandError.Ok;
        }

    }
}
