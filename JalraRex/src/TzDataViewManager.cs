/*
 * Imports and exports data views together with their select, order and criteria field rows. Export
 * runs only when a client id is set and the table filter includes DataView; it reads the four
 * tables into DS_OUT, narrowed to the client and, unless migrating or restoring, also to the user
 * and to non-empty view Guids. Import takes each incoming data view, maps its user, client and
 * fiscal-year ids to the target, then inserts or updates the view, matched on client, user,
 * description and name. It then inserts or updates its child rows, matched on view Guid and
 * Number. Init must run before the protocol, property and GetFields calls, since it creates the
 * error protocols and resolves the table and column names they use.
 */
using System;
using System.Data;
using System.Collections.Generic;
using IxtaVik;
namespace JalraRex {
  class TzDataViewManager : TzBaseManager {
    /// <summary>
    /// One error protocol per table; Init creates them, Import and ProgressManager feed and report
    /// them.
    /// </summary>
    private TzErrorProtocol dataViewErrors;
    private TzErrorProtocol selectFieldErrors;
    private TzErrorProtocol orderFieldErrors;
    private TzErrorProtocol criteriaFieldErrors;

    /// <summary>
    /// Names of the four tables inside DS_IN; the dt_ properties look them up by these names.
    /// </summary>
    private string dataViewTableName;
    private string selectFieldTableName;
    private string orderFieldTableName;
    private string criteriaFieldTableName;

    /// <summary>
    /// Column name taken from the select-field Dataview_FID; GetFields uses it to filter the order
    /// and criteria tables as well.
    /// </summary>
    private string dataViewFID_fieldName;
    
    /// <summary>
    /// Error counts from the last report; ProgressManager compares them with the current ones and
    /// reports only on change.
    /// </summary>
    private int dataViewErrorsCount;
    private int selectFieldErrorsCount;
    private int orderFieldErrorsCount;
    private int criteriaFieldErrorsCount;

    /// <summary>
    /// Row counters from the last report, compared in the same way as the error counts.
    /// </summary>
    private int dataViewRowsCount;
    private int selectFieldRowsCount;
    private int orderFieldRowsCount;
    private int criteriaFieldRowsCount;


    internal override TzTable TableEnum { get { return TzTable.DataView; } }

    /// <summary>
    /// Yields null both when DS_IN is null and when the set holds no table of that name, because
    /// the DataTableCollection name indexer returns null for a missing table.
    /// </summary>
    internal DataTable dt_DataView {
      get {
        return (this.DS_IN != null) ? this.DS_IN.Tables[this.dataViewTableName] : null;
      }
    }

    internal DataTable dt_SelectField {
      get {
        return (this.DS_IN != null) ? this.DS_IN.Tables[this.selectFieldTableName] : null;
      }
    }

    internal DataTable dt_OrderField {
      get {
        return (this.DS_IN != null) ? this.DS_IN.Tables[this.orderFieldTableName] : null;
      }
    }

    internal DataTable dt_CriteriaField{
      get {
        return (this.DS_IN != null) ? this.DS_IN.Tables[this.criteriaFieldTableName] : null;
      }
    }

    internal override List<TzTable> GetTables() {
      List<TzTable> list = base.GetTables();

      list.Add(TzTable.DataView);
      list.Add(TzTable.SelectField);
      list.Add(TzTable.OrderField);
      list.Add(TzTable.CriteriaField);

      return list;
    }

    internal override void StartManager() {

      // A protocol is started for each of the four tables before the base starts; StopManager
      // stops the base first and the tables after.
      this.StartManagerProtocol(TzTable.DataView, this.dt_DataView);
      this.StartManagerProtocol(TzTable.SelectField, this.dt_SelectField);
      this.StartManagerProtocol(TzTable.OrderField, this.dt_OrderField);
      this.StartManagerProtocol(TzTable.CriteriaField, this.dt_CriteriaField);

      base.StartManager();
    }

