/*
 * Reads payment types through the PAYTYPE data view and appends them as one output table. No
 * client criterion is added; instead the client and the localisation language are passed to the
 * manager as parameters.
 */
namespace JalraRex
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using System.Runtime.CompilerServices;

    using IxtaVik;

    internal class OnMDPayType : SQLTransaction
    {

        internal static TzCommandError bllGet(TzNetClient TZ_CI, DataSet ds_in, DataSet ds_out)
        {
            TzCommandError TZ_Error = TzCommandError.InternalError;

            TzDBManager Man = new TzDBManager(TZ_CI, (Enum)TzTable.PayType);
            TzDBDataViewManager viewmanager = null;
            TZ_Error = TzDBDataViewManager.GetInstance(TZ_CI,TzDataViewEnum.PAYTYPE, ref viewmanager);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            TZ_Error = viewmanager.FillDBManager(Man, true);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;
            DataTable dt = null;

            // Both parameters are set after FillDBManager and before FillDBTable, which runs the
            // query with them.
            Man.SetParam(TzFieldParam.InitClient, TZ_CI.ClientID);
            Man.SetParam(TzFieldParam.InitLanguage, TZ_CI.LocLanguageID);
            TZ_Error = viewmanager.FillDBTable(Man, ref dt);
            if (TZ_Error != TzCommandError.NoError) return TZ_Error;

            TZ_CI.AddOutTable(dt, null);


            return TZ_Error;
        }

    }
}
