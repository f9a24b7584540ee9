using System.Collections.Generic;

namespace IxtaVik
{
	/// <summary>Helpers about report types.</summary>
	public static partial class TzReportUtils
	{
		/// <summary>The filter type of the base filters (the import flags their filters as such).</summary>
		public const int BaseFilterType = 59;

		/// <summary>
		/// The filter types whose saved filters go with a client's export: the base filters, which
		/// the import takes over and a restore replaces.
		/// </summary>
		public static List<int> GetExportableFitlerTypes()
		{
			return new List<int> { BaseFilterType };
		}

		/// <summary>
		/// The group a report type is listed in: the groups and types the server's report lists
		/// ask for (party, transaction, chart of accounts, receivables lists); All for the others.
		/// </summary>
		public static TzReportGroup GetReportGroup(TzReportType type)
		{
			switch (type)
			{
				case TzReportType.Cheque:
				case TzReportType.Statement:
					return TzReportGroup.Partner;
				case TzReportType.Transaction:
					return TzReportGroup.BTR_Transaction;
				case TzReportType.CoaAccount:
					return TzReportGroup.COATreeView;
				case TzReportType.FI_SINGLE_INVOICE:
					return TzReportGroup.RECEIVABLES;
				case TzReportType.ReverseTransaction:
					return TzReportGroup.Transaction;
				default:
					return TzReportGroup.All;
			}
		}
	}
}
