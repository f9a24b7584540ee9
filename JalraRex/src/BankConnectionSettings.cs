using System.Collections.Generic;
using System.Data;
using IxtaVik;
using LanviRa;

namespace JalraRex
{
    public static class BankConnectionSettings
    {
     
        /// <summary>
        /// Holt die BankConnectionSettings per mandantenbezogenen SqlSelect.
        /// </summary>
        internal static TzCommandError bllGetBankConnectionSettings(TzNetClient TZ_CI)
        {
            TzCommandError lastError = TzCommandError.None;
            TzTable t = TzTable.BankConnectionSettings;

            TzTableProvider tableProv = TzTableProvider.Instance;
            string tableName = tableProv.GetTableName(t);
            lastError = TzDataManager.CheckInputValues(TZ_CI, t, -1, TzFilter.EmptyFilter | TzBankConnectionSettingsFilter.GUID);

            DataTable dt = null;
            if (lastError == TzCommandError.None)
            {
                dt = TZ_CI.GetDataTableIn(t);
            }

            TzDBManager man = new TzDBManager(TZ_CI, false);
            man.Table = TzTable.BankConnectionSettings;
            man.SelFlt = man.SelFlt.All;

            man.Criteria.Add(TzBankConnectionSettingsFilter.ClientGUID, TzSQLOperator.EqualToOrNull, TZ_CI.ClientID, true);

            if (dt != null && dt.Rows.Count > 0)
            {
                man.Criteria.Add(TzBankConnectionSettingsFilter.GUID, TzSQLOperator.EqualTo, TZ_CI.TableColumnToArray(dt, TzBankConnectionSettingsFilter.GUID), true);
            }

            TzDataTable retDt;
            lastError = man.dbSelect(out retDt);
            if (lastError != TzCommandError.None) { return lastError; }
            TZ_CI.AddOutTable(retDt);
            return lastError;
        }

        internal static TzCommandError bllDeleteBankConnectionSettings(TzNetClient TZ_CI)
        {
            TzCommandError lastError = TzCommandError.None;
            TzTable t = TzTable.BankConnectionSettings;

            TzTableProvider tableProv = TzTableProvider.Instance;
            string tableName = tableProv.GetTableName(t);
            lastError = TzDataManager.CheckInputValues(TZ_CI, t, -1, TzFilter.EmptyFilter | TzBankConnectionSettingsFilter.GUID);
            if (lastError != TzCommandError.None) { return lastError; }

            DataTable dt = TZ_CI.GetDataTableIn(t);
            lastError = new TzRemover(dt).Remove(TZ_CI, TZ_CI.ds_out);
            if (lastError != TzCommandError.None) { return lastError; }

            TZ_CI.AddOutTable(dt.Copy(), null, true);
            return lastError;
        }

        internal static TzCommandError bllSaveBankConnectionSettings(TzNetClient TZ_CI)
        {
            TzCommandError lastError = TzCommandError.None;
            TzDataManager dataMan = new TzDataManager(TZ_CI, true);

            TzTable t = TzTable.BankConnectionSettings;

            lastError = TzDataManager.CheckInputValues(TZ_CI, t, -1, new TzFilter(typeof(TzBankConnectionSettingsFilter)).All ^ TzBankConnectionSettingsFilter.ClientGUID);
            if (lastError != TzCommandError.None) { return lastError; }

            foreach (DataRow dr in TZ_CI.GetDataTableIn(t).Rows)
            {
                lastError = dataMan.ImportLocalRow(new TzDataRow(dr));
                if (lastError != TzCommandError.None) { return lastError; }
            }
            return lastError;
        }
    }
}
