namespace IxtaVik
{
	[TzSetupTable(TzTable.TemplateSettings)]
	public enum TzTemplateSettingsFilter
	{
		body,
		ClientFID,
		FormFID,
		ID,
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
