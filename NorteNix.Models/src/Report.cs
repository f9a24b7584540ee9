using System;
using System.Collections.Generic;

namespace NorteNix.Models
{
    /// <summary>
    /// A report of the server; group is the report group of its type.
    /// </summary>
    public class Report
    {
        public Guid id { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        public int type { get; set; }

        public int group { get; set; }
    }

    /// <summary>
    /// The filter of a report. Reports with more criteria use the derived filters; reportGroup and
    /// reportType tell a client which one it got.
    /// </summary>
    public class ReportFilter
    {
        public int reportGroup { get; set; }

        public int reportType { get; set; }

        public int repLanguageFID { get; set; }

        public DateTime? dateFrom { get; set; }

        public DateTime? dateTo { get; set; }
    }

    public class COABasedReportFilter : ReportFilter
    {
        public int coaFID { get; set; }
    }

    public class COAGenericReportFilter : COABasedReportFilter
    {
        public bool showZeroBalances { get; set; }
    }

    /// <summary>
    /// Account statements cover the accounts of accountRanges.
    /// </summary>
    public class AccountStatementBaseReportFilter : ReportFilter
    {
        public AccountStatementBaseReportFilter()
        {
            accountRanges = new List<AccountRange>();
        }

        public List<AccountRange> accountRanges { get; set; }
    }

    public class AccountStatementReportFilter : AccountStatementBaseReportFilter
    {
    }

    public class AccountStatementCostCenterReportFilter : AccountStatementBaseReportFilter
    {
        public int costCenterFID { get; set; }
    }

    public class AccountStatementBudgetReportFilter : AccountStatementBaseReportFilter
    {
        public int budgetFID { get; set; }
    }

    public class VATControlReportFilter : ReportFilter
    {
        public int vatPeriodFID { get; set; }
    }

    public class VATOfficialReportFilter : ReportFilter
    {
        public int vatPeriodFID { get; set; }
    }

    public class TransactionListReportFilter : ReportFilter
    {
        public int docNumFrom { get; set; }

        public int docNumTo { get; set; }
    }

    /// <summary>
    /// Accounts from codeFrom to codeTo.
    /// </summary>
    public class AccountRange
    {
        public string codeFrom { get; set; }

        public string codeTo { get; set; }
    }

    /// <summary>
    /// A language reports can be printed in.
    /// </summary>
    public class RepLanguage
    {
        public int id { get; set; }

        public string code { get; set; }

        public string name { get; set; }
    }

    /// <summary>
    /// A scheduled report run of the server.
    /// </summary>
    public class ReportJob
    {
        public int id { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        public Guid reportFID { get; set; }

        public bool isActive { get; set; }
    }
}
