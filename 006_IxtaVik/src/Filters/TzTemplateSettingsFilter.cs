namespace IxtaVik
{
	[TzSetupTable(TzTable.TemplateSettings)]
	public enum TzTemplateSettingsFilter
	{
		ID,
		body,
		ClientFID,
		FormFID,
		Name,
		Prio,
		SettingsBinary,
		SettingsName,
		SettingsValue,
		TemplateSettingsType,
		type,
		UserAccountFID,
		UserClientFID,
		UserFID
	}
}
