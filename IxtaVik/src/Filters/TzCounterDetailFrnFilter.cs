namespace IxtaVik
{
	[TzSetupTable(TzTable.CounterDetail, true)]
	public enum TzCounterDetailFrnFilter
	{
		ClientFID,
		clientFID = ClientFID,
		COATreeViewType,
		CompanyFID,
		COTACategory,
		// The chart of the detail's counter.
		[TzReference("ParentID", TzCounterDetailFilter.CounterFID, TzCOATreeViewFilter.CoaFID)]
		ParentID
	}
}
