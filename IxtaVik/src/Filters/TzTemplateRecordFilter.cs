namespace IxtaVik
{
	/// <summary>
	/// A record of a transaction template (the editor's control values, as bllOnSaveTemplate checks them); the
	/// template it belongs to is written as Fkey_Template and read as TemplateGUID (bllOnGetTemplate) or, by the
	/// import, TemplateFID: one column.
	/// </summary>
	[TzSetupTable(TzTable.TemplateRecord)]
	public enum TzTemplateRecordFilter
	{
		[TzField("TemplateRecordID", TzFieldType.Integer1m)]
		ID,
		[TzField("templateFID", TzFieldType.Guid)]
		TemplateFID,
		Fkey_Template = TemplateFID,
		TemplateGUID = TemplateFID,
		[TzField("Name", TzFieldType.String)]
		Name,
		[TzField("sessionIndex", TzFieldType.Integer0)]
		SessionIndex,
		[TzField("orderID", TzFieldType.Integer0)]
		OrderID,
		[TzField("controlID", TzFieldType.Integer0)]
		ControlID,
		[TzField("controlValue", TzFieldType.String)]
		ControlValue,
		[TzField("actionID", TzFieldType.Integer0)]
		ActionID
	}
}
