/*
 * Builds a liquidity plan as of a value date. It adds one row per liquidity account with its
 * balance, then rows for open creditor and debtor invoices grouped by account, then one row per
 * standing order. Each row carries six horizon columns, DueWithnDays0 to DueWithnDays5, whose day
 * counts come from the filter (10 to 60 by default). GetDataMember replaces the base table with
 * its own, so CreateFilter must have run first to supply valueDate, inclNotAuthorized and the day
 * counts. Any database or calculator error stops the build and is returned.
 */
namespace JalraRex
{
  using System;
  using System.Data;
  using IxtaVik;
  
  internal class TzLiquidityPlaningReport : TzOtherBaseReport
  {
    internal override TzReportType Type { get { return TzReportType.LiquidityPlaning; } }

    /// <summary>
    /// Both the filter and the data table name their horizon columns DayColumnsName plus an index 0
    /// to 5, so the two loops must stay in step.
    /// </summary>
    private const Int32 DayColumnsCount = 6;
    private const String DayColumnsName = "DueWithnDays";
    internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
    {
      TzCommandError TZ_Error = base.CreateFilter(TZ_CI);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }

      m_reportFilter.Columns.Add("valueDate", typeof(System.DateTime));
      m_reportFilter.Columns.Add("inclNotAuthorized", typeof(Boolean));
      for (Int32 i = 0; i < DayColumnsCount; i++)
      {
        m_reportFilter.Columns.Add(DayColumnsName + i, typeof(Int32));
        // Default horizons are 10, 20, 30, 40, 50 and 60 days after the value date.
        FilterRow[DayColumnsName + i] = (i * 10) + 10;
      }
      FilterRow["valueDate"] = DateTime.Today;
      FilterRow["inclNotAuthorized"] = true;

      return TzCommandError.None;
    }

