namespace IxtaVik
{
	[TzSetupTable(TzTable.VATGroup)]
	public enum TzVATGroupFilter
	{
		ID,
		All,
		Code,
		Description,
		GlobalID,
		GroupGUID,
		Guid,
		InvariantCode,
		TzVATGroupID
	}
}
