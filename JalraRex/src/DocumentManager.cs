/*
 * Routes document operations for a client's archive through an IDocumentProvider and its
 * FilesProxy. Each operation asks the provider for fresh proxy settings, lets the provider fill
 * them and build the server file name from client, fiscal year, document or invoice number, then
 * hands name and settings, with the profile's general settings, to the FilesProxy to upload,
 * download, delete, change or find files. Listing methods turn each found proxy result back into
 * DMS file settings, starting from a serialization round trip of the profile's settings. The
 * profile object is shared state: the transaction upload and download methods write client, year
 * and number onto its TransactionSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using IxtaVik;
using TelbeNix;
using ZenveRa;
using RenvaVex;
using EldeTor;

namespace JalraRex
{
	/// <summary>
	/// Dispose disposes the provider's FilesProxy when present and nothing else.
	/// </summary>
	public class DocumentManager : IDisposable
	{
		IDocumentProvider _documentProvider;
		/// <summary>
		/// The profile whose Transaction, Receivables, Payables and Report settings are the
		/// starting point of each call; it is the same object handed to the provider's
		/// SetProviderSettings.
		/// </summary>
		DMSProfileSettings _dmsSettings;

		public DocumentManager(IDocumentProvider documentProvider, DMSProfileSettings dmsSettings)
		{
			_dmsSettings = dmsSettings;

			_documentProvider = documentProvider;
			// Runs once, before any operation, so the provider is configured with this profile for
			// every later call.
			_documentProvider.SetProviderSettings(dmsSettings);
		}

		/// <summary>
		/// Gathers the settings of each document kind, skipping null transaction, receivables or
		/// payables settings but taking every report setting (a null ReportSettings would throw in
		/// the foreach). It converts them to proxy settings and lets the FilesProxy resolve them
		/// against the general settings. Each returned proxy setting becomes a new profile-created
		/// DMS setting, so the result has one entry per proxy result and is empty when the proxy
		/// returns none.
		/// </summary>
		public List<IDMSFileSettings> GetDMSFileSettings(INetClient netClient)
		{
			List<IFileProxySettings> fileSettings = new List<IFileProxySettings>();

			if (_dmsSettings.TransactionSettings != null)
				fileSettings.Add(_dmsSettings.TransactionSettings.ToProxyFileSettings());
			if (_dmsSettings.ReceivablesSettings != null)
				fileSettings.Add(_dmsSettings.ReceivablesSettings.ToProxyFileSettings());
			if (_dmsSettings.PayablesSettings != null)
				fileSettings.Add(_dmsSettings.PayablesSettings.ToProxyFileSettings());
			foreach (IDMSReportFileSettings dmsSettings in _dmsSettings.ReportSettings)
				fileSettings.Add(dmsSettings.ToProxyFileSettings());

			List<IFileProxySettings> retVal = _documentProvider.FileProxy.GetFileSettings(_dmsSettings.GeneralSettings, fileSettings);

			List<IDMSFileSettings> dmsFileSettings = new List<IDMSFileSettings>();
			foreach (IFileProxySettings fileProxySettings in retVal)
			{
				IDMSFileSettings dmsSettings = _dmsSettings.CreateFileSettings();
				dmsSettings.FromProxyFileSettings(fileProxySettings);
				dmsFileSettings.Add(dmsSettings);
			}

			return dmsFileSettings;
		}

		/// <summary>
		/// Uploads a local file as one transaction's document. docNum must parse as an int, or
		/// int.Parse throws after the provider has filled the settings but before anything is
		/// uploaded: "12" sets DocNum to 12, while "12a" throws FormatException.
		/// </summary>
		public bool LinkTransactionDocument(INetClient netClient, string localFilePath, string targetFileName, string clientName, string fiscalYearName, string docNum, Guid transactionID)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			string serverFileName = _documentProvider.FillTransactionSettings(netClient, targetFileName, _dmsSettings.TransactionSettings, settings, clientName, fiscalYearName, docNum, transactionID);
			// These writes follow FillTransactionSettings, so that call is handed
			// TransactionSettings still holding the previous call's values. The new values stay on
			// the shared profile, where the listing methods' round trips start from them.
			_dmsSettings.TransactionSettings.ClientName = clientName;
			_dmsSettings.TransactionSettings.FiscalYearName = fiscalYearName;
			_dmsSettings.TransactionSettings.DocNum = int.Parse(docNum);

			return _documentProvider.FileProxy.UploadFile(localFilePath, serverFileName, true, GetTransactionGeneralSettings(_dmsSettings), settings, netClient);
		}

		/// <summary>
		/// Relinks an already stored document: no local file is sent, the name is built from a null
		/// file name, and ChangeFile gets both the stored document's proxy settings and the
		/// settings filled for this transaction. Unlike the upload overload, it leaves the
		/// profile's TransactionSettings untouched.
		/// </summary>
		public bool LinkTransactionDocument(INetClient netClient, IDMSTransactionFileSettings fileSettings, string clientName, string fiscalYearName, string docNum, Guid transactionID)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			string serverFileName = _documentProvider.FillTransactionSettings(netClient, null, _dmsSettings.TransactionSettings, settings, clientName, fiscalYearName, docNum, transactionID);

			return _documentProvider.FileProxy.ChangeFile(null, GetTransactionGeneralSettings(_dmsSettings), fileSettings.ToProxyFileSettings(), serverFileName, settings, netClient);
		}

		/// <summary>
		/// Downloads into localFolderPath by the provider-built name, with Guid.Empty in place of a
		/// transaction ID; docNum follows the same int.Parse rule as the upload.
		/// </summary>
		public bool GetTransactionDocument(INetClient netClient, string localFolderPath, string targetFileName, string clientName, string fiscalYearName, string docNum)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			string serverFileName = _documentProvider.FillTransactionSettings(netClient, targetFileName, _dmsSettings.TransactionSettings, settings, clientName, fiscalYearName, docNum, Guid.Empty);
			_dmsSettings.TransactionSettings.ClientName = clientName;
			_dmsSettings.TransactionSettings.FiscalYearName = fiscalYearName;
			_dmsSettings.TransactionSettings.DocNum = int.Parse(docNum);

			return _documentProvider.FileProxy.DownloadFile(localFolderPath, serverFileName, GetTransactionGeneralSettings(_dmsSettings), settings, netClient);
		}

		/// <summary>
		/// Deletes by the provider-built name and filled settings; docNum is not parsed and the
		/// profile is not written, so a non-numeric number reaches the provider unchanged.
		/// </summary>
		public bool DeleteTransactionDocument(INetClient netClient, string targetFileName, string clientName, string fiscalYearName, string docNum)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			string serverFileName = _documentProvider.FillTransactionSettings(netClient, targetFileName, _dmsSettings.TransactionSettings, settings, clientName, fiscalYearName, docNum, Guid.Empty);

			return _documentProvider.FileProxy.DeleteFile(serverFileName, GetTransactionGeneralSettings(_dmsSettings), settings, netClient);
		}

		/// <summary>
		/// Searches with an empty name, so the match rests on the filled settings alone; the result
		/// is true when at least one file is found.
		/// </summary>
		public bool IsTransactionDocumentExists(INetClient netClient, string clientName, string fiscalYearName, string docNum)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			_documentProvider.FillTransactionSettings(netClient, string.Empty, _dmsSettings.TransactionSettings, settings, clientName, fiscalYearName, docNum, Guid.Empty);
			return _documentProvider.FileProxy.FindFiles(string.Empty, GetTransactionGeneralSettings(_dmsSettings), settings, netClient).Length > 0;
		}

		/// <summary>
		/// The role picks both the invoice settings the provider fills from and the general
		/// settings for the upload.
		/// </summary>
		public bool LinkInvoiceDocument(INetClient netClient, string localFilePath, string targetFileName, string clientName, TzPersonRole personRole, string invoiceNum, Guid invoiceID)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			// Customer selects the receivables settings; any other role, None included, selects
			// the payables settings. Every invoice method here makes the same choice.
			IDMSInvoiceFileSettings commonSettings = (personRole == TzPersonRole.Customer) ? _dmsSettings.ReceivablesSettings : _dmsSettings.PayablesSettings;
			string serverFileName = _documentProvider.FillInvoiceSettings(netClient, targetFileName, commonSettings, settings, clientName, personRole, invoiceNum, invoiceID);

			return _documentProvider.FileProxy.UploadFile(localFilePath, serverFileName, true, GetInvoiceGeneralSettings(_dmsSettings, personRole), settings, netClient);
		}

		/// <summary>
		/// Relinks a stored invoice document in the same way as the transaction overload: null file
		/// name, no local file, and ChangeFile given the stored and the newly filled settings.
		/// </summary>
		public bool LinkInvoiceDocument(INetClient netClient, IDMSInvoiceFileSettings fileSettings, string clientName, TzPersonRole personRole, string invoiceNum, Guid invoiceID)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			IDMSInvoiceFileSettings commonSettings = (personRole == TzPersonRole.Customer) ? _dmsSettings.ReceivablesSettings : _dmsSettings.PayablesSettings;
			string serverFileName = _documentProvider.FillInvoiceSettings(netClient, null, commonSettings, settings, clientName, personRole, invoiceNum, invoiceID);

			return _documentProvider.FileProxy.ChangeFile(null, GetInvoiceGeneralSettings(_dmsSettings, personRole), fileSettings.ToProxyFileSettings(), serverFileName, settings, netClient);
		}

		/// <summary>
		/// Downloads into localFolderPath by the provider-built name, with Guid.Empty in place of
		/// an invoice ID.
		/// </summary>
		public bool GetInvoiceDocument(INetClient netClient, string localFolderPath, string targetFileName, string clientName, TzPersonRole personRole, string invoiceNum)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			IDMSInvoiceFileSettings commonSettings = (personRole == TzPersonRole.Customer) ? _dmsSettings.ReceivablesSettings : _dmsSettings.PayablesSettings;
			string serverFileName = _documentProvider.FillInvoiceSettings(netClient, targetFileName, commonSettings, settings, clientName, personRole, invoiceNum, Guid.Empty);

			return _documentProvider.FileProxy.DownloadFile(localFolderPath, serverFileName, GetInvoiceGeneralSettings(_dmsSettings, personRole), settings, netClient);
		}

		/// <summary>
		/// Unlike the transaction check, this search passes the provider-built name to FindFiles as
		/// well as the settings.
		/// </summary>
		public bool IsInvoiceDocumentExists(INetClient netClient, string clientName, TzPersonRole personRole, string invoiceNum)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			IDMSInvoiceFileSettings commonSettings = (personRole == TzPersonRole.Customer) ? _dmsSettings.ReceivablesSettings : _dmsSettings.PayablesSettings;
			string serverFileName = _documentProvider.FillInvoiceSettings(netClient, string.Empty, commonSettings, settings, clientName, personRole, invoiceNum, Guid.Empty);
			return _documentProvider.FileProxy.FindFiles(serverFileName, GetInvoiceGeneralSettings(_dmsSettings, personRole), settings, netClient).Length > 0;
		}

		/// <summary>
		/// Lists invoice documents as a map from settings to row. showAll passes TzPersonRole.None
		/// to the provider and onlyNotLinked passes "&lt;IsNull&gt;" as the invoice number, while
		/// the general settings still follow the requested role.
		/// </summary>
		public Dictionary<ISettings, DataRow> GetInvoiceDocuments(INetClient netClient, string clientName, TzPersonRole personRole, bool onlyNotLinked, bool showAll, IDMSInvoiceFileSettings filterSettings = null)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			IDMSInvoiceFileSettings commonSettings = (personRole == TzPersonRole.Customer) ? _dmsSettings.ReceivablesSettings : _dmsSettings.PayablesSettings;
			_documentProvider.FillInvoiceSettings(netClient, string.Empty, commonSettings, settings, clientName, (showAll) ? TzPersonRole.None : personRole, (onlyNotLinked) ? "<IsNull>" : null, Guid.Empty, filterSettings);

			Dictionary<ISettings, DataRow> retVal = new Dictionary<ISettings, DataRow>();

			// A single table backs every row: invoiceNum and personRoleFID are typed int, and
			// metadata keys add string columns when first seen.
			DataTable dataTable = new DataTable("Invoice");
			dataTable.Columns.Add("invoiceNum", typeof(int));
			dataTable.Columns.Add("personRoleFID", typeof(int));

			IFileProxySettings[] proxySettings = _documentProvider.FileProxy.FindFiles(string.Empty, GetInvoiceGeneralSettings(_dmsSettings, personRole), settings, netClient);
			foreach (IFileProxySettings proxySetting in proxySettings)
			{
				DataRow dataRow = dataTable.NewRow();
				Dictionary<string, string> metaData = _documentProvider.GetInvoiceMetaData(commonSettings, proxySetting);
				// A key first seen on a later file adds its column only then, so earlier rows hold
				// DBNull there: if only the second file carries key K, row one reads DBNull for K.
				foreach (string key in metaData.Keys)
				{
					if (!dataTable.Columns.Contains(key))
						dataTable.Columns.Add(key);
					dataRow[key] = metaData[key];
				}
				dataTable.Rows.Add(dataRow);

				// The round trip through Settings serialization gives the object that
				// FromProxyFileSettings fills, so the profile's own receivables or payables
				// settings are never passed to that call, and each dictionary key is built
				// separately.
				IDMSInvoiceFileSettings dmsSettings = Settings.Deserialize<IDMSInvoiceFileSettings>(Settings.Serialize<IDMSInvoiceFileSettings>(commonSettings));
				dmsSettings.FromProxyFileSettings(proxySetting);

				// invoiceNum stays DBNull for files whose parsed number is zero or negative.
				if (dmsSettings.InvoiceNum > 0)
					dataRow["invoiceNum"] = dmsSettings.InvoiceNum;
				// personRoleFID records the requested role even when showAll widened the
				// provider's filter to None.
				dataRow["personRoleFID"] = (int)personRole;

				// Dictionary.Add throws ArgumentException if an equal key is already present.
				retVal.Add(dmsSettings, dataRow);
			}

			return retVal;
		}

		/// <summary>
		/// fiscalYear is not used on either showAll path: the local path takes years from the
		/// database and the other path passes null.
		/// </summary>
		public Dictionary<ISettings, DataRow> GetTransactionDocuments(INetClient netClient, string clientName, string fiscalYear, bool onlyNotLinked, bool showAll, IDMSTransactionFileSettings filterSettings = null)
		{
			// The local archive's client folder also holds the invoices' and reports' folders: showAll
			// lists there each fiscal year of the client as one year is listed.
			if (showAll && _documentProvider is LocalDocumentProvider)
			{
				Dictionary<ISettings, DataRow> documents = new Dictionary<ISettings, DataRow>();
				// Fiscal years are selected by netClient.ClientID as firm, reading only the name;
				// clientName just flows into the recursive calls.
				TzDBManager dbm = new TzDBManager(netClient);
				dbm.Table = TzTable.FiscalYear;
				dbm.SelFlt |= TzFiscalYearFilter.Name;
				dbm.Criteria.Add(TzFiscalYearFilter.FirmFID, TzSQLOperator.eq, netClient.ClientID);
				TzDataTable years;
				// If dbSelect returns anything but NoError, the empty dictionary is returned. Each
				// year recurses with showAll false, so the recursion goes one level deep, and a
				// key met twice across years makes Add throw.
				if (dbm.dbSelect(out years) == TzCommandError.NoError)
					foreach (TzDataRow year in years.Rows)
						foreach (KeyValuePair<ISettings, DataRow> document in GetTransactionDocuments(netClient, clientName, year[TzFiscalYearFilter.Name].StringTrimValue, onlyNotLinked, false, filterSettings))
							documents.Add(document.Key, document.Value);
				return documents;
			}

			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			IDMSTransactionFileSettings commonSettings = _dmsSettings.TransactionSettings;
			// A null fiscal year lists every year of a list provider when showAll is set. "<IsNull>" selects files
			// with no document number when onlyNotLinked is set; the listing looks for the file name
			// it gives (the list providers' empty one, the local archive's "IsNull.zip").
			string serverFileName = _documentProvider.FillTransactionSettings(netClient, string.Empty, commonSettings, settings, clientName, (showAll) ? null : fiscalYear, (onlyNotLinked) ? "<IsNull>" : null, Guid.Empty, filterSettings);

			Dictionary<ISettings, DataRow> retVal = new Dictionary<ISettings, DataRow>();

			// docNum is typed int and fiscalYearName string; metadata keys add string columns as
			// in the invoice listing.
			DataTable dataTable = new DataTable("Transaction");
			dataTable.Columns.Add("docNum", typeof(int));
			dataTable.Columns.Add("fiscalYearName", typeof(string));

			// FindFiles gets the provider's name here. With the local provider and onlyNotLinked
			// off, that name is null because docNum was passed as null.
			IFileProxySettings[] proxySettings = _documentProvider.FileProxy.FindFiles(serverFileName, GetTransactionGeneralSettings(_dmsSettings), settings, netClient);
			foreach (IFileProxySettings proxySetting in proxySettings)
			{
				DataRow dataRow = dataTable.NewRow();
				Dictionary<string, string> metaData = _documentProvider.GetTransactionMetaData(commonSettings, proxySetting);
				foreach (string key in metaData.Keys)
				{
					if (!dataTable.Columns.Contains(key))
						dataTable.Columns.Add(key);
					dataRow[key] = metaData[key];
				}
				dataTable.Rows.Add(dataRow);

				// Same round trip as the invoice listing: each result starts from
				// TransactionSettings, including any values the upload or download methods wrote
				// there, before the file's own values are applied.
				IDMSTransactionFileSettings dmsSettings = Settings.Deserialize<IDMSTransactionFileSettings>(Settings.Serialize<IDMSTransactionFileSettings>(commonSettings));
				dmsSettings.FromProxyFileSettings(proxySetting);

				// docNum stays DBNull when the parsed number is not positive.
				if (dmsSettings.DocNum > 0)
					dataRow["docNum"] = dmsSettings.DocNum;
				// The row gets the file's own fiscal year. With showAll every row shows the year
				// of its own file.
				dataRow["fiscalYearName"] = dmsSettings.FiscalYearName;

				retVal.Add(dmsSettings, dataRow);
			}

			return retVal;
		}

		/// <summary>
		/// Returns the first file FindFiles reports, without checking its number, or null when none
		/// is found; the int reaches the provider as its ToString form.
		/// </summary>
		public ISettings GetInvoiceDocument(INetClient netClient, string clientName, TzPersonRole personRole, int invoiceNum)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			IDMSInvoiceFileSettings commonSettings = (personRole == TzPersonRole.Customer) ? _dmsSettings.ReceivablesSettings : _dmsSettings.PayablesSettings;
			string serverFileName = _documentProvider.FillInvoiceSettings(netClient, string.Empty, commonSettings, settings, clientName, personRole, invoiceNum.ToString(), Guid.Empty);
			IFileProxySettings[] proxySettings = _documentProvider.FileProxy.FindFiles(serverFileName, GetInvoiceGeneralSettings(_dmsSettings, personRole), settings, netClient);

			if (proxySettings.Length > 0)
			{
				IDMSInvoiceFileSettings dmsSettings = Settings.Deserialize<IDMSInvoiceFileSettings>(Settings.Serialize<IDMSInvoiceFileSettings>(commonSettings));
				dmsSettings.FromProxyFileSettings(proxySettings[0]);
				return dmsSettings;
			}

			return null;
		}

		/// <summary>
		/// Deletes by the provider-built name; nothing on the profile changes.
		/// </summary>
		public bool DeleteInvoiceDocument(INetClient netClient, string targetFileName, string clientName, TzPersonRole personRole, string invoiceNum)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			IDMSInvoiceFileSettings commonSettings = (personRole == TzPersonRole.Customer) ? _dmsSettings.ReceivablesSettings : _dmsSettings.PayablesSettings;
			string serverFileName = _documentProvider.FillInvoiceSettings(netClient, targetFileName, commonSettings, settings, clientName, personRole, invoiceNum, Guid.Empty);

			return _documentProvider.FileProxy.DeleteFile(serverFileName, GetInvoiceGeneralSettings(_dmsSettings, personRole), settings, netClient);
		}

		/// <summary>
		/// fileSettings is assigned before the upload, so the caller gets the filled settings even
		/// when UploadFile returns false. The provider fills from the reportSettings argument, not
		/// from a profile entry.
		/// </summary>
		public bool LinkReportDocument(INetClient netClient, string localFilePath, string targetFileName, string clientName, int reportCollectionID, IDMSReportFileSettings reportSettings, out IFileProxySettings fileSettings)
		{
			fileSettings = _documentProvider.CreateFileSettings();
			string serverFileName = _documentProvider.FillReportSettings(netClient, targetFileName, reportSettings, fileSettings, clientName, reportCollectionID);

			return _documentProvider.FileProxy.UploadFile(localFilePath, serverFileName, true, GetGeneralSettings(_dmsSettings, reportSettings), fileSettings, netClient);
		}

		/// <summary>
		/// Passes an empty server name, so the file is identified by the given settings' proxy form
		/// alone.
		/// </summary>
		public bool GetDocument(INetClient netClient, string localFolderPath, IDMSFileSettings fileSettings)
		{
			return _documentProvider.FileProxy.DownloadFile(localFolderPath, string.Empty, GetGeneralSettings(_dmsSettings, fileSettings), fileSettings.ToProxyFileSettings(), netClient);
		}

		/// <summary>
		/// Lists the transaction files of one fiscal year, passing an empty docNum rather than null
		/// and an empty name to FindFiles, so the match rests on the filled settings.
		/// </summary>
		public List<IDMSTransactionFileSettings> GetTransactions(INetClient netClient, string clientName, string fiscalYear)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			IDMSTransactionFileSettings commonSettings = _dmsSettings.TransactionSettings;
			_documentProvider.FillTransactionSettings(netClient, string.Empty, commonSettings, settings, clientName, fiscalYear, string.Empty, Guid.Empty);

			IFileProxySettings[] proxySettings = _documentProvider.FileProxy.FindFiles(string.Empty, GetTransactionGeneralSettings(_dmsSettings), settings, netClient);
			List<IDMSTransactionFileSettings> dmsSettings = new List<IDMSTransactionFileSettings>();
			foreach (IFileProxySettings proxySetting in proxySettings)
			{
				IDMSTransactionFileSettings dmsSetting = Settings.Deserialize<IDMSTransactionFileSettings>(Settings.Serialize<IDMSTransactionFileSettings>(commonSettings));
				dmsSetting.FromProxyFileSettings(proxySetting);
				dmsSettings.Add(dmsSetting);
			}

			return dmsSettings;
		}

		/// <summary>
		/// FindFiles may return several files; the first whose DocNum prints equal to docNum wins,
		/// otherwise null. The comparison is on strings, so "007" never matches DocNum 7, whose
		/// ToString is "7".
		/// </summary>
		public IDMSTransactionFileSettings GetTransaction(INetClient netClient, string clientName, string fiscalYear, string docNum)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			IDMSTransactionFileSettings commonSettings = _dmsSettings.TransactionSettings;
			_documentProvider.FillTransactionSettings(netClient, string.Empty, commonSettings, settings, clientName, fiscalYear, docNum, Guid.Empty);

			IFileProxySettings[] proxySettings = _documentProvider.FileProxy.FindFiles(string.Empty, GetTransactionGeneralSettings(_dmsSettings), settings, netClient);
			List<IDMSTransactionFileSettings> dmsSettings = new List<IDMSTransactionFileSettings>();
			foreach (IFileProxySettings proxySetting in proxySettings)
			{
				IDMSTransactionFileSettings dmsSetting = Settings.Deserialize<IDMSTransactionFileSettings>(Settings.Serialize<IDMSTransactionFileSettings>(commonSettings));
				dmsSetting.FromProxyFileSettings(proxySetting);
				if (dmsSetting.DocNum.ToString() == docNum)
					return dmsSetting;
			}

			return null;
		}

		/// <summary>
		/// Same listing as GetTransactions, using the role's invoice settings.
		/// </summary>
		public List<IDMSInvoiceFileSettings> GetInvoices(INetClient netClient, string clientName, TzPersonRole personRole)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			IDMSInvoiceFileSettings commonSettings = (personRole == TzPersonRole.Customer) ? _dmsSettings.ReceivablesSettings : _dmsSettings.PayablesSettings;
			_documentProvider.FillInvoiceSettings(netClient, string.Empty, commonSettings, settings, clientName, personRole, string.Empty, Guid.Empty);

			IFileProxySettings[] proxySettings = _documentProvider.FileProxy.FindFiles(string.Empty, GetInvoiceGeneralSettings(_dmsSettings, personRole), settings, netClient);
			List<IDMSInvoiceFileSettings> dmsSettings = new List<IDMSInvoiceFileSettings>();
			foreach (IFileProxySettings proxySetting in proxySettings)
			{
				IDMSInvoiceFileSettings dmsSetting = Settings.Deserialize<IDMSInvoiceFileSettings>(Settings.Serialize<IDMSInvoiceFileSettings>(commonSettings));
				dmsSetting.FromProxyFileSettings(proxySetting);
				dmsSettings.Add(dmsSetting);
			}

			return dmsSettings;
		}

		/// <summary>
		/// Returns the first file whose InvoiceNum.ToString() equals invoiceNum, so a padded "0042"
		/// finds nothing; returns null when no file matches.
		/// </summary>
		public IDMSInvoiceFileSettings GetInvoice(INetClient netClient, string clientName, TzPersonRole personRole, string invoiceNum)
		{
			IFileProxySettings settings = _documentProvider.CreateFileSettings();
			IDMSInvoiceFileSettings commonSettings = (personRole == TzPersonRole.Customer) ? _dmsSettings.ReceivablesSettings : _dmsSettings.PayablesSettings;
			_documentProvider.FillInvoiceSettings(netClient, string.Empty, commonSettings, settings, clientName, personRole, invoiceNum, Guid.Empty);

			IFileProxySettings[] proxySettings = _documentProvider.FileProxy.FindFiles(string.Empty, GetInvoiceGeneralSettings(_dmsSettings, personRole), settings, netClient);
			List<IDMSInvoiceFileSettings> dmsSettings = new List<IDMSInvoiceFileSettings>();
			foreach (IFileProxySettings proxySetting in proxySettings)
			{
				IDMSInvoiceFileSettings dmsSetting = Settings.Deserialize<IDMSInvoiceFileSettings>(Settings.Serialize<IDMSInvoiceFileSettings>(commonSettings));
				dmsSetting.FromProxyFileSettings(proxySetting);
				if (dmsSetting.InvoiceNum.ToString() == invoiceNum)
					return dmsSetting;
			}

			return null;
		}

		private IDMSGeneralSettings GetGeneralSettings(DMSProfileSettings settings, IDMSFileSettings fileSettings)
		{
			return settings.GeneralSettings;
		}

		private IDMSGeneralSettings GetTransactionGeneralSettings(DMSProfileSettings settings)
		{
			return GetGeneralSettings(settings, settings.TransactionSettings);
		}

		private IDMSGeneralSettings GetInvoiceGeneralSettings(DMSProfileSettings settings, TzPersonRole personRole)
		{
			return GetGeneralSettings(settings, (personRole == TzPersonRole.Customer) ? settings.ReceivablesSettings : settings.PayablesSettings);
		}

		/// <summary>
		/// Disposes only the FilesProxy, skipping it when null; the provider object and the profile
		/// are left as they are.
		/// </summary>
		public void Dispose()
		{
			if (_documentProvider.FileProxy != null)
				_documentProvider.FileProxy.Dispose();
		}
	}
}
