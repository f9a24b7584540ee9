namespace IxtaVik
{
	[TzSetupTable(TzTable.VATGroup)]
	public enum TzVATGroupFilter
	{
		All,
		Code,
		Description,
		GlobalID,
		GroupGUID,
		Guid,
		ID,
		InvariantCode,
		TzVATGroupID
	}
}
