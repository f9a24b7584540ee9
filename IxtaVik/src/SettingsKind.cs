namespace IxtaVik
{
	public enum SettingsKind
	{
		ObbenixXMLWizard,
		Server,
		skRestServerApp,
		TzSettings_ExcelAddin
	}
}
