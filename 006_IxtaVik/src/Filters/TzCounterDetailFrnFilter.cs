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
		ParentID
	}
}
