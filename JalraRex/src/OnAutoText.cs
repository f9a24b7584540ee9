using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;
using LanviRa;

namespace JalraRex
{
    class OnAutoText : SQLTransaction
    {
        internal static TzCommandError GetList(TzNetClient TZ_CI)
        {
            TzCommandError lastError = TzCommandError.None;
            TzTable t = TzTable.AutoText;
            TzDBManager man = new TzDBManager(TZ_CI, false);
            System.Data.DataTable dt = null;

            man.Table = t;
            man.SelFlt = man.SelFlt.All;

            man.Criteria.Add(TzAutoTextFilter.ClientGUID, TzSQLOperator.EqualToOrNull, TZ_CI.ClientID, true);

            lastError = man.dbSelect(out dt);
            if (lastError != TzCommandError.None) { return lastError; }
            TZ_CI.AddOutTable(dt, null, true);
            return lastError;
        }

        internal static TzCommandError Save(TzNetClient TZ_CI)
        {
            if (!TZ_CI.Access(TzAccessArea.AutoText, TzAccessMethod.Write))
            {
                return TzCommandError.AccessDenied;
            }

            TzCommandError lastError = TzCommandError.None;
            TzDataManager dataMan = new TzDataManager(TZ_CI, true);

            TzTable t = TzTable.AutoText;

            lastError = TzDataManager.CheckInputValues((INetClient)TZ_CI, t, 1, new TzFilter(typeof(TzAutoTextFilter)).All ^ TzAutoTextFilter.ClientGUID);
            if (lastError != TzCommandError.None) { return lastError; }

            TzDataRow dr = new TzDataRow(TZ_CI.GetDataTableIn(t).Rows[0]);
            lastError = dataMan.ImportLocalRow(dr);
            if (lastError != TzCommandError.None) { return lastError; }

            TZ_CI.AddOutTable(dr.ExportToDataTable(), null, true);

            return lastError;
        }

        internal static TzCommandError CopyTo(TzNetClient TZ_CI)
        {
            if (!TZ_CI.Access(TzAccessArea.AutoText, TzAccessMethod.Write))
            {
                return TzCommandError.AccessDenied;
            }

            TzCommandError lastError = OnAutoText.CheckOnInputValues(TZ_CI.ds_in, "Client", -1, "GUID", "System.Guid");
            if (lastError != TzCommandError.None) { return lastError; }

            TzDBManager man = new TzDBManager(TZ_CI, false);
            System.Data.DataTable dt = null;

            TzTable t = TzTable.AutoText;
            man.Table = t;
            man.SelFlt = man.SelFlt.All;

            man.Criteria.Add(TzAutoTextFilter.ClientGUID, TzSQLOperator.EqualToOrNull, TZ_CI.ClientID, true);

            lastError = man.dbSelect(out dt);
            if (lastError != TzCommandError.None) { return lastError; }

            //--- Daten an alle angegebenen Mandanten importieren
            TzDataTable dtIn = new TzDataTable(TZ_CI.ds_in.Tables["Client"]);

            //--- Daten importieren ---
            foreach (TzDataRow dr in dtIn.Rows)
            {
                lastError = TZ_CI.sqlHelper.SetClientDB(dr[TzClientFilter.ClientGUID].GuidValue);
                if (lastError != TzCommandError.None) { return lastError; }

                TzDataManager dataMan = new TzDataManager(TZ_CI, false);

                DataSet retDS = new DataSet();
                retDS.Tables.Add(dt.Copy());

                dataMan.defaultClientGUID = dr[TzClientFilter.ClientGUID].GuidValue;
                lastError = dataMan.Import(TzImportKind.Replace, TzFilter.EmptyFilter | t, retDS, false);
                if (lastError != TzCommandError.None) { return lastError; }
            }
            return TzCommandError.None;
        }

        internal static TzCommandError Delete(TzNetClient TZ_CI)
        {
            TzCommandError lastError = TzCommandError.None;
            TzTable t = TzTable.AutoText;

            TzTableProvider tableProv = TzTableProvider.Instance;
            string tableName = tableProv.GetTableName(t);
            lastError = TzDataManager.CheckInputValues((INetClient)TZ_CI, t, -1, TzFilter.EmptyFilter | TzAutoTextFilter.GUID);
            if (lastError != TzCommandError.None) { return lastError; }

            DataTable dt = TZ_CI.GetDataTableIn(t);
            lastError = new TzRemover(dt).Remove(TZ_CI, TZ_CI.ds_out);
            if (lastError != TzCommandError.None) { return lastError; }

            TZ_CI.AddOutTable(dt.Copy(), null, true);
            return lastError;
        }
    }
}