    private enum TzLiquidityItemType { account, receivables, payables }
    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError TZ_Error = base.GetDataMember(TZ_CI);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }

      // Both dates start as today and are overwritten by GetDates; only the financial year start
      // is used, as the lower bound for account balances.
      DateTime financialYearFromDate = DateTime.Today;
      DateTime financialYearUntilDate = DateTime.Today;
      TZ_Error = SQLTransaction.GetDates(TZ_CI, ref financialYearFromDate, ref financialYearUntilDate);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }
      DateTime valueDate = (DateTime)FilterRow["valueDate"];

      m_dataMember = new DataTable("LiquidityStructure");
      for (Int32 i = 0; i < DayColumnsCount; i++)
      {
        m_dataMember.Columns.Add(DayColumnsName + i, typeof(Decimal));
        // Zero defaults let later code add to a fresh row through a Decimal cast instead of
        // meeting DBNull.
        m_dataMember.Columns[DayColumnsName + i].DefaultValue = 0;
      }
      m_dataMember.Columns.Add("code", typeof(String));
      m_dataMember.Columns.Add("name", typeof(String));
      m_dataMember.Columns.Add("balance", typeof(Decimal));
      m_dataMember.Columns.Add("overdue", typeof(Decimal));
      m_dataMember.Columns.Add("itemType", typeof(Int32));
      m_dataMember.Columns.Add("accountFID", typeof(Int32));
      m_dataMember.Columns["balance"].DefaultValue = 0;
      m_dataMember.Columns["overdue"].DefaultValue = 0;

      TzDBManager TZ_DBM = new TzDBManager(TZ_CI, false);
      DataTable TZ_tb = null;
      TZ_DBM.Table = TzTable.Account;
      TZ_DBM.SelFlt = TZ_DBM.SelFlt.Empty | TzAccountFilter.AccountID;
      TZ_DBM.Criteria.Add(TzAccountFrnFilter.ClientId, TzSQLOperator.EqualTo, TZ_CI.ClientID);
      TZ_DBM.Criteria.Add(TzAccountFilter.IsLiquidity, TzSQLOperator.EqualTo, true);
      TZ_DBM.Order.Add(TzAccountFrnFilter.AccountCode1);
      TZ_Error = TZ_DBM.dbSelect(out TZ_tb);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }

      // The loop below reads code, name and balance from TZ_tb after this call, which receives the
      // table by ref along with the account IDs and the period from financial year start to value
      // date.
      TZ_Error = TzReportCalculator.GetAccountsBalance(TZ_CI, SQLTransaction.TableColumnToArray(TZ_tb, TzAccountFilter.AccountID), financialYearFromDate, valueDate, ref TZ_tb);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }

      foreach (DataRow dataRow in TZ_tb.Rows)
      {
        DataRow row2 = m_dataMember.NewRow();
        m_dataMember.Rows.Add(row2);

        row2["code"] = dataRow["code"];
        row2["accountFID"] = dataRow["accountID"];
        row2["name"] = dataRow["name"];
        row2["itemType"] = (Int32)TzLiquidityItemType.account;
        row2["balance"] = dataRow["balance"];
        row2["overdue"] = dataRow["balance"];
        // Money on hand counts as available in overdue and in every horizon, so each bucket starts
        // from the account balance.
        for (Int32 i = 0; i < DayColumnsCount; i++) { row2[DayColumnsName + i] = dataRow["balance"]; }
      }

      // Creditor invoices, standing orders with isDebit true, debtor invoices, then standing
      // orders with isDebit false each append their own rows after the account rows.
      TZ_Error = AddInvoice(TZ_CI, TzPersonRole.CD_Creditor);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }
      TZ_Error = AddStandingOrder(TZ_CI, true);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }

      TZ_Error = AddInvoice(TZ_CI, TzPersonRole.CD_Debtor);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }
      TZ_Error = AddStandingOrder(TZ_CI, false);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }

      return TzCommandError.None;
    }

    private TzCommandError AddInvoice(TzNetClient TZ_CI, TzPersonRole personRole)
    {
      TzCommandError TZ_Error = TzCommandError.None;
      DateTime valueDate = (DateTime)FilterRow["valueDate"];
      // Creditor invoices always include unauthorized ones; the filter switch only limits debtor
      // invoices.
      Boolean inclNotAuthorized = ((personRole == TzPersonRole.CD_Creditor) || ((Boolean)FilterRow["inclNotAuthorized"]));

      DataTable returnTable = null;
      TzDBManager TZ_DBM = new TzDBManager(TZ_CI, false);
      TZ_DBM.Table = TzTable.Invoice;
      TZ_DBM.SelFlt = TZ_DBM.SelFlt.Empty | TzInvoiceFilter.InvoiceCode;
      TZ_DBM.FrnFlt = TZ_DBM.FrnFlt.Empty | TzInvoiceFrnFilter.PersonCode | TzInvoiceFrnFilter.PersonFID | TzInvoiceFrnFilter.TermOfPaymentFID | TzInvoiceFrnFilter.ClosingUntilDate;
      TZ_DBM.Criteria.Add(TzInvoiceFilter.ClientId, TzSQLOperator.EqualTo, TZ_CI.ClientID);
      TZ_DBM.Criteria.Add(TzInvoiceFilter.EnumPersonRole, TzSQLOperator.EqualTo, (Int32)personRole);
      TZ_DBM.Criteria.Add(TzInvoiceFrnFilter.ClosingUntilDate, TzSQLOperator.NotEqualTo, 0);
      if (!inclNotAuthorized)
      {
        TZ_DBM.Criteria.Add(TzInvoiceFilter.Authorized, TzSQLOperator.EqualTo, true);
      }
      TZ_DBM.Criteria.Add(TzInvoiceFilter.IsStorno, TzSQLOperator.EqualTo, false);
      TZ_DBM.SetParam(TzFieldParam.CutOffDate, valueDate);
      TZ_DBM.Order.Add(TzInvoiceFrnFilter.PersonCode);
      TZ_Error = TZ_DBM.dbSelect(out returnTable);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }

      DataRow newRow = null;
      foreach (DataRow dataRow in returnTable.Rows)
      {
        // Consecutive invoices with the same accountFID are summed into one row. Because rows are
        // ordered by person code, an account whose invoices are not adjacent gets more than one
        // row.
        if (newRow == null || (Int32)newRow["accountFID"] != (Int32)dataRow["accountFID"])
        {
          newRow = m_dataMember.NewRow();
          m_dataMember.Rows.Add(newRow);

          newRow["accountFID"] = dataRow["accountFID"];
          newRow["code"] = dataRow["accountCode"];
          newRow["name"] = dataRow["accountName"];
          newRow["itemType"] = (Int32)((personRole == TzPersonRole.CD_Creditor) ? TzLiquidityItemType.payables : TzLiquidityItemType.receivables);
        }

        newRow["balance"] = (Decimal)newRow["balance"] + (Decimal)dataRow["customBalance"];
        // An invoice is overdue when its due date is strictly before the value date.
        if (((DateTime)dataRow["dueDate"]) < valueDate) { newRow["overdue"] = (Decimal)newRow["overdue"] + (Decimal)dataRow["customBalance"]; }

        for (Int32 i = 0; i < DayColumnsCount; i++)
        {
          Int32 daysCount = (Int32)FilterRow[DayColumnsName + i];
          TimeSpan diff = ((DateTime)(dataRow["dueDate"])).Subtract(valueDate);
          // Horizons are cumulative, so an invoice counts in every bucket whose day count is at
          // least its days until due, and overdue ones count in all six. Example: with value date
          // 1 March and due date 15 March, diff is 14, so the invoice skips the 10-day bucket and
          // is added to the 20 to 60 day buckets.
          if (diff.Days <= daysCount)
          {
            newRow[DayColumnsName + i] = (Decimal)newRow[DayColumnsName + i] + (Decimal)dataRow["customBalance"];
          }
        }
      }

      return TzCommandError.None;
    }

    private TzCommandError AddStandingOrder(TzNetClient TZ_CI, Boolean isDebit)
    {
      TzCommandError TZ_Error = TzCommandError.None;
      DateTime valueDate = (DateTime)FilterRow["valueDate"];

      DataTable returnTable = null;
      TzDBManager TZ_DBM = new TzDBManager(TZ_CI, false);
      TZ_DBM.Table = TzTable.StandingOrder;
      TZ_DBM.SelFlt = TZ_DBM.SelFlt.All;
      TZ_DBM.Criteria.Add(TzStandingOrderFilter.ClientId, TzSQLOperator.EqualTo, TZ_CI.ClientID);
      TZ_DBM.Criteria.Add(TzStandingOrderFilter.IsDebit, TzSQLOperator.EqualTo, isDebit);
      TZ_DBM.Order.Add(TzStandingOrderFilter.StartDate);
      
      TZ_Error = TZ_DBM.dbSelect(out returnTable);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }

      foreach (DataRow dataRow in returnTable.Rows)
      {
        // Each standing order gets its own row with only name and itemType set; code and
        // accountFID stay DBNull, and balance and overdue stay 0.
        DataRow newRow = m_dataMember.NewRow();
        m_dataMember.Rows.Add(newRow);
        newRow["name"] = dataRow["name"];
        // isDebit true maps to receivables and false to payables.
        newRow["itemType"] = (Int32)((isDebit) ? TzLiquidityItemType.receivables : TzLiquidityItemType.payables);

        DateTime startDate = (DateTime)dataRow["startDate"];
        for (Int32 i = 0; i < DayColumnsCount; i++)
        {
          Int32 daysCount = (Int32)FilterRow[DayColumnsName + i];
          DateTime forecastDate = valueDate.AddDays(daysCount);
          Int32 periodCount = GetPeriodCount(startDate, forecastDate, (TzStandingOrderPeriod)(Int32)dataRow["periodicity"]);
          // A bucket is filled only when the occurrence count from the start date to the forecast
          // date is no greater than the row's recurrence value; otherwise it keeps 0.
          if (periodCount >= 0 && periodCount <= (Int32)dataRow["recurrence"])
          {
            // Counts occurrences after the value date up to the forecast date, and xyz adds one
            // when an occurrence falls on the value date itself. Example: monthly from 1 March,
            // value date 1 April, 10-day horizon. The counts to 11 April and to 1 April are both 2
            // and the count to 31 March is 1, so periodCount is 2 - 2 + 1 = 1.
            periodCount = GetPeriodCount(startDate, forecastDate, (TzStandingOrderPeriod)(Int32)dataRow["periodicity"]) - GetPeriodCount(startDate, valueDate, (TzStandingOrderPeriod)(Int32)dataRow["periodicity"]);
            Int32 xyz = GetPeriodCount(startDate, valueDate, (TzStandingOrderPeriod)(Int32)dataRow["periodicity"]) - GetPeriodCount(startDate, valueDate.AddDays(-1), (TzStandingOrderPeriod)(Int32)dataRow["periodicity"]);
            periodCount = periodCount + xyz;

            if (periodCount >= 0)
            {
              // The bucket is assigned rather than added to, since each standing order row is new.
              newRow[DayColumnsName + i] = (Decimal)periodCount * (Decimal)dataRow["amount"];
            }
          }
        }
      }

      return TzCommandError.None;
    }

    /// <summary>
    /// Returns the number of occurrences from dateFrom through dateUntil, counting dateFrom itself
    /// as the first, or 0 when dateUntil lies before it. A periodicity not handled in the switch
    /// yields 1.
    /// </summary>
    private Int32 GetPeriodCount(DateTime dateFrom, DateTime dateUntil, TzStandingOrderPeriod periodicity)
    {
      // Wochen zählen
      TimeSpan diff = dateUntil.Subtract(dateFrom);
      Int32 days = diff.Days;
      // Monate zählen
      Int32 months = ((dateUntil.Year - dateFrom.Year) * 12) + dateUntil.Month - dateFrom.Month;
      // A month counts only once its day of month is reached; for example, 10 January to 9 April
      // gives 3 months, reduced to 2.
      if (months > 0 && dateUntil.Day < dateFrom.Day)
      {
        months--;
      }
      Int32 periodCount = 0;
      // The test holds for days >= 0, and TimeSpan.Days truncates, so an until less than a full
      // day before from still counts.
      if (days + 1 > 0)
      {
        switch (periodicity)
        {
        case TzStandingOrderPeriod.Weekly:
          periodCount = days / 7;
          break;
        case TzStandingOrderPeriod.Monthly:
          periodCount = months;
          break;
        case TzStandingOrderPeriod.Quarterly:
          periodCount = months / 3;
          break;
        case TzStandingOrderPeriod.Half_yearly:
          periodCount = months / 6;
          break;
        case TzStandingOrderPeriod.Yearly:
          periodCount = months / 12;
          break;
        }
        // Adds the occurrence on dateFrom itself. Monthly from 10 January to 9 April gives 2 + 1 =
        // 3 (10 January, 10 February, 10 March), and weekly over 14 days gives 14 / 7 + 1 = 3.
        periodCount++;
      }
      else
      {
        return 0;
      }
      return periodCount;
    }
  }
}