    internal override void ProgressManager() {
      // Validation errors are moved into the protocol first so that they count in the comparison
      // below.
      if(parent.validator != null) parent.validator.MoveValidationErrors(dataViewErrors); 
      // Reports only on change: if the last report saw 2 errors and counter 10 and the protocol
      // now has 2 and 11, the counter differs, so 2 and 11 are stored and progress is reported
      // once.
      if(this.dataViewErrorsCount != this.dataViewErrors.Count || this.dataViewErrors.counter != this.dataViewRowsCount) {
        this.dataViewErrorsCount = this.dataViewErrors.Count;
        this.dataViewRowsCount = this.dataViewErrors.counter;
        this.ProgressManagerProtocol(dataViewErrors);
      } 

      if (parent.validator != null) parent.validator.MoveValidationErrors(selectFieldErrors); 
      if(this.selectFieldErrorsCount != this.selectFieldErrors.Count || this.selectFieldErrors.counter != this.selectFieldRowsCount) {
        this.selectFieldErrorsCount = this.selectFieldErrors.Count;
        this.selectFieldRowsCount = this.selectFieldErrors.counter;
        this.ProgressManagerProtocol(selectFieldErrors);
      } 

      if (parent.validator != null) parent.validator.MoveValidationErrors(orderFieldErrors); 
      if(this.orderFieldErrorsCount != this.orderFieldErrors.Count || this.orderFieldErrors.counter != this.orderFieldRowsCount) {
        this.orderFieldErrorsCount = this.orderFieldErrors.Count;
        this.orderFieldRowsCount = this.orderFieldErrors.counter;
        this.ProgressManagerProtocol(orderFieldErrors);
      } 

      if (parent.validator != null) parent.validator.MoveValidationErrors(criteriaFieldErrors); 
      if(this.criteriaFieldErrorsCount != this.criteriaFieldErrors.Count || this.criteriaFieldErrors.counter != this.criteriaFieldRowsCount) {
        this.criteriaFieldErrorsCount = this.criteriaFieldErrors.Count;
        this.criteriaFieldRowsCount = this.criteriaFieldErrors.counter;
        this.ProgressManagerProtocol(criteriaFieldErrors);
      } 

      base.ProgressManager();
    }

    internal override void StopManager(TzCommandError err) {
      base.StopManager(err);

      this.StopManagerProtocol(TzTable.DataView, err);
      this.StopManagerProtocol(TzTable.SelectField, err);
      this.StopManagerProtocol(TzTable.OrderField, err);
      this.StopManagerProtocol(TzTable.CriteriaField, err);
    }

    internal override void Init() {
      base.Init();
      // base.Init runs first, so this value replaces any period the base set.
      this.period = 10000;

      this.dataViewErrors = new TzErrorProtocol(TzTable.DataView);
      this.selectFieldErrors = new TzErrorProtocol(TzTable.SelectField);
      this.orderFieldErrors = new TzErrorProtocol(TzTable.OrderField);
      this.criteriaFieldErrors = new TzErrorProtocol(TzTable.CriteriaField);

      this.dataViewTableName = TzTableProvider.Instance.GetTableName(TzTable.DataView);
      this.selectFieldTableName = TzTableProvider.Instance.GetTableName(TzTable.SelectField);
      this.orderFieldTableName = TzTableProvider.Instance.GetTableName(TzTable.OrderField);
      this.criteriaFieldTableName = TzTableProvider.Instance.GetTableName(TzTable.CriteriaField);

      this.dataViewFID_fieldName = TzAttributProvider.GetShortName(TzSelectFieldFilter.Dataview_FID);

    }

    /// <summary>
    /// A failed view is logged in dataViewErrors and the loop moves on; the method returns an error
    /// only when AddError itself fails, and returns NoError for a missing or empty table.
    /// </summary>
    internal override TzCommandError Import() {
      TzCommandError err = TzCommandError.NoError;
      if(this.dt_DataView != null) {
        foreach(DataRow row_dataview in this.dt_DataView.Rows) {
          TzDataRow dataview = new TzDataRow(row_dataview);

          err = ImportDataView(dataview);
          if(err != TzCommandError.NoError) {
            err = AddError(dataViewErrors, new TzErrorItem(err, dataview));
            if(err != TzCommandError.NoError) return err;

          }
        }
      }
      return err;
    }

