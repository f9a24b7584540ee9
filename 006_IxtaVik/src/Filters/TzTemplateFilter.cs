namespace IxtaVik
{
	[TzSetupTable(TzTable.Template)]
	public enum TzTemplateFilter
	{
		TemplateID,
		templateID = TemplateID,
		ID = TemplateID,
		ClientFID,
		Description,
		description = Description,
		Fkey_Client,
		IsDefault,
		[TzField("Name", TzFieldType.String)]
		Name,
		TemplateGroupFID,
		Text,
		[TzField("TransactionTypeFID", TzFieldType.Integer1m)]
		TransactionTypeFID,
		transactionTypeFID = TransactionTypeFID
	}
}
