namespace IxtaVik
{
	[TzSetupTable(TzTable.TemplateSettings)]
	public enum TzTemplateSettingsFilter
	{
		[TzField("ID", TzFieldType.Guid)]
		ID,
		body,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		FormFID,
		[TzField("Name", TzFieldType.String)]
		Name,
		Prio,
		SettingsBinary,
		[TzField("SettingsName", TzFieldType.String)]
		SettingsName,
		[TzField("SettingsValue", TzFieldType.String)]
		SettingsValue,
		[TzField("TemplateSettingsType", TzFieldType.Integer0)]
		TemplateSettingsType,
		type,
		[TzField("UserAccountFID", TzFieldType.Integer1m)]
		UserAccountFID,
		UserClientFID,
		UserFID
	}
}
