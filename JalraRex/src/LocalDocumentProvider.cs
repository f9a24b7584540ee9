/*
 * Stores documents in a local archive folder tree through a FileManager rooted at the given path,
 * or at the server's configured ArchivePath by default. Each Fill method marks the settings to
 * start at the client's root folder, appends one folder part, and returns the sanitized number or
 * report name plus ".zip" as the file name. Transactions go under their fiscal year name, invoices
 * under "Receivables" for Customer and "Payables" for any other role, and reports under "Reports"
 * with a dates subfolder. Both metadata methods return empty dictionaries, so listings get no
 * extra columns.
 */
using System;
using System.Collections.Generic;
using RenvaVex;
using TelbeNix;
using EldeTor;
using System.IO;
using IxtaVik;

namespace JalraRex
{
	public class LocalDocumentProvider : IDocumentProvider
	{
		LocalFilesProxy _fileProxy;
		FileManager _fileManager;

		public LocalDocumentProvider() : this(TzServer.Settings.Current.ArchivePath)
		{
		}

		public LocalDocumentProvider(string rootPath)
		{
			_fileManager = new FileManager(rootPath);
			_fileProxy = new LocalFilesProxy(_fileManager);
		}

		public FilesProxy FileProxy
		{
			get { return _fileProxy; }
		}

		public IFileProxySettings CreateFileSettings()
		{
			return new ServerFilesProxySettings();
		}

		public string FillTransactionSettings(IxtaVik.INetClient netClient, string fileName, IDMSTransactionFileSettings transactionDMSSettings, ISettings settings, string clientName, string fiscalYearName, string docNum, Guid transactionID, IDMSTransactionFileSettings filterSettings = null)
		{
			(settings as LocalFilesProxySettings).UseClientRoot = true;
			(settings as LocalFilesProxySettings).UseDatesSubFolder = false;

			(settings as LocalFilesProxySettings).FileParts.Add(_fileManager.RemoveIllegalCharacters(fiscalYearName));

			// A null number yields a null name, as used for listing; "12" yields "12.zip" if it
			// holds no illegal characters.
			return (docNum != null) ? _fileManager.RemoveIllegalCharacters(docNum) + ".zip" : null;
		}

		public string FillInvoiceSettings(IxtaVik.INetClient netClient, string fileName, IDMSInvoiceFileSettings invoiceDMSSettings, ISettings settings, string clientName, TzPersonRole personRole, string invoiceNum, Guid invoiceID, IDMSInvoiceFileSettings filterSettings = null)
		{
			(settings as LocalFilesProxySettings).UseClientRoot = true;
			(settings as LocalFilesProxySettings).UseDatesSubFolder = false;

			(settings as LocalFilesProxySettings).FileParts.Add(_fileManager.RemoveIllegalCharacters((personRole == TzPersonRole.Customer) ? "Receivables" : "Payables"));

			return (invoiceNum != null) ? _fileManager.RemoveIllegalCharacters(invoiceNum) + ".zip" : null;
		}

		/// <summary>
		/// The local archive takes nothing from the profile.
		/// </summary>
		public void SetProviderSettings(DMSProfileSettings settings) { }

		public string FillReportSettings(IxtaVik.INetClient netClient, string fileName, IDMSReportFileSettings reportDMSSettings, ISettings settings, string clientName, int reportCollectionID)
		{
			(settings as LocalFilesProxySettings).UseClientRoot = true;
			(settings as LocalFilesProxySettings).UseDatesSubFolder = true;

			(settings as LocalFilesProxySettings).FileParts.Add("Reports");

			// The report keeps its base name but always ends in .zip: "summary.pdf" gives
			// "summary.zip" when no characters are removed.
			return _fileManager.RemoveIllegalCharacters(System.IO.Path.GetFileNameWithoutExtension(fileName)) + ".zip";
		}

		public Dictionary<string, string> GetInvoiceMetaData(IDMSInvoiceFileSettings dmsSettings, ISettings fileSettings)
		{
			return new Dictionary<string, string>();
		}

		public Dictionary<string, string> GetTransactionMetaData(IDMSTransactionFileSettings dmsSettings, ISettings fileSettings)
		{
			return new Dictionary<string, string>();
		}
	}
}
