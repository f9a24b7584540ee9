using System;
using System.Windows.Forms;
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
		/// <summary>The template's key (its row's Guid).</summary>
		public Guid GUID;
		/// <summary>The system data (users, settings) go with it: checked, unchecked or as the data says.</summary>
		public CheckState SystemDataState = CheckState.Indeterminate;
		public bool WithUserData = true;
		public bool isRestore;
		public bool isMigration;

		/// <summary>Takes the settings a TemplateSettings row stores (its XML text in SettingsValue).</summary>
		public void FillData(TzDataRow row)
		{
			TzConfigManager.Deserialize(this, row[TzTemplateSettingsFilter.SettingsValue].StringTrimValue);
		}

		/// <summary>The settings as the XML text a TemplateSettings row stores.</summary>
		public string Save()
		{
			return TzConfigManager.Serialize(this);
		}
	}

	public partial class TzImportSettings : TzTemplateSettings
	{
		/// <summary>An import covers every table of the data model unless it names its tables.</summary>
		public TzImportSettings()
		{
			TableFilter = TzTypesSettings.DefaultTableFilter;
		}

		/// <summary>Name of the parser's result files (.xml and .log).</summary>
		public string parserName = "Parser";
		/// <summary>The file the data is imported from.</summary>
		public string DataPath = string.Empty;
		/// <summary>Culture numbers and dates of the source are read in.</summary>
		public string CultureName = System.Globalization.CultureInfo.CurrentCulture.Name;
		/// <summary>Keep the parser's files in ParsingFolder instead of the temporary folder.</summary>
		public bool IsSaveParsingFiles;
		public string ParsingFolder;
		/// <summary>Open items take the booking date instead of the document date.</summary>
		public bool UseFibuDatum;
		public TzImportKind ImportKind;
		/// <summary>The client (ledger) the import goes into; empty: the one the data names.</summary>
		public string ImportClient = string.Empty;
		/// <summary>The database (its ID) an import of kind DATABASE reads.</summary>
		public string DBStorage;
		public bool withConfirmation = true;
		public bool ignoreErrors;
		/// <summary>The imported file is renamed to .bak afterwards.</summary>
		public bool IsRenameFileToBAK;
		public bool IsGLImport;
		public bool VATSimplified;
		public bool UseCustomStartNumbers;
		/// <summary>Start numbers of addresses, receivables and payables (UseCustomStartNumbers).</summary>
		public int AddressNum;
		public int ReceivablesNum;
		public int PayablesNum;
		public int UpdateNumRangeFID = -1;
		public Guid TemplateClientGuid;
		public bool ReplaceBookingText;
		public bool IsAutoSetContraAccount;
		public TzDocHandlingKind DocHandlingKind;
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
		/// <summary>An export covers every table of the data model unless it names its tables.</summary>
		public TzExportSettings()
		{
			TableFilter = TzTypesSettings.DefaultTableFilter;
		}

		public bool IsVATConvert;
		public TzVATConversionKind ExportVatConversionKind;
		public string VatConvertPath;
		public TzExportKind ExportKind = TzExportKind.Custom;
		public bool IsExportDocs;
		public bool IsAnonymized;
		public DateTime MandalinkDocDate = DateTime.MinValue;
		public DateTime MandalinkModifyDate = DateTime.MinValue;
	}
}
