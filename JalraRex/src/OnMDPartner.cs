/*
 * Serves partner master data of the current client with three static command handlers: get reads
 * through the PARTNER data view filtered by ClientID, save validates and imports the first input
 * row, and delete hands every input row to the remover. Each appends its result to the context's
 * output tables and returns at the first step that reports an error.
 */
namespace JalraRex
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using System.Runtime.CompilerServices;

    using IxtaVik;


    internal class OnMDPartner : SQLTransaction
    {
        internal static TzCommandError bllGet(TzNetClient TZ_CI)
        {
            TzCommandError TZ_Error = TzCommandError.InternalError;

            TzDBManager Man = new TzDBManager(TZ_CI, (Enum)TzTable.Partner);
            // Restricts the read to partners whose Client matches the context's ClientID.
            Man.Criteria.Add(TzPartnerFilter.Client,
                                              TzSQLOperator.Equal, TZ_CI.ClientID, true);
            TzDBDataViewManager viewmanager = null;
            TZ_Error = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.PARTNER, ref viewmanager);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            // The view configures the query on Man before FillDBTable executes it.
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

            // InputValues überprüfen
            TzTable TZ_Ta = TzTable.Partner;
            // Checks the Partner input table with the full column set minus Client, which the XOR
            // clears; only Rows[0] is imported afterward.
            TZ_Error = TzDataManager.CheckInputValues(TZ_CI, TZ_Ta, 1,
                new TzFilter(typeof(TzPartnerFilter)).All ^ TzPartnerFilter.Client);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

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

            // Eckdaten der Tabelle holen
            TzTable TZ_Ta = TzTable.Partner;
            string TableName = TzTableProvider.Instance.GetTableName(TZ_Ta);

            // InputValues überprüfen
            TZ_Error = TzDataManager.CheckInputValues(TZ_CI, TZ_Ta, -1,
                TzFilter.EmptyFilter | TzPartnerFilter.Partner);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            DataTable ResultT = TZ_CI.GetDataTableIn(TZ_Ta);

            TzRemover Remover = new TzRemover(ResultT);
            TZ_Error = Remover.Remove(TZ_CI, TZ_CI.ds_out);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            // Echoes a copy of the deleted rows to the caller.
            TZ_CI.AddOutTable(ResultT.Copy(),null);

            return TZ_Error;
        }

    }
}
