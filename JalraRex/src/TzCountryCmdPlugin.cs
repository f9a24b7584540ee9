/*
 * Registers three country commands with the network client and handles each: listing the current
 * client's countries through a data-view manager, saving one incoming country row, and deleting
 * incoming rows identified by country Guid. Each handler returns the first code other than NoError
 * that it gets, and adds an output table only after all its steps succeed.
 */
using System.Data;
using IxtaVik;
namespace JalraRex {
  public class TzCountryCmdPlugin : TzBaseCmdPlugin {
    public TzCountryCmdPlugin(INetClient TZ_CI)
    : base(TZ_CI) {
      // Each handler is bound to its command id here, and none of them is called from inside this
      // class.
      TZ_CI.RegisterCmd(TzCommand.GetCountries, bllGetCountries);
      TZ_CI.RegisterCmd(TzCommand.SaveCountries,bllSaveCountries);
      TZ_CI.RegisterCmd(TzCommand.DeleteCountry,bllDeleteCountry);
    }

    TzCommandError bllGetCountries() {
      TzCommandError result = TzCommandError.NoError;
      TzDBManager mgr = new TzDBManager(this.TZ_CI, false).SetTable(TzTable.Country)
                                    .AddCriteria(TzCountryFilter.Client_FID, TzSQLOperator.Equal, this.TZ_CI.ClientID).GetManager();
      TzDBDataViewManager view = null; 

      result = TzDBDataViewManager.GetInstance((TzNetClient)this.TZ_CI, TzDataViewEnum.country, ref view);
      if(result != TzCommandError.NoError) return result;
      // The view is applied to mgr before FillDBTable reads from the same mgr, so these two calls
      // keep this order.
      view.FillDBManager(mgr, true);

      DataTable result_dt = null;
      result = view.FillDBTable(mgr, ref result_dt); 
      if(result != TzCommandError.NoError) return result;

      this.TZ_CI.AddOutTable(result_dt, null, true);

      return result;
    }

    TzCommandError bllSaveCountries() {
      TzCommandError result = TzCommandError.NoError;
      TzDataManager dm = new TzDataManager(this.TZ_CI as TzNetClient, true);
      TzTable t = TzTable.Country;
      
      // XOR removes Client_FID from the full country filter, so the client id is left out of the
      // fields checked on the single expected input row.
      result = TzDataManager.CheckInputValues(this.TZ_CI, t, 1, (new TzFilter(typeof(TzCountryFilter))).All ^ TzCountryFilter.Client_FID);
      if(result != TzCommandError.NoError) return result;

      // Only the first incoming row is imported; the checked count of 1 above is what lets Rows[0]
      // be read here.
      TzDataRow row = new TzDataRow(this.TZ_CI.GetDataTableIn(t).Rows[0]);
      result = dm.ImportLocalRow(row);
      if(result != TzCommandError.NoError) return result;
      
      this.TZ_CI.AddOutTable(row.ExportToDataTable(), null, true);
      return result;
    }

    TzCommandError bllDeleteCountry() {
      TzCommandError result = TzCommandError.NoError;
      TzTable t = TzTable.Country;
      string tableName = TzTableProvider.Instance.GetTableName(t);
      // Count -1 is passed here instead of 1, and the only field checked is Country_Guid.
      result = TzDataManager.CheckInputValues(this.TZ_CI, t, -1, TzFilter.EmptyFilter | TzCountryFilter.Country_Guid);
      if(result != TzCommandError.NoError) return result;

      DataTable dt_in = this.TZ_CI.GetDataTableIn(t);
      TzRemover remover = new TzRemover(dt_in);

      result = remover.Remove(this.TZ_CI,this.TZ_CI.ds_out);
      if(result != TzCommandError.NoError) return result;

      // A copy of the input table is returned, so the output does not share the DataTable held by
      // the input set.
      this.TZ_CI.AddOutTable(dt_in.Copy(), null, true);

      return result;
    }
  }
}
