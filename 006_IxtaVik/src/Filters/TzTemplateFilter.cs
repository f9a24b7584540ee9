namespace IxtaVik
{
	[TzSetupTable(TzTable.Template)]
	public enum TzTemplateFilter
	{
		ClientFID,
		Description,
		description = Description,
		Fkey_Client,
		ID,
		IsDefault,
		Name,
		TemplateGroupFID,
		TemplateID,
		templateID = TemplateID,
		Text,
		TransactionTypeFID,
		transactionTypeFID = TransactionTypeFID
	}
}
