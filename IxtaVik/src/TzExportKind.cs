namespace IxtaVik
{
	public enum TzExportKind
	{
		Add,
		All,
		Client,
		Compact,
		CompleteSystem,
		Custom,
		DATABASE,
		ekFiscalYear,
		ekMandalink,
		EXPORT_CLIENT_FY,
		EXPORT_CLIENT_FYMANDALINK,
		ExportBackup,
		ExportClient,
		ExportIntegrity,
		ExportNewClient,
		ExportObjectWithConfiguration,
		FiscalYear,
		fiscalYear = FiscalYear,
		Full,
		MandaLink,
		Mandalink = MandaLink,
		mandalink = MandaLink,
		Margin,
		Migration,
		MODULE,
		OnlyFiscalYear,
		OnlyOneFiscalYearFromMandalink,
		OnlySelectedFiscalYear,
		Party,
		Range,
		ReplaceCompany,
		SingleClient,
		Unexported
	}
}