    internal override TzCommandError Export() {
      TzCommandError err = TzCommandError.NoError;

      TzCriteria crit = null;
      DataTable dt = null;

      // With clientID -1 or DataView not in the table filter, nothing is added to DS_OUT and
      // NoError is returned.
      if(this.parent.clientID != -1 && this.parent.TableFilter.Contains(TzTable.DataView)) {
        crit = new TzCriteria();
        crit.Add(TzDataViewFilter.Client_FID, TzSQLOperator.IN, this.parent.clientID);
        // During migration or restore, rows of every user of the client are exported and empty
        // view Guids are not excluded.
        if (!parent.isMigration && !parent.isRestore) {
          crit.Add(TzDataViewFilter.User_FID, TzSQLOperator.IN, this.parent.userID);
          crit.Add(TzDataViewFilter.Dataview_Guid, TzSQLOperator.NotIN, Guid.Empty);
        }

        //DataViews
        err = this.parent.FindData(ref dt, TzTable.DataView, TzDataViewFilter.Client_FID, crit, null, null, null, false);
        if(err != TzCommandError.NoError) return err;
        // Tables are added in this order; dt is reset to null before each later FindData because
        // it is passed by ref.
        this.DS_OUT.Tables.Add(dt);

        //SelectFields
        crit = new TzCriteria();
        crit.Add(TzSelectFieldFilter.Client_FID, TzSQLOperator.IN, this.parent.clientID);
        if (!parent.isMigration && !parent.isRestore) {
          crit.Add(TzSelectFieldFilter.User_FID, TzSQLOperator.IN, this.parent.userID);
          crit.Add(TzSelectFieldFilter.Dataview_FID, TzSQLOperator.NotIN, Guid.Empty);
        }  

        dt = null;
        err = this.parent.FindData(ref dt, TzTable.SelectField, TzSelectFieldFilter.Client_FID, crit, null, null, null, false);
        if(err != TzCommandError.NoError) return err;
        this.DS_OUT.Tables.Add(dt);

        //OrderFields
        crit = new TzCriteria();
        crit.Add(TzOrderFieldFilter.Client_FID, TzSQLOperator.IN, this.parent.clientID);
        if (!parent.isMigration && !parent.isRestore) {
          crit.Add(TzOrderFieldFilter.User_FID, TzSQLOperator.IN, this.parent.userID);
          crit.Add(TzOrderFieldFilter.Dataview_FID, TzSQLOperator.NotIN, Guid.Empty);
        }

        dt = null;
        err = this.parent.FindData(ref dt, TzTable.OrderField, TzOrderFieldFilter.Client_FID, crit, null, null, null, false);
        if(err != TzCommandError.NoError) return err;
        this.DS_OUT.Tables.Add(dt);

        //CriteriaFields
        crit = new TzCriteria();
        crit.Add(TzCriteriaFieldFilter.Client_FID, TzSQLOperator.IN, this.parent.clientID);
        // Criteria fields get no user filter, unlike the other three tables.
        if (!parent.isMigration && !parent.isRestore) {
          crit.Add(TzCriteriaFieldFilter.Dataview_FID, TzSQLOperator.NotIN, Guid.Empty);
        }

        TzExportKind exportKind = this.parent.ExportKind;
        // For a fiscal-year export the condition becomes Client AND (FiscalYear_FID IN -1 OR
        // FiscalYear_FID IN current year), so rows with -1 are exported together with the current
        // year's rows.
        if (exportKind == TzExportKind.FiscalYear) {
          crit.BeginGroup();
          crit.Add(TzCriteriaFieldFilter.FiscalYear_FID, TzSQLOperator.IN, -1);
          crit.GroupOperator(TzSQLGroupOperator.OR);
          crit.Add(TzCriteriaFieldFilter.FiscalYear_FID, TzSQLOperator.IN, this.parent.fiscalYearID);
          crit.EndGroup();
          crit.GroupOperator(TzSQLGroupOperator.AND);
        }
        

        dt = null;
        err = this.parent.FindData(ref dt, TzTable.CriteriaField, TzCriteriaFieldFilter.Client_FID, crit, null, null, null, false);
        if(err != TzCommandError.NoError) return err;
        this.DS_OUT.Tables.Add(dt);

      }
      return err;
    }

