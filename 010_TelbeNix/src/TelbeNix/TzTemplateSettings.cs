using IxtaVik;

namespace TelbeNix
{
	/// <summary>
	/// Settings of an import or export template. Partial: this part holds what the ATM parsers read;
	/// the members the server's template handling uses belong in further parts.
	/// </summary>
	public partial class TzTemplateSettings
	{
		/// <summary>The tables the template covers.</summary>
		public TzFilter TableFilter = new TzFilter();
		/// <summary>The template's name (templates are found by it).</summary>
		public string Name = string.Empty;
	}

	public partial class TzImportSettings : TzTemplateSettings
	{
		/// <summary>Name of the parser's result files (.xml and .log).</summary>
		public string parserName = "Parser";
		/// <summary>The name of the client the data is imported into.</summary>
		public string ImportClient = string.Empty;
		/// <summary>The file the data is imported from.</summary>
		public string DataPath = string.Empty;
		/// <summary>Culture numbers and dates of the source are read in.</summary>
		public string CultureName = System.Globalization.CultureInfo.CurrentCulture.Name;
		/// <summary>Keep the parser's files in ParsingFolder instead of the temporary folder.</summary>
		public bool IsSaveParsingFiles;
		public string ParsingFolder;
		/// <summary>Open items take the booking date instead of the document date.</summary>
		public bool UseFibuDatum;
	}

	/// <summary>How VAT codes are converted for an export.</summary>
	public enum TzVATConversionKind
	{
		None,
		/// <summary>By the conversion file VatConvertPath.</summary>
		File
	}

	public partial class TzExportSettings : TzTemplateSettings
	{
		public bool IsVATConvert;
		public TzVATConversionKind ExportVatConversionKind;
		public string VatConvertPath;
	}
}
