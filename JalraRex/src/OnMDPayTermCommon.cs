/*
 * Groups the handlers for payment terms and their detail rows in two nested classes sharing one
 * pattern: check or query, then append results to the context's output tables, returning at the
 * first failing step. OnMDPayTerm reads, saves and deletes terms and can look up the active term
 * of a client given by GUID after connecting to the database found for it. OnMDPayTermDet reads
 * the details of one term, saves a single detail row and deletes detail rows. Debug.Assert(false)
 * marks several failure paths and fires only in debug builds.
 */
using System.Diagnostics;

namespace JalraRex
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using System.Runtime.CompilerServices;

    using IxtaVik;

	internal class OnMDPayTermCommon : SQLTransaction
	{
        internal class OnMDPayTerm
        {
            internal static TzCommandError bllGet(TzNetClient TZ_CI)
            {
                TzCommandError TZ_Error = TzCommandError.NoError;
                // One manager serves both queries: first the pay terms through the PAYTERM view,
                // then the details after Table and the column sets are switched.
                TzDBManager Man = new TzDBManager(TZ_CI, false);

                Man.Table = TzTable.PayTerm;
                Man.Criteria.Add(TzPayTermFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID, true);

                // Get dtPayTerms
                TzDBDataViewManager viewmanager = null;
                TZ_Error = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.PAYTERM, ref viewmanager);
                if (TZ_Error != TzCommandError.NoError) return TZ_Error;
                TZ_Error = viewmanager.FillDBManager(Man, true);
                if (TZ_Error != TzCommandError.NoError) return TZ_Error;
                DataTable dtPayTerms = null;
                TZ_Error = viewmanager.FillDBTable(Man, ref dtPayTerms);
                if (TZ_Error != TzCommandError.NoError) return TZ_Error;

                // Get dtPayTermDetails
                Man.Table = TzTable.PayTermDetail;
                Man.SelFlt = Man.SelFlt.All;
                Man.FrnFlt = Man.FrnFlt.Empty;
                Man.Criteria.Add(TzPayTermDetailFrnFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                Man.Order.Add(TzPayTermDetailFilter.CalcSeq);
                DataTable dtPayTermDetails = null;
                TZ_Error = Man.dbSelect(out dtPayTermDetails);
                if (TZ_Error != TzCommandError.NoError) return TZ_Error;

                TZ_CI.AddOutTable(dtPayTerms, null);
                TZ_CI.AddOutTable(dtPayTermDetails, null);
                return TZ_Error;
            }
            internal static TzCommandError bllSave(TzNetClient TZ_CI)
            {
                TzCommandError TZ_Error = TzCommandError.NoError;

                TzDataManager TZ_Manager = new TzDataManager(TZ_CI, true);

                TzTable TZ_Ta = TzTable.PayTerm;
                // The full PayTerm column set minus Client is checked; only Rows[0] is saved.
                TZ_Error = TzDataManager.CheckInputValues(TZ_CI, TZ_Ta, 1,
                    new TzFilter(typeof(TzPayTermFilter)).All ^ TzPayTermFilter.Client);
                if (TZ_Error != TzCommandError.NoError) return (TZ_Error);

                TzDataRow Row = new TzDataRow(TZ_CI.GetDataTableIn(TZ_Ta).Rows[0]);

                // Aufrufen des DataManagers:
                TZ_Error = TZ_Manager.ImportLocalRow(Row);
                if (TZ_Error != TzCommandError.NoError) return (TZ_Error);

                TZ_CI.AddOutTable(Row.ExportToDataTable(), null);

                return TZ_Error;
            }
            internal static TzCommandError bllDelete(TzNetClient TZ_CI)
            {
                TzCommandError TZ_Error = TzCommandError.NoError;

                // Eckdaten der Tabelle holen
                TzTable TZ_Ta = TzTable.PayTerm;
                string TableName = TzTableProvider.Instance.GetTableName(TZ_Ta);

                // InputValues überprüfen
                TZ_Error = TzDataManager.CheckInputValues(TZ_CI, TZ_Ta, -1,
                    TzFilter.EmptyFilter | TzPayTermFilter.PayTerm);
                if (TZ_Error != TzCommandError.NoError) return TZ_Error;

                DataTable ResultT = TZ_CI.GetDataTableIn(TZ_Ta);

                TzRemover Remover = new TzRemover(ResultT);
                TZ_Error = Remover.Remove(TZ_CI, TZ_CI.ds_out);
                if (TZ_Error != TzCommandError.NoError) return TZ_Error;

                TZ_CI.AddOutTable(ResultT.Copy(), null);

                return TZ_Error;
            }

            /// <summary>
            /// Returns the active pay term of a client named by GUID, together with its details,
            /// read from the database found for that GUID.
            /// </summary>
            internal static TzCommandError bllGetByClientID(TzNetClient TZ_CI)
            {
                // Check InputTable
                TzCommandError TZ_Error = CheckOnInputValues(TZ_CI.ds_in, "Client", 1, new object[] { "clientGUID", typeof(Guid).FullName });
                if (TZ_Error != TzCommandError.NoError) { Debug.Assert(false); return TZ_Error; }

                // ClientGuid holen
                Guid clientGuid = (Guid)TZ_CI.ds_in.Tables["Client"].Rows[0]["clientGuid"];

                // InputTableClient
                if (TZ_CI.sqlHelper.FindDB(clientGuid) == null)
                // Es gibt ohne integrierte MyCMS noch keine Kundendatenbank.
                { return TzCommandError.NoError; }

                // SqlHelper verbinden.
                TZ_Error = TZ_CI.sqlHelper.InitSQL(null, null, true, true, false, false, true, null, true, false, null, false, null);
                if (TZ_Error != TzCommandError.NoError) { Debug.Assert(false); return TZ_Error; }

                // PayTermRow holen
                TzDBManager Man = new TzDBManager(TZ_CI, TzTable.PayTerm);
                // Selects all pay-term columns except Client, plus the two active flags as foreign
                // columns so they can be filtered on.
                Man.SelFlt = Man.SelFlt.All ^ TzPayTermFilter.Client;
                // This line selects the active-flag foreign columns.
                Man.FrnFlt = (Man.FrnFlt.Empty | TzPayTermFrnFilter.ActivePurchFG | TzPayTermFrnFilter.ActiveSaleFG);
                // Builds Client = ID AND (ActiveSaleFG OR ActivePurchFG); the client ID comes from
                // the cache entry for the GUID.
                Man.Criteria.Add(TzPayTermFilter.Client, TzSQLOperator.Equal, TZ_CI.sqlHelper.ClientCache.FindClient(clientGuid).ID, true);
                Man.Criteria.BeginGroup();
                Man.Criteria.Add(TzPayTermFrnFilter.ActiveSaleFG, TzSQLOperator.Equal, true, true);
                Man.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                Man.Criteria.Add(TzPayTermFrnFilter.ActivePurchFG, TzSQLOperator.Equal, true, true);
                Man.Criteria.EndGroup();
                
                TzDataTable dt_rows = null;
                TZ_Error = Man.dbSelect(out dt_rows);
                if (TZ_Error != TzCommandError.NoError) { Debug.Assert(false); return TZ_Error; }

                // No active term is reported as InternalError, not as an empty result.
                if (dt_rows.Rows.Count == 0)
                { return TzCommandError.InternalError; }

                // If several terms qualify, only the details of Rows[0] are loaded; Deadline and
                // DateDelta are added as foreign columns.
                Man.Table = TzTable.PayTermDetail;
                Man.SelFlt = Man.SelFlt.All;
                Man.FrnFlt = (Man.FrnFlt.Empty | TzPayTermDetailFrnFilter.Deadline | TzPayTermDetailFrnFilter.DateDelta);
                Man.Criteria.Add(TzPayTermDetailFilter.PayTerm, TzSQLOperator.Equal, dt_rows.Rows[0].ID, true);
                
                TzDataTable dt_PayTerms = null;
                TZ_Error = Man.dbSelect(out dt_PayTerms);
                if (TZ_Error != TzCommandError.NoError) { Debug.Assert(false); return TZ_Error; }

                // The term rows go out first, the detail rows second.
                TZ_CI.AddOutTable(dt_rows);
                TZ_CI.AddOutTable(dt_PayTerms);

                return TZ_Error;
            }
        }
        #region Nested type: OnMDPayTermDet

        internal class OnMDPayTermDet
        {
            internal static TzCommandError bllGet(TzNetClient TZ_CI)
            {
                TzCommandError TZ_Error = TzCommandError.NoError;

                TzTable TZ_Ta = TzTable.PayTermDetail;
                String TableName = TzTableProvider.Instance.GetTableName(TZ_Ta);
                // Requires the PayTerm column in the PayTermDetail input table; only its first row
                // is read.
                TZ_Error = TzDataManager.CheckInputValues(TZ_CI, TZ_Ta, 1, TzFilter.EmptyFilter | TzPayTermDetailFilter.PayTerm);
                if (TZ_Error != TzCommandError.NoError) return TZ_Error;

                DataTable ResultT = TZ_CI.GetDataTableIn(TZ_Ta);

                // PayTerm holen
                Int32 PayTermFID = (Int32)ResultT.Rows[0]["payTermFID"];

                // DBManager erzeugen
                TzDBManager Man = new TzDBManager(TZ_CI, false);
                Man.Table = TzTable.PayTermDetail;

                // Alle Details zum gewünschten PayTerm holen
                Man.SelFlt = Man.SelFlt.All;
                Man.Criteria.Add(TzPayTermDetailFilter.PayTerm, TzSQLOperator.Equal, PayTermFID, true);

                // ResultT is reassigned to the query result, so the input table itself is not
                // returned.
                TZ_Error = Man.dbSelect(out ResultT);
                if (TZ_Error != TzCommandError.NoError) { Debug.Assert(false); return TZ_Error; }

                TZ_CI.AddOutTable(ResultT, null);

                return TzCommandError.NoError;
            }
            internal static TzCommandError bllSave(TzNetClient TZ_CI)
            {
                TzCommandError TZ_Error = TzCommandError.NoError;

                TzDataManager TZ_Manager = new TzDataManager(TZ_CI, true);
                Debug.Assert(TZ_Manager != null);

                TzTable TZ_Ta = TzTable.PayTermDetail;
                // Unlike the term save, Client is not excluded: every detail column is checked,
                // PayTerm included.
                TZ_Error = TzDataManager.CheckInputValues(TZ_CI, TZ_Ta, 1,
                    new TzFilter(typeof(TzPayTermDetailFilter)).All);
                if (TZ_Error != TzCommandError.NoError) return (TZ_Error);

                // Tabelle verarbeiten
                TzDataRow Row = new TzDataRow(TZ_CI.GetDataTableIn(TZ_Ta).Rows[0]);

                // Aufrufen des DataManagers:
                TZ_Error = TZ_Manager.ImportLocalRow(Row);
                if (TZ_Error != TzCommandError.NoError) return TZ_Error;

                TZ_CI.AddOutTable(Row.ExportToDataTable(), null);

                return TZ_Error;
            }
            internal static TzCommandError bllDelete(TzNetClient TZ_CI)
            {
                TzCommandError TZ_Error = TzCommandError.NoError;

                TzTable TZ_Ta = TzTable.PayTermDetail;
                String TableName = TzTableProvider.Instance.GetTableName(TZ_Ta);
                // Only the PayTermDetail key column is required; every input row goes to the
                // remover.
                TZ_Error = TzDataManager.CheckInputValues(TZ_CI, TZ_Ta, -1,
                    TzFilter.EmptyFilter | TzPayTermDetailFilter.PayTermDetail);
                if (TZ_Error != TzCommandError.NoError) return TZ_Error;

                DataTable ResultT = TZ_CI.GetDataTableIn(TZ_Ta);

                TzRemover Remover = new TzRemover(ResultT);
                TZ_Error = Remover.Remove(TZ_CI, TZ_CI.ds_out);
                if (TZ_Error != TzCommandError.NoError) return TZ_Error;

                // Echoes a copy of the removed rows.
                TZ_CI.AddOutTable(ResultT.Copy(), null);

                return TZ_Error;
            }
        }

        #endregion
    }
}
