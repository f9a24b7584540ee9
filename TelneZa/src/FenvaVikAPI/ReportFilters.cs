using System;

namespace FenvaVikAPI
{
	/// <summary>
	/// The criteria of a report run. Reports with more criteria take the derived filters; account
	/// ranges are kept as serialized code lists (TzUtils.SerializeStrings), From[i] pairing with To[i].
	/// </summary>
	public interface IReportFilter
	{
		int RepLanguageFID { get; set; }
		DateTime? DateFrom { get; set; }
		DateTime? DateTo { get; set; }
	}

	public interface ICOABasedReportFilter : IReportFilter
	{
		int CoaFID { get; set; }
	}

	public interface ICOAGenericReportFilter : ICOABasedReportFilter
	{
		bool ShowZeroBalances { get; set; }
	}

	public interface IAccountStatementBaseReportFilter : IReportFilter
	{
		string AccCodeFrom { get; set; }
		string AccCodeTo { get; set; }
	}

	public interface IAccountStatementReportFilter : IAccountStatementBaseReportFilter
	{
	}

	public interface IAccountStatementCostCenterReportFilter : IAccountStatementBaseReportFilter
	{
		int CostCenterFID { get; set; }
	}

	public interface IAccountStatementBudgetReportFilter : IAccountStatementBaseReportFilter
	{
		int BudgetFID { get; set; }
	}

	public interface IVATControlReportFilter : IReportFilter
	{
		int VatPeriodFID { get; set; }
	}

	public interface IVATOfficialReportFilter : IReportFilter
	{
		int VatPeriodFID { get; set; }
	}

	public interface ITransactionListReportFilter : IReportFilter
	{
		int DocNumFrom { get; set; }
		int DocNumTo { get; set; }
	}

	public class ReportFilter : IReportFilter
	{
		public int RepLanguageFID { get; set; }
		public DateTime? DateFrom { get; set; }
		public DateTime? DateTo { get; set; }
	}

	public class COABasedReportFilter : ReportFilter, ICOABasedReportFilter
	{
		public int CoaFID { get; set; }
	}

	public class COAGenericReportFilter : COABasedReportFilter, ICOAGenericReportFilter
	{
		public bool ShowZeroBalances { get; set; }
	}

	public class AccountStatementBaseReportFilter : ReportFilter, IAccountStatementBaseReportFilter
	{
		public string AccCodeFrom { get; set; }
		public string AccCodeTo { get; set; }
	}

	public class AccountStatementReportFilter : AccountStatementBaseReportFilter, IAccountStatementReportFilter
	{
	}

	public class AccountStatementCostCenterReportFilter : AccountStatementBaseReportFilter, IAccountStatementCostCenterReportFilter
	{
		public int CostCenterFID { get; set; }
	}

	public class AccountStatementBudgetReportFilter : AccountStatementBaseReportFilter, IAccountStatementBudgetReportFilter
	{
		public int BudgetFID { get; set; }
	}

	public class VATControlReportFilter : ReportFilter, IVATControlReportFilter
	{
		public int VatPeriodFID { get; set; }
	}

	public class VATOfficialReportFilter : ReportFilter, IVATOfficialReportFilter
	{
		public int VatPeriodFID { get; set; }
	}

	public class TransactionListReportFilter : ReportFilter, ITransactionListReportFilter
	{
		public int DocNumFrom { get; set; }
		public int DocNumTo { get; set; }
	}
}
