namespace IxtaVik
{
	/// <summary>
	/// A transaction template of the client (OnAT's templates): its key is a Guid (bllOnSaveTemplate,
	/// bllOnGetTemplate), its code and description as the save checks them; the save writes the client as
	/// Fkey_Client and the readers find it as ClientFID, the list orders by Name (the code) and the templates
	/// sent to the sessions by Text (the description).
	/// </summary>
	[TzSetupTable(TzTable.Template)]
	public enum TzTemplateFilter
	{
		[TzField("templateID", TzFieldType.Guid)]
		TemplateID,
		templateID = TemplateID,
		ID = TemplateID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		Fkey_Client = ClientFID,
		[TzField("description", TzFieldType.String)]
		Description,
		description = Description,
		Text = Description,
		[TzField("IsDefault", TzFieldType.False)]
		IsDefault,
		[TzField("code", TzFieldType.String)]
		Name,
		[TzField("TemplateGroupFID", TzFieldType.Integer1m)]
		TemplateGroupFID,
		[TzField("TransactionTypeFID", TzFieldType.Integer1m)]
		TransactionTypeFID,
		transactionTypeFID = TransactionTypeFID
	}
}
