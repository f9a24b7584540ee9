/*
 * Serves language master data for the current client through three static command handlers that
 * share one pattern: query or validate, then append the result to the context's output tables,
 * returning at the first checked step that reports an error. Get reads through the LANGUAGE data
 * view, save imports the first input row, and delete hands every input row to the remover.
 */
namespace JalraRex
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using System.Runtime.CompilerServices;

    using IxtaVik;

    internal class OnMDLanguage : SQLTransaction
    {
        internal static TzCommandError bllGet(TzNetClient TZ_CI)
        {
            TzCommandError TZ_Error = TzCommandError.NoError;

            TzDBManager Man = new TzDBManager(TZ_CI, (Enum)TzTable.Language);
            // Restricts the read to rows whose Client equals the context's ClientID, so only this
            // client's languages are listed.
            Man.Criteria.Add(TzLanguageFilter.Client,
                                              TzSQLOperator.Equal, TZ_CI.ClientID, true);
            TzDBDataViewManager viewmanager = null;
            TZ_Error = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.LANGUAGE, ref viewmanager);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            // Lets the LANGUAGE view set up the query on Man before FillDBTable runs it together
            // with the client criterion added above.
            viewmanager.FillDBManager(Man, true);
            DataTable dt = null;
            TZ_Error = viewmanager.FillDBTable(Man, ref dt);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            TZ_CI.AddOutTable(dt, null);

            return TZ_Error;
        }

        internal static TzCommandError bllSave(TzNetClient TZ_CI)
        {
            TzCommandError TZ_Error = TzCommandError.NoError;

            TzDataManager TZ_Manager = new TzDataManager(TZ_CI, true);

            TzTable TZ_Ta = TzTable.Language;
            // Validates the Language input table with a count of 1 and the full column set minus
            // Client, which the XOR clears; only Rows[0] is used afterward.
            TZ_Error = TzDataManager.CheckInputValues(TZ_CI, TZ_Ta, 1,
                new TzFilter(typeof(TzLanguageFilter)).All ^ TzLanguageFilter.Client );
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            TzDataRow Row = new TzDataRow(TZ_CI.GetDataTableIn(TZ_Ta).Rows[0]);

            // Aufrufen des DataManagers:
            TZ_Error = TZ_Manager.ImportLocalRow(Row);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            // Echoes the row after ImportLocalRow has processed it, exported into a new table.
            TZ_CI.AddOutTable(Row.ExportToDataTable(), null);

            return TZ_Error;
        }

        internal static TzCommandError bllDelete(TzNetClient TZ_CI)
        {
            TzCommandError TZ_Error = TzCommandError.NoError;

            // Eckdaten der Tabelle holen
            TzTable TZ_Ta = TzTable.Language;
            string TableName = TzTableProvider.Instance.GetTableName(TZ_Ta);

            // InputValues überprüfen
            TZ_Error = TzDataManager.CheckInputValues(TZ_CI, TZ_Ta, -1,
                TzFilter.EmptyFilter | TzLanguageFilter.Language);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            DataTable ResultT = TZ_CI.GetDataTableIn(TZ_Ta);

            TzRemover Remover = new TzRemover(ResultT);
            TZ_Error = Remover.Remove(TZ_CI, TZ_CI.ds_out);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            // A copy of the input rows is returned, so the output table is a separate object from
            // the one read from the input.
            TZ_CI.AddOutTable(ResultT.Copy(), null);

            return TZ_Error;
        }
    }
}
