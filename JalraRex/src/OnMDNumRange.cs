/*
 * Handles number ranges, which are kept per fiscal year: get and save pin rows to the context's
 * FiscalYearID, delete removes the input rows, and a date-based lookup finds the fiscal year
 * containing a document date and the range a document number falls into. bllGetByDate reads a
 * Settings row, calls GetByDocDateAndDocNum, writes the year's ID and dates plus the chosen range
 * into that row, and returns it with all ranges of that year. Each handler stops at the first
 * failing step and returns its error code.
 */
namespace JalraRex
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using System.Runtime.CompilerServices;

    using IxtaVik;

    internal class OnMDNumRange : SQLTransaction
    {
        internal static TzCommandError bllGet(TzNetClient TZ_CI)
        {
            TzCommandError TZ_Error = TzCommandError.NoError;

            TzDBManager Man = new TzDBManager(TZ_CI, (Enum) TzTable.NumRange);
            // Filters on FiscalYearFID rather than a client, so only ranges of the context's
            // current fiscal year are listed.
            Man.Criteria.Add(TzNumRangeFilter.FiscalYearFID,
                TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
            TzDBDataViewManager viewmanager = null;
            TZ_Error = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.NUMRANGE, ref viewmanager);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            viewmanager.FillDBManager(Man, true);
            DataTable dt = null;
            TZ_Error = viewmanager.FillDBTable(Man, ref dt);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            TZ_CI.AddOutTable(dt, null);

            return TZ_Error;
        }

        internal static TzCommandError bllSave(TzNetClient TZ_CI, DataSet ds_in, DataSet ds_out)
        {
            TzCommandError TZ_Error = TzCommandError.NoError;

            TzDataManager TZ_Manager = new TzDataManager(TZ_CI, true);

            TzTable TZ_Ta = TzTable.NumRange;
            // The whole column set is checked here, FiscalYearFID included, even though its value
            // is replaced below.
            TZ_Error = TzDataManager.CheckInputValues(TZ_CI, TZ_Ta, 1,
                new TzFilter(typeof(TzNumRangeFilter)).All);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            TzDataRow Row = new TzDataRow(TZ_CI.GetDataTableIn(TZ_Ta).Rows[0]);

            // Overwrites whatever fiscal year the caller sent, so a saved range always belongs to
            // the context's current fiscal year.
            Row[TzNumRangeFilter.FiscalYearFID].Value = TZ_CI.FiscalYearID;
            // Aufrufen des DataManagers:
            TZ_Error = TZ_Manager.ImportLocalRow(Row);
            
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            TZ_CI.AddOutTable(Row.ExportToDataTable(), null);

            return TZ_Error;
        }

        internal static TzCommandError bllDelete(TzNetClient TZ_CI)
        {
            TzCommandError TZ_Error = TzCommandError.NoError;

            // Eckdaten der Tabelle holen
            TzTable TZ_Ta = TzTable.NumRange;
            string TableName = TzTableProvider.Instance.GetTableName(TZ_Ta);

            // InputValues überprüfen
            TZ_Error = TzDataManager.CheckInputValues(TZ_CI, TZ_Ta, -1,
                TzFilter.EmptyFilter | TzNumRangeFilter.NumRange);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            DataTable ResultT = TZ_CI.GetDataTableIn(TZ_Ta);

            TzRemover Remover = new TzRemover(ResultT);
            TZ_Error = Remover.Remove(TZ_CI, TZ_CI.ds_out);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            TZ_CI.AddOutTable(ResultT.Copy(), null);

            return TZ_Error;
        }
        internal static TzCommandError bllGetByDate(TzNetClient TZ_CI)
        {
            TzCommandError TZ_Error = TzCommandError.NoError;
            TzDBManager Man = new TzDBManager(TZ_CI, false);

            // Settings holen
            DataTable ResultT = TZ_CI.ds_in.Tables["Settings"].Copy();
            DataRow rowSettings = ResultT.Rows[0];
            // The direct casts throw if docDate or docNum is DBNull or of another type; only the
            // first Settings row is read.
            DateTime docDate = (DateTime)rowSettings["docDate"];
            int docNum = (int)rowSettings["docNum"];

            // Neue Ausgabespalten anlegen
            ResultT.Columns.Add("fiscalYearFID", typeof(Int32));
            ResultT.Columns.Add("dateFrom", typeof(DateTime));
            ResultT.Columns.Add("dateUntil", typeof(DateTime));
            ResultT.Columns.Add("numRangeFID", typeof(Int32));

            TzDataTable dt_FiscalYear = null;
            TzDataTable dt_NumRanges = null;
            // Stays -1 when the fiscal year has no number ranges, because GetByDocDateAndDocNum
            // then leaves it untouched.
            Int32 numRangeFID = -1;
            TZ_Error = GetByDocDateAndDocNum(TZ_CI, docDate, docNum,
                ref dt_FiscalYear, ref dt_NumRanges, ref numRangeFID);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            // Spalten in Settings-Tabelle mit den entsprechenden Daten füllen
            rowSettings["fiscalYearFID"] = dt_FiscalYear.Rows[0].ID;
            rowSettings["dateFrom"] = dt_FiscalYear.Rows[0][TzFiscalYearFilter.DateFrom].DateValue;
            rowSettings["dateUntil"] = dt_FiscalYear.Rows[0][TzFiscalYearFilter.DateUntil].DateValue;
            rowSettings["numRangeFID"] = numRangeFID;

            // Tabellen an ds_out anhängen
            TZ_CI.ds_out.Tables.Add(ResultT);
            TZ_CI.ds_out.Tables.Add(dt_NumRanges.Export());

            return TZ_Error;
        }

        /// <summary>
        /// Resolves the client's fiscal year containing docDate, then loads that year's ranges
        /// sorted by FromNum and picks the one docNum falls into; results come back through the ref
        /// parameters, and numRangeFID is written only when at least one range exists.
        /// </summary>
        internal static TzCommandError GetByDocDateAndDocNum(TzNetClient TZ_CI,
            DateTime docDate, int docNum, ref TzDataTable dt_FiscalYear, ref TzDataTable dt_NumRanges, ref Int32 numRangeFID)
        {
            TzCommandError TZ_Error = TzCommandError.NoError;
            TzDBManager Man = new TzDBManager(TZ_CI,false);

            //Sel the fiscalYear
            Man.Table = TzTable.FiscalYear;
            Man.SelFlt = Man.SelFlt.All;
            // DateFrom <= docDate <= DateUntil with both ends inclusive; if several years match,
            // only Rows[0] is used.
            Man.Criteria.Add(TzFiscalYearFilter.DateFrom, TzSQLOperator.LessEqual, docDate, true);
            Man.Criteria.Add(TzFiscalYearFilter.DateUntil, TzSQLOperator.GreaterEqual, docDate, true);
            Man.Criteria.Add(TzFiscalYearFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID, true);

            dt_FiscalYear = null;
            TZ_Error = Man.dbSelect(out dt_FiscalYear);
            if (TZ_Error != TzCommandError.NoError) { return TZ_Error; }
            // A date outside every fiscal year of the client yields FiscalYearNotFound rather than
            // an empty result.
            if (dt_FiscalYear.Rows.Count == 0) { return TzCommandError.FiscalYearNotFound; }

            Int32 fyFID = dt_FiscalYear.Rows[0].ID;

            // Get NumRanges
            Man.Table = TzTable.NumRange;
            Man.SelFlt = Man.SelFlt.All;
            Man.Criteria.Add(TzNumRangeFrnFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            Man.Criteria.Add(TzNumRangeFilter.FiscalYearFID, TzSQLOperator.Equal, fyFID, true);
            // The scan below depends on this ascending FromNum order.
            Man.Order.Add(TzNumRangeFilter.FromNum);
            dt_NumRanges =null;
            TZ_Error = Man.dbSelect(out dt_NumRanges);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            if (dt_NumRanges.Rows.Count > 0)
            {
                TzDataRow rowNumRange = dt_NumRanges.Rows[0];
                // Den Nummernkreis suchen, der am nächsten an die Belegnummer heranreicht
                for (int iRow = 1; iRow < dt_NumRanges.Rows.Count; iRow++)
                {
                    TzDataRow tempRow = dt_NumRanges.Rows[iRow];
                    if (tempRow[TzNumRangeFilter.FromNum].IntValue > docNum)
                    {
                        break;
                    }
                    else
                    { rowNumRange = tempRow; }
                }
                // Reads the NumRange column of the chosen row, not its row ID.
                numRangeFID = rowNumRange[TzNumRangeFilter.NumRange].IntValue;
            }

            return TZ_Error;
        }
    }
}
