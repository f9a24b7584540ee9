/*
 * Validates partner participation on import and update. Each value must lie within 0–100, and the
 * client's partners together may not exceed 100. In local mode a violation returns an error.
 * Otherwise a warning is added and the value is clamped. Partner rows use bulk insert and
 * duplicate removal.
 */
using System;
using System.Data;
using ZenveRa;
using IxtaVik;
using LanviRa;
using TelbeNix;

namespace JalraRex
{
    internal class TzPartnerManager : TzTableManager
    {
        internal override TzTable TableEnum
        {
            get { return TzTable.Partner; }
        }

        internal override void Init()
        {
            base.Init();
            isRemoveDuplicatedRows = true;
            bulkInsert = true;
        }

        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            // Example: 120 becomes 100 and -5 becomes 0. Local mode rejects both with the same
            // error code.
            if (row[TzPartnerFilter.participation].DecimalValue > 100)
            {
                if (parent.IsLocal)
                {
                    return TzCommandError.serPartnerParticipationToHigh;
                }
                AddError(new TzWarningItem(TzCommandError.serPartnerParticipationToHighCorrected, row));
                row[TzPartnerFilter.participation].Value = 100;
            }
            if (row[TzPartnerFilter.participation].DecimalValue < 0)
            {
                if (parent.IsLocal)
                {
                    return TzCommandError.serPartnerParticipationToHigh;
                }
                AddError(new TzWarningItem(TzCommandError.serPartnerParticipationToHighCorrected, row));
                row[TzPartnerFilter.participation].Value = 0;
            }
            return base.OnCheckRow(row);
        }

        internal override TzCommandError OnUpdateRow(object dbID, TzDataRow row)
        {
            // check partner participation sum
            DataTable DT = null;
            dbm.Table = TzTable.Partner;
            dbm.SelFlt = dbm.SelFlt.Empty | TzPartnerFilter.participation;
            dbm.Criteria.Add(TzPartnerFilter.client_FID, TzSQLOperator.Equal, parent.clientID);
            // Excluding the updated row's own ID keeps its old stored value out of the sum.
            // Example: other partners total 70 and the new value is 40, so 110 > 100 and the value
            // is set to 30.
            dbm.Criteria.Add(TzPartnerFilter.ID, TzSQLOperator.NotEqual, dbID);
            TzCommandError tzCommandError = dbm.dbSum(out DT);
            if (tzCommandError != TzCommandError.serOK)
            {
                return tzCommandError;
            }
            decimal participationSum = 0;
            // The sum comes back as DBNull when no other partner row matches, and it is then
            // treated as 0.
            if (!Convert.IsDBNull(DT.Rows[0]["participation"]))
            {
                participationSum = (decimal)DT.Rows[0]["participation"];
            }
            if (participationSum + row[TzPartnerFilter.participation].DecimalValue > 100)
            {
                if (parent.IsLocal)
                {
                    return TzCommandError.serPartnerPartSumToHigh;
                }
                AddError(new TzWarningItem(TzCommandError.serPartnerPartSumToHighCorrected, row));
                row[TzPartnerFilter.participation].Value = (100 - participationSum);
            }
            return base.OnUpdateRow(dbID, row);
        }

        internal override TzCommandError OnImportRow(TzDataRow row)
        {
            DataTable DT = null;
            dbm.Table = TzTable.Partner;
            dbm.SelFlt = dbm.SelFlt.Empty | TzPartnerFilter.participation;
            // An imported row is not stored yet, so all of the client's partners are summed with
            // no exclusion.
            dbm.Criteria.Add(TzPartnerFilter.client_FID, TzSQLOperator.Equal, parent.clientID);
            TzCommandError tzCommandError = dbm.dbSum(out DT);
            if (tzCommandError != TzCommandError.serOK)
            {
                return tzCommandError;
            }
            decimal participationSum = 0;
            if (!Convert.IsDBNull(DT.Rows[0]["participation"]))
            {
                participationSum = (decimal)DT.Rows[0]["participation"];
            }
            if (participationSum + row[TzPartnerFilter.participation].DecimalValue > 100)
            {
                if (parent.IsLocal)
                {
                    return TzCommandError.serPartnerPartSumToHigh;
                }
                AddError(new TzWarningItem(TzCommandError.serPartnerPartSumToHighCorrected, row));
                row[TzPartnerFilter.participation].Value = (100 - participationSum);
            }
            return base.OnImportRow(row);
        }
    }
}
