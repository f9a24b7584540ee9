namespace IxtaVik
{
	[TzSetupTable(TzTable.VATGroup)]
	public enum TzVATGroupFilter
	{
		[TzField("ID", TzFieldType.String)]
		ID,
		All,
		Code,
		Description,
		GlobalID,
		GroupGUID,
		Guid,
		[TzField("InvariantCode", TzFieldType.String)]
		InvariantCode,
		TzVATGroupID
	}
}
