/*
 * Builds the data tables behind a set of master-data reports, one class per table, and each class
 * fills the inherited m_dataMember in GetDataMember. Most methods take one path: create a
 * TzDBManager for the table, add criteria or parameters from the client context TZ_CI, get a
 * TzDBDataViewManager for the matching report view, let it configure the manager, then build the
 * table with either the view manager's FillDBTable or the manager's own dbSelect. Each step gives
 * a TzCommandError, and a checked value other than None is returned at once, so later steps don't
 * run. The interest report skips the view manager and picks its columns directly, and the payment
 * term report runs a second detail query and links it to the header table through a relation.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using TelbeNix;
using IxtaVik;

namespace JalraRex
{
  #region master data reports
  /// <summary>
  /// Common abstract base for the reports below; it adds nothing to TzReportBase except a protected
  /// parameterless constructor for the subclasses to chain to.
  /// </summary>
  abstract internal class TzMDReport : TzReportBase
  {
    protected TzMDReport()
    {
      
    }
  }
  #endregion

  #region bank report
  internal class TzBankReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      // Constant tag for this report; each class in this file returns a different TzReportType
      // member.
      get { return TzReportType.BankReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      // The InternalError start value is overwritten by the first call that assigns Result, so the
      // method never returns it unchanged.
      TzCommandError Result = TzCommandError.InternalError;

      // bank   
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.Bank);

      // bank   
      DBManager.Criteria.Add(TzBankFilter.ClientID, TzSQLOperator.EqualOrGreater, TZ_CI.ClientID, true);

      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // GetInstance hands back the view manager for the BankReport view through the ref parameter;
      // the DB manager built above already carries the client criterion when it is passed on for
      // configuration.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.BankReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // category
      Result = DataViewManager.FillDBManager(DBManager);
      // A failed configuration step stops the method here, before any table is built.
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // create data table
      Result = DataViewManager.FillDBTable(DBManager, ref m_dataMember);
      // FillDBTable writes the finished table into m_dataMember by reference, and its result is
      // returned as it is, so success means None from this last call.
      return Result;
    }
  }
  #endregion

  #region bank account report
  internal class TzBankAccountReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.BankAccountReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // bank account
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.BankAccount);

      // bank account
      DBManager.Criteria.Add(TzBankAccountFilter.ClientID, TzSQLOperator.EqualOrGreater, TZ_CI.ClientID, true);

      // Language and fiscal year go in as parameters, not as criteria; both come from the client
      // context and are set before the view manager configures the manager.
      DBManager.SetParam(TzFieldParam.LanguageID, TZ_CI.LocLanguageID);
      DBManager.SetParam(TzFieldParam.FiscalYearID, TZ_CI.FiscalYearID);


      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // Same view lookup as the bank report, but here the table is produced by the DB manager's
      // own dbSelect rather than by FillDBTable.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.BankAccountReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      DataViewManager.FillDBManager(DBManager);

      // dbSelect replaces m_dataMember through its out parameter; a failing code from it is passed
      // back to the caller unchanged.
      Result = DBManager.dbSelect(out m_dataMember);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      return TzCommandError.None;
    }
  }
  #endregion

  #region country report
  internal class TzCountryReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.CountryReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // country
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.PartnerCountry);

      // client
      DBManager.Criteria.Add(TzCountryFilter.ClientID, TzSQLOperator.EqualOrGreater, TZ_CI.ClientID, true);

      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // Country rows come from the PartnerCountry table and follow the bank account pattern: a
      // client criterion, view configuration, then dbSelect.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.CountryReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      DataViewManager.FillDBManager(DBManager);

      // The selected rows become m_dataMember directly; no table name or relation is added
      // afterwards.
      Result = DBManager.dbSelect(out m_dataMember);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      return TzCommandError.None;
    }
  }
  #endregion

  #region currency report
  internal class TzCurrencyReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.CurrencyReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // currency
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.Currency);

      // client
      DBManager.Criteria.Add(TzCurrencyFilter.ClientID, TzSQLOperator.EqualOrGreater, TZ_CI.ClientID, true);

      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // Currency report takes the same path as the country report, with only the table, filter
      // type and view enum changed.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.CurrencyReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      DataViewManager.FillDBManager(DBManager);

      Result = DBManager.dbSelect(out m_dataMember);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      return TzCommandError.None;
    }
  }
  #endregion

  #region depreciation report
  internal class TzDepreciationReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.DepreciationReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // depreciation
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.Depreciation);

      // client
      DBManager.Criteria.Add(TzDepreciationFilter.ClientID, TzSQLOperator.EqualOrGreater, TZ_CI.ClientID, true);

      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // Depreciation data uses the DepreciationReport view; the client criterion added above is
      // the only one set in this method.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.DepreciationReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      DataViewManager.FillDBManager(DBManager);

      Result = DBManager.dbSelect(out m_dataMember);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      return TzCommandError.None;
    }
  }
  #endregion

  #region interest rate report
  internal class TzInterestReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.InterestReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // interest rate
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.InterestRate);      
      // Columns are chosen here directly instead of through a view manager: starting from Empty
      // and OR-ing flags selects only the three name columns, and the foreign filter likewise
      // brings in only the interest rate name.
      DBManager.SelFlt = DBManager.SelFlt.Empty | TzInterestRateFilter.Name1 | TzInterestRateFilter.Name2 | TzInterestRateFilter.Name3;
      DBManager.FrnFlt = DBManager.FrnFlt.Empty | TzInterestRateFrnFilter.IntRateName;

      // client
      DBManager.Criteria.Add(TzInterestRateFrnFilter.ClientID, TzSQLOperator.EqualOrGreater, TZ_CI.ClientID, true);

      // select
      Result = DBManager.dbSelect(out m_dataMember);
      // The client criterion above uses the ClientID member of TzInterestRateFrnFilter rather than
      // one from TzInterestRateFilter; a select error is returned before the table is touched.
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // The table name is set only after a successful select, because any error returns before
      // this line.
      m_dataMember.TableName = "Interest";

      return Result;
    }
  }
  #endregion

  #region language report
  internal class TzLanguageReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.LanguageReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // language
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.Language);

      // client
      DBManager.Criteria.Add(TzLanguageFilter.ClientID, TzSQLOperator.EqualOrGreater, TZ_CI.ClientID, true);

      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // Same three-step path as the bank report: view lookup, FillDBManager with its result
      // checked, then FillDBTable into m_dataMember.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.LanguageReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // category
      Result = DataViewManager.FillDBManager(DBManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // create data table
      Result = DataViewManager.FillDBTable(DBManager, ref m_dataMember);
      return Result;
    }
  }
  #endregion

  #region number range report
  internal class TzNumberRangeReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.NumberRangeReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // number range
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.NumberRange);

      // fiscal year
      DBManager.Criteria.Add(TzNumRangeFilter.FiscalYearID, TzSQLOperator.EqualOrGreater, TZ_CI.FiscalYearID, true);

      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // The only criterion added for number ranges compares the fiscal year with
      // TZ_CI.FiscalYearID using EqualOrGreater; no client criterion is added here.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.NumberRangeReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // category
      Result = DataViewManager.FillDBManager(DBManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // create data table
      Result = DataViewManager.FillDBTable(DBManager, ref m_dataMember);
      return Result;
    }
  }
  #endregion

  #region payment type report
  internal class TzPaymentTypeReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.PaymentTypeReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // payment type
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.PayType);

      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // No criterion is added before the view lookup; the client ID reaches this query only as a
      // parameter set further down.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.PaymentTypeReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // category
      Result = DataViewManager.FillDBManager(DBManager, true);
      // The true argument to FillDBManager is also used by the payment term report; a failing code
      // returns before the parameters are set.
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // These parameters are set after FillDBManager has run, whereas the bank account report sets
      // its parameters before configuration; in both cases they are in place before the table is
      // built.
      DBManager.SetParam(TzFieldParam.ClientID, TZ_CI.ClientID);
      DBManager.SetParam(TzFieldParam.LanguageID, TZ_CI.LocLanguageID);


      // create data table
      Result = DataViewManager.FillDBTable(DBManager, ref m_dataMember);
      return Result;
    }
  }
  #endregion

  #region partner report
  internal class TzPartnerReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.PartnerReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // partner   
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.Partner);

      // partner   
      DBManager.Criteria.Add(TzPartnerFilter.ClientID, TzSQLOperator.EqualOrGreater, TZ_CI.ClientID, true);

      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // Partner rows follow the country pattern: client criterion, view configuration, then
      // dbSelect into m_dataMember.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.PartnerReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // category
      DataViewManager.FillDBManager(DBManager);

      Result = DBManager.dbSelect(out m_dataMember);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      return TzCommandError.None;
    }
  }
  #endregion

  #region payment term report
  internal class TzPaymentTermReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.PaymentTermReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // payment term
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.PayTerm);

      // client
      DBManager.Criteria.Add(TzPayTermFilter.ClientID, TzSQLOperator.EqualOrGreater, TZ_CI.ClientID, true);

      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // The header query is built like the payment type report (FillDBManager with true, then
      // FillDBTable), but with a client criterion added first.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.PaymentTermReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // category
      Result = DataViewManager.FillDBManager(DBManager, true);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // create data table
      Result = DataViewManager.FillDBTable(DBManager, ref m_dataMember);
      // The detail query below needs the header rows in m_dataMember, so a failure here returns
      // before any detail work starts.
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // Receives the detail lines from the second select, which reuses the same DB manager pointed
      // at the detail table.
      DataTable DetailDT = null;

      // Reusing the header manager: switching the table, selecting all columns and keeping only
      // the country foreign filter turns it into the detail query.
      DBManager.Table = TzTable.PayTermDetail;

      DBManager.SelFlt = DBManager.SelFlt.All;
      DBManager.FrnFlt = DBManager.FrnFlt.Empty | TzPayTermDetailFrnFilter.Country;

      // Detail rows are limited to the headers just loaded; for header payTermID values 3 and 7,
      // TableColumnToArray yields those IDs and the criterion becomes an IN test on them.
      if (m_dataMember.Rows.Count > 0)
      {
        // payment terms
        DBManager.Criteria.Add(TzPayTermDetailFilter.PaymentTermID, TzSQLOperator.InOperator, SQLTransaction.TableColumnToArray(m_dataMember, "payTermID"), true);
      }
      else
      {
        // With no header rows there are no IDs for an IN list, so the payment term ID is compared
        // against -1 with EqualOrGreater instead.
        DBManager.Criteria.Add(TzPayTermDetailFilter.PaymentTermID, TzSQLOperator.EqualOrGreater, -1, true);
      }

      // Detail lines are sorted by country code first and by rate within each country.
      DBManager.Order.Add(TzPayTermDetailFrnFilter.CountryCode);
      DBManager.Order.Add(TzPayTermDetailFilter.Rate);

      // A failing detail select returns its code, leaving m_dataMember filled with the headers but
      // with no relation or extra table added.
      Result = DBManager.dbSelect(out DetailDT);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // Both key columns are renamed to the same name, payTermRel, before the relation is made,
      // and the lookups by that name depend on this; a missing payTermID or payTermFID column
      // makes the indexer return null and the rename throw.
      m_dataMember.Columns["payTermID"].ColumnName = "payTermRel";
      DetailDT.Columns["payTermFID"].ColumnName = "payTermRel";
      // Links each header row to its detail rows through matching payTermRel values, e.g. header 3
      // to every detail line whose payTermRel is 3.
      AddRelation(m_dataMember.Columns["payTermRel"], DetailDT.Columns["payTermRel"]);

      // The detail table is handed on as an extra output table next to m_dataMember; the Result
      // returned below is None from the detail select.
      AddOutReportTable(TZ_CI, DetailDT);

      return Result;
    }
  }
  #endregion

  #region reminder fee report
  internal class TzReminderFeeReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.ReminderFeeReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // reminder fee
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.ReminderFee);

      // reminder fee
      DBManager.Criteria.Add(TzReminderFeeFilter.ClientID, TzSQLOperator.EqualOrGreater, TZ_CI.ClientID, true);

      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // Reminder fees use the ReminderFeeReport view with the client criterion set above, and the
      // table comes from dbSelect.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.ReminderFeeReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // fill db manager
      DataViewManager.FillDBManager(DBManager);

      // select by db manager
      Result = DBManager.dbSelect(out m_dataMember);
      // Only the dbSelect result is checked and returned in this method.
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      return TzCommandError.None;
    }
  }
  #endregion

  #region vat code report
  internal class TzVATCodeReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.VATCodeReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // vat code
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.VATCode);

      // VAT Code
      DBManager.Criteria.Add(TzVATFilter.ClientID, TzSQLOperator.EqualOrGreater, TZ_CI.ClientID, true);
      // A second criterion on the VAT period joins the client criterion, and the same period ID is
      // also set as a parameter on the next line.
      DBManager.Criteria.Add(TzVATFrnFilter.VATPeriod, TzSQLOperator.EqualOrGreater, TZ_CI.VatPeriodID, true);

      DBManager.SetParam(TzFieldParam.VatPeriodID, TZ_CI.VatPeriodID);

      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // The view lookup comes after both criteria and the parameter are in place, so the view
      // manager configures a fully prepared DB manager.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.VATCodeReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // category
      DataViewManager.FillDBManager(DBManager);

      // create data table
      Result = DataViewManager.FillDBTable(DBManager, ref m_dataMember);
      // FillDBTable's result is the method's result; m_dataMember is filled by reference.
      return Result;
    }
  }
  #endregion

  #region zipcode report
  internal class TzZIPCodeReport : TzMDReport
  {
    //------------------------------------------------------
    internal override TzReportType Type
    {
      get { return TzReportType.ZIPCodeReport; }
    }

    //------------------------------------------------------
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.InternalError;

      // zipcode
      TzDBManager DBManager = new TzDBManager(TZ_CI, TzTable.PostalCode);

      // db manager select
      TzDBDataViewManager DataViewManager = null;
      // No criterion or parameter is added for postal codes before the view manager configures the
      // DB manager.
      Result = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.ZIPCodeReport, ref DataViewManager);
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      // fill db manager
      DataViewManager.FillDBManager(DBManager);

      // select by db manager
      Result = DBManager.dbSelect(out m_dataMember);
      // An error from dbSelect is passed back unchanged; otherwise m_dataMember holds the postal
      // code rows.
      if (Result != TzCommandError.None)
      {
        return Result;
      }

      return TzCommandError.None;
    }
  }
  #endregion
}
