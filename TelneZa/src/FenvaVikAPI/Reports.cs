using System;
using IxtaVik;

namespace FenvaVikAPI
{
	/// <summary>A report of the server; CreateReportFilter gives the filter its type takes.</summary>
	[TzTableName(TzTable.Report)]
	public class Report : TzDataRow
	{
		public new Guid ID { get { return Guid; } set { Guid = value; } }
		public string Name { get { return this[TzReportFilter.ReportName].StringValue; } set { this[TzReportFilter.ReportName].Value = value; } }
		public int Type { get { return this[TzReportFilter.Type].IntValue; } set { this[TzReportFilter.Type].Value = value; } }

		public IReportFilter CreateReportFilter()
		{
			switch ((TzReportType)Type)
			{
				case TzReportType.COAGeneric:
					return new COAGenericReportFilter();
				case TzReportType.COA:
				case TzReportType.CoaAccount:
				case TzReportType.COABalance:
				case TzReportType.COAPeriods:
				case TzReportType.COATechnical:
				case TzReportType.BS:
				case TzReportType.PandL:
				case TzReportType.RptFinanceCOABSType:
				case TzReportType.RptFinanceCOAPLType:
				case TzReportType.RptFinanceCOABudgetType:
				case TzReportType.RptFinanceCOAPLWithPYandBudgType:
				case TzReportType.RptFinanceCOASimpleBalanceType:
				case TzReportType.RptFinanceCOAStartingBalanceType:
					return new COABasedReportFilter();
				case TzReportType.AccountStatement:
				case TzReportType.RptFinanceCOAStatementType:
					return new AccountStatementReportFilter();
				case TzReportType.RptFinanceAccountStatementWithBudgetType:
					return new AccountStatementBudgetReportFilter();
				case TzReportType.CostCenterAccountStatement:
				case TzReportType.RptFinanceCostCenterStatementType:
					return new AccountStatementCostCenterReportFilter();
				case TzReportType.VATControl:
					return new VATControlReportFilter();
				case TzReportType.VATOfficialReport:
				case TzReportType.OfficialVATReport:
					return new VATOfficialReportFilter();
				case TzReportType.TransactionList:
					return new TransactionListReportFilter();
				default:
					return new ReportFilter();
			}
		}
	}

	[TzTableName(TzTable.RepLanguage)]
	public class RepLanguage : TzDataRow
	{
	}

	/// <summary>A scheduled report run of the server.</summary>
	public class ReportJob
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public Guid ReportFID { get; set; }
		public bool IsActive { get; set; }
	}
}