    /// <summary>
    /// oldFID links the view to its child rows in the input; newFID becomes either a fresh Guid or
    /// the Guid of the matching view already stored, and the children are attached to it.
    /// </summary>
    private TzCommandError ImportDataView(TzDataRow row_DataView) {
      TzCommandError err = TzCommandError.NoError;

      Guid oldFID = row_DataView.Guid;
      Guid newFID = Guid.NewGuid();
      int userFID = row_DataView[TzDataViewFilter.User_FID].IntValue;
      int new_userFID = -1;

      // A view with a user id is skipped entirely, with NoError and nothing written, when
      // parent.withUserData is false. It fails with NoUser_FID when the id has no mapping. A user
      // id of 0 or below is kept.
      if (userFID > 0) {
        
        if (!parent.withUserData) return TzCommandError.NoError;
        if (!parent.FindID(TzTable.Users, userFID, ref new_userFID)) {
          err = TzCommandError.NoUser_FID;
          return err;
        }
        
        row_DataView[TzDataViewFilter.User_FID].Value = new_userFID;
      }

      // Only positive client ids are replaced by the target client; 0 or negative values stay as
      // they are.
      if(row_DataView[TzDataViewFilter.Client_FID].IntValue > 0) row_DataView[TzDataViewFilter.Client_FID].Value = this.parent.clientID;

      TzCoincidenceAction action = TzCoincidenceAction.Insert;
      TzDataRow dataview_dest = null;

      // For a new client no lookup is made, so dataview_dest stays null and the view is inserted.
      if(!this.parent.IsNewClient) {
        dataview_dest = new TzDataRow(row_DataView, false);
        // The lookup uses parent.userID and parent.clientID, not the ids just mapped into the row.
        err = this.FindDataView(this.parent.clientID, this.parent.userID, ref dataview_dest);
        if(err != TzCommandError.NoError) return err;
      } 

      if (dataview_dest == null) {
        action= TzCoincidenceAction.Insert;
      } else {
        action = TzCoincidenceAction.Update; 
        newFID = dataview_dest.Guid;
      }

      switch(action) {
        case TzCoincidenceAction.Insert:
          row_DataView.PKey.Value = newFID;
          this.dbm.DataRow = row_DataView;
          err = this.dbm.dbInsertWithID();
          if(err != TzCommandError.NoError) break;
          break;
        
        case TzCoincidenceAction.Update:
          this.dbm.DataRow = row_DataView;
          // Every field except Empty is updated, and Empty is the column matched against newFID,
          // so the stored view keeps its Guid.
          this.dbm.UpdFlt = this.dbm.UpdFlt.All ^ TzDataViewFilter.Empty;
          this.dbm.Criteria.Add(TzDataViewFilter.Empty, TzSQLOperator.Equal, newFID);
          err = this.dbm.dbUpdate();
          break;

        default: {
          break;
        }
      }

      // The write error goes through AddError and that result is returned, so no child rows are
      // imported for this view.
      if(err != TzCommandError.NoError) {
        err = AddError(new TzErrorItem(err, row_DataView));
        return err;
      }

      TzDataTable dt_SelectFields = new TzDataTable(TzTable.SelectField);
      // Children are found by the old Guid in the input tables; a missing input table yields an
      // empty array.
      DataRow[] rows_selectFields = this.GetFields(oldFID, this.dt_SelectField);

      int n = rows_selectFields.Length;

      // All child rows are wrapped before any database write happens.
      dt_SelectFields.Clear();
      foreach(DataRow row_selectField in rows_selectFields) {
        TzDataRow selectField = new TzDataRow(row_selectField);
        dt_SelectFields.Rows.Add(selectField);
      }

      TzDataTable dt_OrderFields = new TzDataTable(TzTable.OrderField);
      DataRow[] rows_orderFields = this.GetFields(oldFID, this.dt_OrderField);

      n = rows_orderFields.Length;

      dt_OrderFields.Clear();
      foreach(DataRow row_orderField in rows_orderFields) {
        TzDataRow orderField = new TzDataRow(row_orderField);
        dt_OrderFields.Rows.Add(orderField);
      }

      TzDataTable dt_CriteriaFields = new TzDataTable(TzTable.CriteriaField);
      DataRow[] rows_criteriaFields = this.GetFields(oldFID, this.dt_CriteriaField);

      n = rows_criteriaFields.Length;

      dt_CriteriaFields.Clear();
      foreach(DataRow row_criteriaField in rows_criteriaFields) {
        TzDataRow criteriaField = new TzDataRow(row_criteriaField);
        dt_CriteriaFields.Rows.Add(criteriaField);
      }



      // Each select field gets mapped ids, the new view Guid and a fresh Guid, then it updates the
      // stored row with the same view Guid and Number or is inserted. Any failure returns at once
      // and leaves earlier rows written.
      foreach(TzDataRow selectField in dt_SelectFields.Rows) {
        userFID = selectField[TzSelectFieldFilter.User_FID].IntValue;
        new_userFID = -1;

        if (userFID > 0) {

          // Unlike the view itself, withUserData is not checked here; an unmapped user fails with
          // NoSelectFieldUser_FID.
          if (!parent.FindID(TzTable.Users, userFID, ref new_userFID)) {
            err = TzCommandError.NoSelectFieldUser_FID;
            return err;
          }
          selectField[TzSelectFieldFilter.User_FID].Value = new_userFID;
        }

        if (selectField[TzSelectFieldFilter.Client_FID].IntValue > 0) selectField[TzSelectFieldFilter.Client_FID].Value = this.parent.clientID;

        selectField[TzSelectFieldFilter.Dataview_FID].Value = newFID;
        // On update the Empty column is excluded, so this fresh Guid is stored only when the row
        // is inserted.
        selectField[TzSelectFieldFilter.Empty].Value = Guid.NewGuid();

        TzDataTable dt = null;
        this.dbm.Table = TzTable.SelectField;
        // Only the Empty column is selected; the first match's Guid is the key used for the
        // update.
        this.dbm.SelFlt = this.dbm.SelFlt.Empty | TzSelectFieldFilter.Empty;
        this.dbm.Criteria.Add(TzSelectFieldFilter.Dataview_FID, TzSQLOperator.Equal, newFID);
        this.dbm.Criteria.Add(TzSelectFieldFilter.Number, TzSQLOperator.Equal, selectField[TzSelectFieldFilter.Number].Value);
        err = this.dbm.dbSelect(out dt);
        if(err != TzCommandError.NoError) return err;

        // Example: a field with Number 3 from input view G1, imported into stored view G2, is
        // looked up by G2 and 3. If row G5 matches, G5 is updated with every field but its Guid.
        if(dt.Rows.Count > 0) {
          this.dbm.Table = TzTable.SelectField;
          this.dbm.DataRow = selectField;
          this.dbm.UpdFlt = this.dbm.UpdFlt.All ^ TzSelectFieldFilter.Empty;
          this.dbm.Criteria.Add(TzSelectFieldFilter.Empty, TzSQLOperator.Equal, dt.Rows[0].Guid);
          err = this.dbm.dbUpdate();
          if(err != TzCommandError.NoError) return err;
        } else {
          this.dbm.Table = TzTable.SelectField;
          this.dbm.DataRow = selectField;
          err = this.dbm.dbInsertWithID();
          if(err != TzCommandError.NoError) return err;
        }
      }

      // Order fields follow the same steps as select fields, with NoOrderFieldUser_FID for an
      // unmapped user.
      foreach(TzDataRow orderField in dt_OrderFields.Rows) {
        userFID = orderField[TzOrderFieldFilter.User_FID].IntValue;
        new_userFID = -1;

        if (userFID > 0) {
          
          if (!parent.FindID(TzTable.Users, userFID, ref new_userFID)) {
            err = TzCommandError.NoOrderFieldUser_FID;
            return err;
          }
          orderField[TzOrderFieldFilter.User_FID].Value = new_userFID;
        }

        if (orderField[TzOrderFieldFilter.Client_FID].IntValue > 0) orderField[TzOrderFieldFilter.Client_FID].Value = this.parent.clientID;

        orderField[TzOrderFieldFilter.Dataview_FID].Value = newFID;
        orderField[TzOrderFieldFilter.Empty].Value = Guid.NewGuid();

        TzDataTable dt = null;
        this.dbm.Table = TzTable.OrderField;
        this.dbm.SelFlt = this.dbm.SelFlt.Empty | TzOrderFieldFilter.Empty;
        this.dbm.Criteria.Add(TzOrderFieldFilter.Dataview_FID, TzSQLOperator.Equal, newFID);
        this.dbm.Criteria.Add(TzOrderFieldFilter.Number, TzSQLOperator.Equal, orderField[TzOrderFieldFilter.Number].Value);
        err = this.dbm.dbSelect(out dt);
        if(err != TzCommandError.NoError) return err;

        if(dt.Rows.Count > 0) {
          this.dbm.Table = TzTable.OrderField;
          this.dbm.DataRow = orderField;
          this.dbm.UpdFlt = this.dbm.UpdFlt.All ^ TzOrderFieldFilter.Empty;
          this.dbm.Criteria.Add(TzOrderFieldFilter.Empty, TzSQLOperator.Equal, dt.Rows[0].Guid);
          err = this.dbm.dbUpdate();
          if(err != TzCommandError.NoError) return err;
        } else {
          this.dbm.Table = TzTable.OrderField;
          this.dbm.DataRow = orderField;
          err = this.dbm.dbInsertWithID();
          if(err != TzCommandError.NoError) return err;
        }
      }

      // Criteria fields have no user mapping. A FiscalYear_FID other than -1 is mapped, and the
      // import fails with NoFYear_FID when no mapping exists.
      foreach(TzDataRow criteriaField in dt_CriteriaFields.Rows) {

        if (criteriaField[TzCriteriaFieldFilter.Client_FID].IntValue > 0) criteriaField[TzCriteriaFieldFilter.Client_FID].Value = this.parent.clientID;

        criteriaField[TzCriteriaFieldFilter.Dataview_FID].Value = newFID;
        criteriaField[TzCriteriaFieldFilter.Empty].Value = Guid.NewGuid();

        int fiscalYearFID = criteriaField[TzCriteriaFieldFilter.FiscalYear_FID].IntValue;
        int new_fiscalYearFID = -1;

        if (fiscalYearFID != -1) {
          if (!parent.FindID(TzTable.FiscalYear, fiscalYearFID, ref new_fiscalYearFID)) return TzCommandError.NoFYear_FID;
          criteriaField[TzCriteriaFieldFilter.FiscalYear_FID].Value = new_fiscalYearFID;
        }

        TzDataTable dt = null;
        this.dbm.Table = TzTable.CriteriaField;
        this.dbm.SelFlt = this.dbm.SelFlt.Empty | TzCriteriaFieldFilter.Empty;
        this.dbm.Criteria.Add(TzCriteriaFieldFilter.Dataview_FID, TzSQLOperator.Equal, newFID);
        this.dbm.Criteria.Add(TzCriteriaFieldFilter.Number, TzSQLOperator.Equal, criteriaField[TzCriteriaFieldFilter.Number].Value);
        err = this.dbm.dbSelect(out dt);
        if(err != TzCommandError.NoError) return err;

        if(dt.Rows.Count > 0) {
          this.dbm.Table = TzTable.CriteriaField;
          this.dbm.DataRow = criteriaField;
          this.dbm.UpdFlt = this.dbm.UpdFlt.All ^ TzCriteriaFieldFilter.Empty;
          this.dbm.Criteria.Add(TzCriteriaFieldFilter.Empty, TzSQLOperator.Equal, dt.Rows[0].Guid);
          err = this.dbm.dbUpdate();
          if(err != TzCommandError.NoError) return err;
        } else {
          this.dbm.Table = TzTable.CriteriaField;
          this.dbm.DataRow = criteriaField;
          err = this.dbm.dbInsertWithID();
          if(err != TzCommandError.NoError) return err;
        }

      }

      return err;
    }

