namespace IxtaVik
{
	public enum TzReportGroup
	{
		All,
		BTR_Transaction,
		COATreeView,
		DataView,
		Debtor,
		Partner,
		RECEIVABLES,
		StandardSearch,
		Transaction,
		Undefined
	}
}
