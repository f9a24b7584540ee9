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
		Name,
		TemplateGroupFID,
		Text,
		TransactionTypeFID,
		transactionTypeFID = TransactionTypeFID
	}
}