    /// <summary>
    /// Returns, through dataview, the first stored view matching client, user, Description and
    /// ViewName, or null when none matches. If the select fails, the error is returned and dataview
    /// stays the row that was passed in.
    /// </summary>
    TzCommandError FindDataView(int clientFID, int userFID, ref TzDataRow dataview) {
      TzCommandError err =TzCommandError.NoError;

      this.dbm.Table = TzTable.DataView;
      this.dbm.SelFlt = this.dbm.SelFlt.All;
      this.dbm.Criteria.Add(TzDataViewFilter.Client_FID, TzSQLOperator.Equal, clientFID);
      this.dbm.Criteria.Add(TzDataViewFilter.User_FID, TzSQLOperator.Equal, userFID);
      this.dbm.Criteria.Add(TzDataViewFilter.Description, TzSQLOperator.Equal, dataview[TzDataViewFilter.Description].Value);
      this.dbm.Criteria.Add(TzDataViewFilter.ViewName, TzSQLOperator.Equal, dataview[TzDataViewFilter.ViewName].Value);

      TzDataTable dt = null;
      err = this.dbm.dbSelect(out dt);
      if(err != TzCommandError.NoError) return err;
      dataview = null;
      if(dt.Rows.Count > 0) {
        dataview = dt.Rows[0];
      } else {
        dataview = null;
      } 

      return err;
    }

    /// <summary>
    /// Builds a DataTable.Select expression such as "&lt;column&gt; = '&lt;guid&gt;'", using the
    /// Guid's default hyphenated text; a null table yields an empty array.
    /// </summary>
    DataRow[] GetFields(Guid dataViewFID, DataTable dt) {
      if(dt != null) {
        return dt.Select(this.dataViewFID_fieldName + " = '" + dataViewFID + "'");
      } else {
        return new DataRow[] { };
      } 
    }
  }
}
