/*
 * Links accounting records (transactions and invoices) to files held in a document management
 * store, and keeps each record's HasDocument flag in step with what the store reports. Command
 * handlers read their parameters from a one-row input table, check access and DMS activation
 * through CheckDMS, and resolve the record's client, fiscal year and number through
 * GetTransactionDocumentMetaData. They then pick a DocumentManager for the transaction,
 * receivables or payables profile in the client's stored DMS config. Files travel as zipped query
 * attachments, unpacked into or packed from per-call temporary folders. Bulk migration and sync
 * walk every stored file of a client, match it to database rows by number, and report progress and
 * per-row errors through DocumentsProcess; a second group of helpers packs, unpacks, renames and
 * removes client folders under the server's archive path.
 */
#pragma warning disable 162, 219, 414
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;

using ZenveRa;
using ICSharpCode.SharpZipLib.Zip;

using RenvaVex;
using IxtaVik;
using TelbeNix;
using EldeTor;
using JalraRex.Utils;



namespace JalraRex
{
	/// <summary>
	/// Holds no mutable static state, only constants, so each method works from its arguments, the
	/// session object and the server settings alone.
	/// </summary>
	static class OnTransactionFileManager
	{
		/// <summary>
		/// Extension of the temporary archives built from a client folder; the archive takes the
		/// sanitized client name, so a sanitized name X gives X.zip.
		/// </summary>
		private const string defExt = ".zip";
		/// <summary>
		/// Archive subfolder for customer invoice files; GetFilePaths reads files from it and
		/// ArchiveDataSet writes zip entries under the same name.
		/// </summary>
		private const string defReceivables = "Receivables";
		/// <summary>
		/// Archive subfolder for vendor invoice files, used the same way as the receivables folder.
		/// </summary>
		private const string defPayables = "Payables";
		/// <summary>
		/// File name of the temporary archive that ArchiveRootFolder builds from the whole archive
		/// path.
		/// </summary>
		private const string archiveFileName = "Archive.zip";
	// *** Read methods ***
		internal static TzCommandError GetTransactionDocument(TzNetClient TZ_CI)
		{
			// Command handler that sends a record's linked file back as a zipped attachment named
			// documentFile. The record is treated as a transaction unless its metadata yields no
			// doc number, in which case the invoice's receivables or payables store is used. It
			// needs one Transaction input row with invoiceID and transactionID, and select access
			// on the automation area.
			TzCommandError err = TzCommandError.GenericError;
			// The input table and its columns are validated before anything reads them, so the
			// Guid casts below read columns that the check has already accepted.
			if ((err = SQLTransaction.CheckOnInputValues(
				TZ_CI.ds_in, "Transaction", 1, "invoiceID", 	  typeof(Guid), "transactionID", typeof(Guid))) != TzCommandError.NoError)
				return err;
			if (!TZ_CI.Access(TzAccessArea.bprcAutomation, TzAccessMethod.amSelect))
				return TzCommandError.NoPermission;

			int clientID;
			// With no client name, CheckDMS works on the session's own client; it returns
			// DMSNotActivated when that client has no usable DMS.
			if ((err = CheckDMS(TZ_CI, out clientID)) != TzCommandError.NoError)
				return err;

			Guid transactionID = (Guid)TZ_CI.ds_in.Tables["Transaction"].Rows[0]["transactionID"];
			Guid invoiceID = (Guid)TZ_CI.ds_in.Tables["Transaction"].Rows[0]["invoiceID"];

			string clientName = null;
			string fiscalYearName = null;
			string docNum = null;
			string invoiceNum = null;
			TzPersonRole personRole = TzPersonRole.Empty;
			// The metadata decides the branch below: docNum is non-null only for a non-invoice
			// transaction, otherwise invoiceNum and personRole come from the invoice.
			if ((err = GetTransactionDocumentMetaData(TZ_CI, transactionID, invoiceID, out clientName, out fiscalYearName, out personRole,
				out docNum, out invoiceNum)) != TzCommandError.NoError)
				return err;

			// A fresh GUID-named temp folder per call, so the one file the store writes there is
			// the only entry and can be taken as index 0 further down.
			string rootTempPath = TzTypesSettings.GetTempDirectory(true, Guid.NewGuid().ToString());

			DocumentManager documentManager;
			bool isSucceed;
			TzDBManager dbm = new TzDBManager(TZ_CI);
			if (docNum != null)
			{
				if ((err = GetTransactionDocumentManager(TZ_CI, clientID, false, out documentManager)) != TzCommandError.NoError)
					return err;

				// The store writes the found file into rootTempPath and reports whether it found
				// one.
				isSucceed = documentManager.GetTransactionDocument(TZ_CI, rootTempPath, null, clientName, fiscalYearName, docNum);

				// HasDocument is written before the result is checked, so a file the store no
				// longer holds clears the flag and a found file sets it back to true.
				dbm.Table = TzTable.Transaction;
				dbm.UpdFlt |= TzTransactionFilter.HasDocument;
				dbm.DataRow[TzTransactionFilter.HasDocument].Value = isSucceed;
				dbm.Criteria.Add(TzTransactionFilter.GUID, TzSQLOperator.eq, transactionID);
				if ((err = dbm.dbUpdate()) != TzCommandError.NoError)
					return err;
			}
			else
			{
				if ((err = GetInvoiceDocumentManager(TZ_CI, clientID, personRole, false, out documentManager)) != TzCommandError.NoError)
					return err;

				isSucceed = documentManager.GetInvoiceDocument(TZ_CI, rootTempPath, null, clientName, personRole, invoiceNum);

				dbm.Table = TzTable.Invoice;
				dbm.UpdFlt |= TzInvoiceFilter.HasDocument;
				dbm.DataRow[TzInvoiceFilter.HasDocument].Value = isSucceed;
				dbm.Criteria.Add(TzInvoiceFilter.GUID, TzSQLOperator.eq, invoiceID);
				if ((err = dbm.dbUpdate()) != TzCommandError.NoError)
					return err;
			}

			// Reached only after the flag update, so a missing file returns SearchFileError with
			// the database already brought in line with the store.
			if (!isSucceed)
				return TzCommandError.SearchFileError;

			string tempPath = TzTypesSettings.GetTempFileName(false);
			// Level 0 packs the file without compressing it; the temp folder is removed once its
			// single file has been zipped.
			TzUtils.ZipFile(0, Directory.GetFiles(rootTempPath)[0], tempPath);
			Directory.Delete(rootTempPath, true);


			// documentFile is the same attachment name that LinkTransactionDocument and UploadFile
			// read from incoming queries.
			TzQueryAttachment attach = new TzQueryAttachment("documentFile", tempPath, false, 0);
			attach.removable = true;
			TZ_CI.sendQuery.Attachments.Add(attach);
			return TzCommandError.NoError;
		}
		/// <summary>
		/// Command handler that links, replaces or removes the file attached to a transaction or
		/// invoice. The input row gives the record IDs and withReplace; an optional fileSettings
		/// string points at a file already in the store, and only when it is absent is an optional
		/// unlink flag read. Otherwise the file arrives as the zipped documentFile attachment.
		/// Insert access on the automation area is required.
		/// </summary>
		internal static TzCommandError LinkTransactionDocument(TzNetClient TZ_CI)
		{
			TzCommandError err = TzCommandError.GenericError;
			if ((err = SQLTransaction.CheckOnInputValues(
				TZ_CI.ds_in, "Transaction", 1, "transactionID", 	  typeof(Guid), "invoiceID", typeof(Guid), "withReplace", typeof(Boolean))) != TzCommandError.NoError)
				return err;
			if (!TZ_CI.Access(TzAccessArea.bprcAutomation, TzAccessMethod.amInsert))
				return TzCommandError.NoPermission;

			IDMSFileSettings dmsFileSettings = null;
			Guid transactionID = (Guid)TZ_CI.ds_in.Tables["Transaction"].Rows[0]["transactionID"];
			Guid invoiceID = (Guid)TZ_CI.ds_in.Tables["Transaction"].Rows[0]["invoiceID"];
			Boolean withReplace = (Boolean)TZ_CI.ds_in.Tables["Transaction"].Rows[0]["withReplace"];
			// Stays false when the unlink column is absent or fileSettings was supplied, so
			// sending settings means a link, never an unlink.
			Boolean unlink = false;

			// A failed check here is not an error; it only means the caller sent no fileSettings
			// column, and the code falls back to the unlink flag.
			if (SQLTransaction.CheckOnInputValues(
				TZ_CI.ds_in, "Transaction", 1, "fileSettings", typeof(String), -1) == TzCommandError.NoError)
			{
				dmsFileSettings = Settings.Deserialize<IDMSFileSettings>(
					(String)TZ_CI.ds_in.Tables["Transaction"].Rows[0]["fileSettings"]);
			}
			else
			{
				if (SQLTransaction.CheckOnInputValues(
					TZ_CI.ds_in, "Transaction", 1, "unlink", typeof(Boolean)) == TzCommandError.NoError)
				{
					unlink = (Boolean)TZ_CI.ds_in.Tables["Transaction"].Rows[0]["unlink"];
				}
			}

			// Without replace, a record whose HasDocument is already true is refused with
			// LinkedDocumentExists; an unlink skips this guard because it needs an existing link.
			if (!unlink && !withReplace)
			{
				// Uses the DBM held by the session's sqlHelper; Guid.Empty as invoiceID selects
				// the transaction row, any other value the invoice row.
				TzDBManager dbm = TZ_CI.sqlHelper.DBM;
				if (invoiceID == Guid.Empty)
				{
					dbm.Table = TzTable.Transaction;
					dbm.SelFlt |= TzTransactionFilter.HasDocument;
					dbm.Criteria.Add(TzTransactionFilter.GUID, TzSQLOperator.eq, transactionID);
					// Selecting by GUID together with HasDocument = true returns a row only when
					// that record is already linked.
					dbm.Criteria.Add(TzTransactionFilter.HasDocument, TzSQLOperator.eq, true);

					TzDataTable transactions;
					if ((err = dbm.dbSelect(out transactions)) != TzCommandError.NoError)
						return err;

					if (transactions.Rows.Count > 0)
						return TzCommandError.LinkedDocumentExists;
				}
				else
				{
					dbm.Table = TzTable.Invoice;
					dbm.SelFlt |= TzInvoiceFilter.HasDocument;
					dbm.Criteria.Add(TzInvoiceFilter.GUID, TzSQLOperator.eq, invoiceID);
					dbm.Criteria.Add(TzInvoiceFilter.HasDocument, TzSQLOperator.eq, true);

					TzDataTable invoices;
					if ((err = dbm.dbSelect(out invoices)) != TzCommandError.NoError)
						return err;

					if (invoices.Rows.Count > 0)
						return TzCommandError.LinkedDocumentExists;
				}
			}

			String filePath = null;
			String rootTempPath = null;
			TzQueryAttachment attachment = null;

			// Only a new upload needs the attachment: it is unzipped into its own temp folder and
			// filePath becomes the extracted file.
			if (!unlink && dmsFileSettings == null)
			{
				rootTempPath = TzTypesSettings.GetTempDirectory(true, Guid.NewGuid().ToString());
				attachment = TZ_CI.readQuery.Attachments["documentFile"];
				filePath = TzUtils.UnZipFile(attachment.filePath, rootTempPath, false);
			}
			// The overload below does the store work and the flag update; when dmsFileSettings is
			// set, filePath stays null and is not read.
			if ((err = LinkTransactionDocument(TZ_CI, transactionID, invoiceID, unlink, dmsFileSettings, filePath)) != TzCommandError.NoError)
				return err;
			// Same condition as the unzip above, so rootTempPath and attachment are set here; the
			// temp folder and the received zip are removed only after the link returned NoError.
			if (dmsFileSettings == null && !unlink)
			{
				Directory.Delete(rootTempPath, true);
				TzUtils.DeleteFile(attachment.filePath);
			}
			return TzCommandError.NoError;
		}

		/// <summary>
		/// Shared link logic, also callable with explicit IDs. It resolves client, fiscal year and
		/// number, chooses the transaction or invoice store by whether a doc number was found, and
		/// links either the stored file described by dmsFileSettings or the local file at filePath.
		/// For an unlink it first looks up the file now filed under the number and then relinks
		/// that file with a null number. HasDocument becomes !unlink, and only when the store call
		/// returns true; a false store result leaves the flag as it was and still returns NoError.
		/// </summary>
		internal static TzCommandError LinkTransactionDocument(TzNetClient TZ_CI, Guid tranasctionID, Guid invoiceID, bool unlink, IDMSFileSettings dmsFileSettings, string filePath)
		{
			int clientID;
			TzCommandError err = CheckDMS(TZ_CI, out clientID);
			if (err != TzCommandError.NoError)
				return err;

			string clientName = null;
			string fiscalYearName = null;
			string docNum = null;
			string invoiceNum = null;
			TzPersonRole personRole = TzPersonRole.Empty;

			if ((err = GetTransactionDocumentMetaData(TZ_CI, tranasctionID, invoiceID, out clientName, out fiscalYearName, out personRole, out docNum, out invoiceNum)) != TzCommandError.NoError)
				return err;

			DocumentManager documentManager;
			TzDBManager dmain = new TzDBManager(TZ_CI);
			if (docNum != null)
			{
				if ((err = GetTransactionDocumentManager(TZ_CI, clientID, false, out documentManager)) != TzCommandError.NoError)
					return err;

				if (unlink)
				{
					// GetTransaction returns the settings of the file filed under this number;
					// null means nothing is linked and is reported as SearchFileError.
					dmsFileSettings = documentManager.GetTransaction(TZ_CI, clientName, fiscalYearName, docNum);
					if (dmsFileSettings == null)
						return TzCommandError.SearchFileError; //linked document does not exists
					// Clearing the number makes the link call below refile the found file under no
					// doc number.
					docNum = null;
				}

				// The settings are cast to the transaction kind with as, so a settings object of
				// another kind reaches the store as null.
				if ((dmsFileSettings != null) ? documentManager.LinkTransactionDocument(TZ_CI, dmsFileSettings as IDMSTransactionFileSettings, clientName, fiscalYearName, docNum, tranasctionID) :
					documentManager.LinkTransactionDocument(TZ_CI, filePath, Path.GetFileName(filePath), clientName, fiscalYearName, docNum, tranasctionID))
				{
					dmain.Table = TzTable.Transaction;
					dmain.UpdFlt |= TzTransactionFilter.HasDocument;
					dmain.DataRow[TzTransactionFilter.HasDocument].Value = !unlink;
					dmain.Criteria.Add(TzTransactionFilter.GUID, TzSQLOperator.eq, tranasctionID);
					if ((err = dmain.dbUpdate()) != TzCommandError.NoError)
						return err;
				}
			}
			else
			{
				if ((err = GetInvoiceDocumentManager(TZ_CI, clientID, personRole, false, out documentManager)) != TzCommandError.NoError)
					return err;

				if (unlink)
				{
					// Same lookup as for transactions, keyed by customer or vendor role and
					// invoice number instead of fiscal year and doc number.
					dmsFileSettings = documentManager.GetInvoice(TZ_CI, clientName, personRole, invoiceNum);
					if (dmsFileSettings == null)
						return TzCommandError.SearchFileError; //linked document does not exists
					invoiceNum = null;
				}

				if ((dmsFileSettings != null) ? documentManager.LinkInvoiceDocument(TZ_CI, dmsFileSettings as IDMSInvoiceFileSettings, clientName, personRole, invoiceNum, invoiceID) :
					documentManager.LinkInvoiceDocument(TZ_CI, filePath, Path.GetFileName(filePath), clientName, personRole, invoiceNum, invoiceID))
				{
					dmain.Table = TzTable.Invoice;
					dmain.UpdFlt |= TzInvoiceFilter.HasDocument;
					dmain.DataRow[TzInvoiceFilter.HasDocument].Value = !unlink;
					dmain.Criteria.Add(TzInvoiceFilter.GUID, TzSQLOperator.eq, invoiceID);
					if ((err = dmain.dbUpdate()) != TzCommandError.NoError)
						return err;
				}
			}
			return TzCommandError.NoError;
		}

		/// <summary>
		/// Command handler that removes the file linked to a transaction or invoice; it checks
		/// input, delete access and DMS activation, then defers to DeleteLinkedDocument.
		/// </summary>
		internal static TzCommandError DeleteTransactionDocument(TzNetClient TZ_CI)
		{
			TzCommandError err = TzCommandError.GenericError;
			if ((err = SQLTransaction.CheckOnInputValues(
				TZ_CI.ds_in, "Transaction", 1, "transactionID", typeof(Guid), "invoiceID", typeof(Guid))) != TzCommandError.NoError)
				return err;
			if (!TZ_CI.Access(TzAccessArea.bprcAutomation, TzAccessMethod.amDelete))
				return TzCommandError.NoPermission;

			int clientID;
			if ((err = CheckDMS(TZ_CI, out clientID)) != TzCommandError.NoError)
				return err;

			Guid transactionID = (Guid)TZ_CI.ds_in.Tables["Transaction"].Rows[0]["transactionID"];
			Guid invoiceID = (Guid)TZ_CI.ds_in.Tables["Transaction"].Rows[0]["invoiceID"];

			return DeleteLinkedDocument(TZ_CI, transactionID, invoiceID);
		}

		/// <summary>
		/// Deletes the stored file of a record and clears its HasDocument flag. The flag is cleared
		/// even when the store found nothing to delete, and SearchFileError is returned after that
		/// update. The store comes from TZ_CI.ClientID rather than a CheckDMS result, so it belongs
		/// to whichever client the session is on; delete access is checked here too, so direct
		/// callers meet the same check.
		/// </summary>
		internal static TzCommandError DeleteLinkedDocument(TzNetClient TZ_CI, Guid tranasctionID, Guid invoiceID)
		{
			if (!TZ_CI.Access(TzAccessArea.bprcAutomation, TzAccessMethod.amDelete))
				return TzCommandError.NoPermission;

			string clientName = null;
			string fiscalYearName = null;
			string docNum = null;
			string invoiceNum = null;
			TzPersonRole personRole = TzPersonRole.Empty;

			TzCommandError err = TzCommandError.NoError;
			if (((err = GetTransactionDocumentMetaData(TZ_CI, tranasctionID, invoiceID, out clientName, out fiscalYearName, out personRole, out docNum, out invoiceNum)) != TzCommandError.NoError))
				return err;

			DocumentManager documentManager;
			TzDBManager dmain = new TzDBManager(TZ_CI);
			bool isSucceed = false;

			if (docNum != null)
			{
				if ((err = GetTransactionDocumentManager(TZ_CI, TZ_CI.ClientID, false, out documentManager)) != TzCommandError.NoError)
					return err;
				isSucceed = documentManager.DeleteTransactionDocument(TZ_CI, null, clientName, fiscalYearName, docNum);

				dmain.Table = TzTable.Transaction;
				dmain.UpdFlt |= TzTransactionFilter.HasDocument;
				dmain.DataRow[TzTransactionFilter.HasDocument].Value = false;
				dmain.Criteria.Add(TzTransactionFilter.GUID, TzSQLOperator.eq, tranasctionID);
				if ((err = dmain.dbUpdate()) != TzCommandError.NoError)
					return err;
			}
			else
			{
				if ((err = GetInvoiceDocumentManager(TZ_CI, TZ_CI.ClientID, personRole, false, out documentManager)) != TzCommandError.NoError)
					return err;
				isSucceed = documentManager.DeleteInvoiceDocument(TZ_CI, null, clientName, personRole, invoiceNum);

				dmain.Table = TzTable.Invoice;
				dmain.UpdFlt |= TzInvoiceFilter.HasDocument;
				dmain.DataRow[TzInvoiceFilter.HasDocument].Value = false;
				dmain.Criteria.Add(TzInvoiceFilter.GUID, TzSQLOperator.eq, invoiceID);
				if ((err = dmain.dbUpdate()) != TzCommandError.NoError)
					return err;
			}

			if (!isSucceed)
				return TzCommandError.SearchFileError; //linked document does not exists

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Re-checks an invoice's linked file when HasDocument is set and CheckDMS passes. For the
		/// Obbenix store type it only confirms the file still exists; for other types it fetches
		/// the file by the invoice number read here and relinks it through UpdateInvoiceDocument.
		/// If the flag is false or CheckDMS fails, nothing is done and NoError is returned.
		/// </summary>
		internal static TzCommandError UpdateInvoiceDocumentIfNeeded(TzNetClient TZ_CI, Guid invoiceID)
		{
			TzDBManager dmain = new TzDBManager(TZ_CI);
			dmain.Table = TzTable.Invoice;
			dmain.SelFlt |= TzFilter.EmptyFilter | TzInvoiceFilter.GUID | TzInvoiceFilter.HasDocument | TzInvoiceFilter.InvoiceNumber;
			dmain.Criteria.Add(TzInvoiceFilter.GUID, TzSQLOperator.eq, invoiceID);

			TzDataTable invoices;
			TzCommandError err = TzCommandError.NoError;
			if ((err = dmain.dbSelect(out invoices)) != TzCommandError.NoError)
				return err;

			int clientID;
			// Rows[0] requires the invoice to exist; a CheckDMS failure is not returned, it only
			// skips the check.
			if (invoices.Rows[0][TzInvoiceFilter.HasDocument].BooleanValue && CheckDMS(TZ_CI, out clientID) == TzCommandError.NoError)
			{
				string strXML;
				DMSType dmsType;
				// Read again just for the store type; the XML string is not used in this method.
				if ((err = GetClientSettings(TZ_CI, TZ_CI.ClientID, out strXML, out dmsType)) != TzCommandError.NoError)
					return err;

				if (dmsType == DMSType.Obbenix)
					err = СheckInvoiceDocument(TZ_CI, invoiceID);
				else
					err = UpdateInvoiceDocument(TZ_CI, invoices.Rows[0].Guid, invoices.Rows[0][TzInvoiceFilter.InvoiceNumber].IntValue);


				// Any error from the check or the relink is logged under this method's name before
				// it is handled or returned.
				if (err != TzCommandError.NoError)
					TzServer.LogCommandError("UpdateInvoiceDocumentIfNeeded", err);

				// NoDocuments, returned by СheckInvoiceDocument for a missing file or by the
				// manager lookup for a missing profile, clears HasDocument and turns into NoError;
				// other errors are returned as they are.
				if (err == TzCommandError.NoDocuments)
				{
					dmain.Table = TzTable.Invoice;
					dmain.DataRow[TzInvoiceFilter.HasDocument].Value = false;
					dmain.UpdFlt |= TzInvoiceFilter.HasDocument;
					dmain.Criteria.Add(TzInvoiceFilter.GUID, TzSQLOperator.eq, invoiceID);
					if ((err = dmain.dbUpdate(out invoices)) != TzCommandError.NoError)
						return err;

					return TzCommandError.NoError;
				}
			}
			return err;
		}

		/// <summary>
		/// Moves an invoice's stored file from oldInvoiceNum to the invoice's current number. The
		/// invoice ID is passed as both IDs, so GetTransactionInfo first tries it as a transaction
		/// GUID and falls back to the invoice table. HasDocument is set to whether the relink
		/// succeeded, so an old number with no file clears the flag and still returns NoError.
		/// </summary>
		internal static TzCommandError UpdateInvoiceDocument(TzNetClient TZ_CI, Guid invoiceID, int oldInvoiceNum)
		{
			if (!TZ_CI.Access(TzAccessArea.bprcAutomation, TzAccessMethod.amUpdate))
				return TzCommandError.NoPermission;

			string clientName = null;
			string fiscalYearName = null;
			string docNum = null;
			string invoiceNum = null;
			TzPersonRole personRole = TzPersonRole.Empty;

			TzCommandError err = TzCommandError.NoError;
			if (((err = GetTransactionDocumentMetaData(TZ_CI, invoiceID, invoiceID, out clientName, out fiscalYearName, out personRole, out docNum, out invoiceNum)) != TzCommandError.NoError))
				return err;

			DocumentManager documentManager;
			if ((err = GetInvoiceDocumentManager(TZ_CI, TZ_CI.ClientID, personRole, false, out documentManager)) != TzCommandError.NoError)
					return err;

			TzDBManager dmain = new TzDBManager(TZ_CI);
			bool isSucceed = false;
			// This overload takes the number as an int and returns the file's settings instead of
			// downloading the file into a folder.
			ISettings fileSettings = documentManager.GetInvoiceDocument(TZ_CI, clientName, personRole, oldInvoiceNum);
			if (fileSettings != null)
				isSucceed = documentManager.LinkInvoiceDocument(TZ_CI, fileSettings as IDMSInvoiceFileSettings, clientName, personRole, invoiceNum, invoiceID);

			dmain.Table = TzTable.Invoice;
			dmain.UpdFlt |= TzInvoiceFilter.HasDocument;
			dmain.DataRow[TzInvoiceFilter.HasDocument].Value = isSucceed;
			dmain.Criteria.Add(TzInvoiceFilter.GUID, TzSQLOperator.eq, invoiceID);
			if ((err = dmain.dbUpdate()) != TzCommandError.NoError)
				return err;

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Returns NoDocuments when the invoice's store holds no file under its current number and
		/// NoError when it does; it changes nothing. It calls GetTransactionInfo directly because
		/// the store lookup takes the number as an int.
		/// </summary>
		internal static TzCommandError СheckInvoiceDocument(TzNetClient TZ_CI, Guid invoiceID)
		{
			if (!TZ_CI.Access(TzAccessArea.bprcAutomation, TzAccessMethod.amSelect))
				return TzCommandError.NoPermission;

			string clientName = null;
			string fiscalYearName = null;
			int docNum = -1;
			int invoiceNum = -1;
			TzPersonRole personRole = TzPersonRole.Empty;

			TzCommandError err = TzCommandError.NoError;
			if (((err = GetTransactionInfo(TZ_CI, invoiceID, invoiceID, out clientName, out fiscalYearName, out docNum, out invoiceNum, out personRole)) != TzCommandError.NoError))
				return err;

			DocumentManager documentManager;
			if ((err = GetInvoiceDocumentManager(TZ_CI, TZ_CI.ClientID, personRole, false, out documentManager)) != TzCommandError.NoError)
				return err;

			ISettings fileSettings = documentManager.GetInvoiceDocument(TZ_CI, clientName, personRole, invoiceNum);
			if (fileSettings == null)
				return TzCommandError.NoDocuments;

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Command handler that files an exported report into the storage named by storageID and
		/// returns that storage's updated settings. The input row gives the display name,
		/// extension, source path, storage ID and report collection ID. The file is moved, not
		/// copied, from the server temp folder into a fresh temp folder under its final name before
		/// the store receives it, and that folder is removed afterwards whatever the outcome.
		/// </summary>
		internal static TzCommandError LinkReportDocument(TzNetClient TZ_CI)
		{
			TzCommandError err = TzCommandError.GenericError;
			if ((err = SQLTransaction.CheckOnInputValues(
				TZ_CI.ds_in, "Report", 1, "fileName", typeof(String), -1, "fileType", typeof(String), -1, "filePath", typeof(String), -1, "storageID", typeof(Guid), "reportCollectionID", typeof(Int32))) != TzCommandError.NoError)
				return err;
			if (!TZ_CI.Access(TzAccessArea.bprcAutomation, TzAccessMethod.amInsert))
				return TzCommandError.NoPermission;

			int clientID;
			if ((err = CheckDMS(TZ_CI, out clientID)) != TzCommandError.NoError)
				return err;

			DataRow rowData = TZ_CI.ds_in.Tables["Report"].Rows[0];

			string fileName = rowData["fileName"].ToString();
			string fileType = rowData["fileType"].ToString();
			string filePath = rowData["filePath"].ToString();
			Guid storageID = Guid.Parse(rowData["storageID"].ToString());
			Int32 reportCollectionID = (int)rowData["reportCollectionID"];

			// The report's file is the export its automation wrote into the server's temporary folder (PrintReportAction).
			if (!Path.GetFullPath(filePath).StartsWith(Path.GetFullPath(TzTypesSettings.GetTempDirectory(false)) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
				return TzCommandError.NoPermission;

			TzReportDSStringBuilder localiser;
			if ((err = AutomationHelperEx.GeReportDSBulider(TZ_CI, reportCollectionID, out localiser)) != TzCommandError.NoError)
				return err;

			// GeReportDSBulider may yield no builder for a collection; only when one exists is the
			// name's localisable text resolved through it, otherwise the raw name is kept.
			if (localiser != null)
				fileName = localiser.ParseLocalizedText(fileName);

			// Name and extension are joined before illegal characters are removed, e.g. "Sales"
			// and ".pdf" give "Sales.pdf"; the result names both the moved file and the document
			// handed to the store.
			fileName = AutomationHelperEx.RemoveIllegalCharacters(fileName + fileType);

			string tempDirectory = TzTypesSettings.GetTempDirectory(true, Guid.NewGuid().ToString());
			try
			{
				string sourceFilePath = filePath;
				filePath = Path.Combine(tempDirectory, fileName);

				// File.Move throws when the source is gone; the target can't already exist because
				// its folder was created just above under a new GUID.
				File.Move(sourceFilePath, filePath);

				IDMSReportFileSettings fileSettings;
				DocumentManager documentManager;

				// The storage is looked up by storageID among the client's stored DMS settings;
				// its settings object is updated below with what the store returns.
				if ((err = GetReportDocumentManager(TZ_CI, clientID, storageID, false, out documentManager, out fileSettings)) != TzCommandError.NoError)
					return err;

				TzDBManager dmain = new TzDBManager(TZ_CI);
				
				// The client's name is read, trimmed, from the session client's LegalEntity row
				// and passed to the store together with the file.
				dmain.Table = TzTable.LegalEntity;
				dmain.SelFlt |= TzClientFilter.ClientName;
				dmain.Criteria.Add(TzClientFilter.ID, TzSQLOperator.eq, TZ_CI.ClientID);
				TzDataTable dataTable;
				if ((err = dmain.dbSelect(out dataTable)) != TzCommandError.NoError)
					return err;

				IFileProxySettings newFileSettings;
				// Only on success are the returned proxy settings merged into the storage settings
				// and sent back in a FileSettings table; a false result returns NoError with no
				// such table.
				if (documentManager.LinkReportDocument(TZ_CI, filePath, fileName, dataTable.Rows[0][TzClientFilter.ClientName].StringTrimValue, reportCollectionID, fileSettings, out newFileSettings))
				{
					fileSettings.FromProxyFileSettings(newFileSettings);

					DataTable dt = TZ_CI.ds_out.Tables.Add("FileSettings");
					dt.Columns.Add("fileSettings", typeof(String));

					dt.Rows.Add(Settings.Serialize<IDMSReportFileSettings>(fileSettings));
				}
			}
			finally
			{
				// Errors while deleting the temp folder are swallowed so they can't replace the
				// command's result or an exception already on its way out.
				try
				{
					Directory.Delete(tempDirectory, true);
				}
				catch { }
			}

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Command handler returning a client's stored DMS config and store type in a one-row
		/// Client table; a blank config is sent as an empty string and the type as its int value.
		/// The named client must pass CheckDMS, which also switches the session to it.
		/// </summary>
		internal static TzCommandError GetDMSConfig(TzNetClient TZ_CI)
		{
			string configString;
			DMSType dmsType;

			TzCommandError err = TzCommandError.GenericError; ;
			if ((err = SQLTransaction.CheckOnInputValues(
				TZ_CI.ds_in, "Client", 1, "clientName", typeof(String), -1)) != TzCommandError.NoError)
				return err;

			int clientID;
			if ((err = CheckDMS(TZ_CI, out clientID, (string)TZ_CI.ds_in.Tables["Client"].Rows[0]["clientName"])) != TzCommandError.NoError)
				return err;

			if ((err = GetClientSettings(TZ_CI, clientID, out configString, out dmsType)) != TzCommandError.NoError)
				return err;

			DataTable dt = TZ_CI.ds_out.Tables.Add("Client");
			dt.Columns.Add("dmsSettings", typeof(String));
			dt.Columns.Add("dmsType", typeof(int));

			dt.Rows.Add(string.IsNullOrWhiteSpace(configString) ? string.Empty : configString, (int)dmsType);

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Command handler that downloads one stored file described by a serialized settings object
		/// and returns it zipped as documentFile, like GetTransactionDocument but without touching
		/// any record flag. The settings' ProfileID picks which of the client's stored profiles
		/// supplies the manager.
		/// </summary>
		internal static TzCommandError GetDocument(TzNetClient TZ_CI)
		{
			TzCommandError err = TzCommandError.GenericError;
			if ((err = SQLTransaction.CheckOnInputValues(
				TZ_CI.ds_in, "FileSettings", 1, "fileSettings", typeof(String), -1, "clientName", typeof(String), -1)) != TzCommandError.NoError)
				return err;
			if (!TZ_CI.Access(TzAccessArea.bprcAutomation, TzAccessMethod.amSelect))
				return TzCommandError.NoPermission;

			// Deserialized as the base settings type and then cast with as, so settings of another
			// kind become null.
			IDMSFileSettings fileSettings = Settings.Deserialize<ISettings>(TZ_CI.ds_in.Tables["FileSettings"].Rows[0]["fileSettings"].ToString()) as IDMSFileSettings;
			string clientName = (string)TZ_CI.ds_in.Tables["FileSettings"].Rows[0]["clientName"];

			int clientID;
			if ((err = CheckDMS(TZ_CI, out clientID, clientName)) != TzCommandError.NoError)
				return err;

			string rootTempPath = TzTypesSettings.GetTempDirectory(true, Guid.NewGuid().ToString());

			DocumentManager documentManager;
			if ((err = GetDocumentManager(TZ_CI, clientID, fileSettings.ProfileID, false, out documentManager)) != TzCommandError.NoError)
				return err;

			TzDBManager dbm = new TzDBManager(TZ_CI);
			if (!documentManager.GetDocument(TZ_CI, rootTempPath, fileSettings))
				return TzCommandError.SearchFileError;

			string tempPath = TzTypesSettings.GetTempFileName(false);
			TzUtils.ZipFile(0, Directory.GetFiles(rootTempPath)[0], tempPath);
			Directory.Delete(rootTempPath, true);


			TzQueryAttachment attach = new TzQueryAttachment("documentFile", tempPath, false, 0);
			attach.removable = true;
			TZ_CI.sendQuery.Attachments.Add(attach);
			return TzCommandError.NoError;
		}

		/// <summary>
		/// Command handler listing the invoice files in a client's receivables or payables store,
		/// with onlyNotLinked, showAll and a root settings object passed through to the store. Each
		/// file becomes one row of an Invoice table holding its serialized settings plus whatever
		/// columns the store supplied for it. The client's pay terms and the result of
		/// GetAllPayMethodsForPayslip are added to the reply as well.
		/// </summary>
		internal static TzCommandError GetInvoiceDocuments(TzNetClient TZ_CI)
		{
			TzCommandError err = TzCommandError.GenericError;
			if ((err = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Settings", 1,
				"showAll", typeof(Boolean), "onlyNotLinked", typeof(Boolean), "personRole", typeof(Int32), "clientName", typeof(String), -1, "fileSettings", typeof(String), -1)) != TzCommandError.NoError)
				return err;
			if (!TZ_CI.Access(TzAccessArea.bprcAutomation, TzAccessMethod.amSelect))
				return TzCommandError.NoPermission;

			string clientName    = (string)TZ_CI.ds_in.Tables["Settings"].Rows[0]["clientName"];
			// personRole arrives as an int and is cast to the role enum; Customer selects the
			// receivables store and any other value the payables store.
			TzPersonRole personRole = (TzPersonRole)TZ_CI.ds_in.Tables["Settings"].Rows[0]["personRole"];
			bool onlyNotLinked   = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["onlyNotLinked"];
			bool showAll = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["showAll"];

			int clientID;
			if ((err = CheckDMS(TZ_CI, out clientID)) != TzCommandError.NoError)
				return err;

			DocumentManager documentManager;
			if ((err = GetInvoiceDocumentManager(TZ_CI, clientID, personRole, false, out documentManager)) != TzCommandError.NoError)
				return err;

			IDMSInvoiceFileSettings rootFileSettings = Settings.Deserialize<ISettings>(TZ_CI.ds_in.Tables["Settings"].Rows[0]["fileSettings"].ToString()) as IDMSInvoiceFileSettings;

			Dictionary <ISettings, DataRow> invoices = documentManager.GetInvoiceDocuments(TZ_CI, clientName, personRole, onlyNotLinked, showAll, rootFileSettings);

			DataTable outTable = new DataTable("Invoice");
			outTable.Columns.Add("fileSettings", typeof(String));
			// Rows from the store can come from tables with different columns, so each column is
			// added to the output on first sight and earlier rows hold DBNull in it. E.g. a first
			// row with {num} and a second with {num, date} give columns fileSettings, num and
			// date, with the first row's date empty.
			foreach (ISettings fileSettings in invoices.Keys)
			{
				DataRow inRow = invoices[fileSettings];
				DataRow outRow = outTable.NewRow();

				foreach (DataColumn column in inRow.Table.Columns)
				{
					if (!outTable.Columns.Contains(column.ColumnName))
					{
						outTable.Columns.Add(column.ColumnName, column.DataType);
					}
					outRow[column.ColumnName] = inRow[column];
				}
				// Written after the copy loop, so a store column also named fileSettings is
				// overwritten by the serialized settings.
				outRow["fileSettings"] = Settings.Serialize<ISettings>(fileSettings);

				outTable.Rows.Add(outRow);
			}

			TzDBManager dbm = new TzDBManager(TZ_CI);
			// All pay term columns for the session's client are selected; a failure here or in the
			// pay method call aborts the reply before any table is added.
			dbm.Table = TzTable.PayTerm;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzPayTermFilter.FirmFID, TzSQLOperator.eq, TZ_CI.ClientID);

			TzDataTable payTerms;
			if ((err = dbm.dbSelect(out payTerms)) != TzCommandError.NoError)
				return err;

			if ((err = OnPayMethod.GetAllPayMethodsForPayslip(TZ_CI)) != TzCommandError.NoError)
				return err;

			TZ_CI.AddOutTable(outTable);
			TZ_CI.AddOutTable(payTerms);

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Transaction counterpart of GetInvoiceDocuments: lists the files of the client's
		/// transaction store for one fiscal year name and returns them in a Transaction table, with
		/// the same column merging, pay terms and pay methods.
		/// </summary>
		internal static TzCommandError GetTransactionDocuments(TzNetClient TZ_CI)
		{
			TzCommandError err = TzCommandError.GenericError;
			if ((err = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Settings", 1,
				"showAll", typeof(Boolean), "onlyNotLinked", typeof(Boolean), "clientName", typeof(String), -1, "fiscalYearName", typeof(String), -1, "fileSettings", typeof(String), -1)) != TzCommandError.NoError)
				return err;
			if (!TZ_CI.Access(TzAccessArea.bprcAutomation, TzAccessMethod.amSelect))
				return TzCommandError.NoPermission;

			string clientName = (string)TZ_CI.ds_in.Tables["Settings"].Rows[0]["clientName"];
			string fiscalYearName = (string)TZ_CI.ds_in.Tables["Settings"].Rows[0]["fiscalYearName"];
			bool onlyNotLinked = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["onlyNotLinked"];
			bool showAll = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["showAll"];

			int clientID;
			if ((err = CheckDMS(TZ_CI, out clientID)) != TzCommandError.NoError)
				return err;

			DocumentManager documentManager;
			if ((err = GetTransactionDocumentManager(TZ_CI, clientID, false, out documentManager)) != TzCommandError.NoError)
				return err;

			IDMSTransactionFileSettings rootFileSettings = Settings.Deserialize<ISettings>(TZ_CI.ds_in.Tables["Settings"].Rows[0]["fileSettings"].ToString()) as IDMSTransactionFileSettings;

			Dictionary<ISettings, DataRow> invoices = documentManager.GetTransactionDocuments(TZ_CI, clientName, fiscalYearName, onlyNotLinked, showAll, rootFileSettings);

			DataTable outTable = new DataTable("Transaction");
			outTable.Columns.Add("fileSettings", typeof(String));
			foreach (ISettings fileSettings in invoices.Keys)
			{
				DataRow inRow = invoices[fileSettings];
				DataRow outRow = outTable.NewRow();

				foreach (DataColumn column in inRow.Table.Columns)
				{
					if (!outTable.Columns.Contains(column.ColumnName))
					{
						outTable.Columns.Add(column.ColumnName, column.DataType);
					}
					outRow[column.ColumnName] = inRow[column];
				}
				outRow["fileSettings"] = Settings.Serialize<ISettings>(fileSettings);

				outTable.Rows.Add(outRow);
			}

			TzDBManager dbm = new TzDBManager(TZ_CI);
			dbm.Table = TzTable.PayTerm;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzPayTermFilter.FirmFID, TzSQLOperator.eq, TZ_CI.ClientID);

			TzDataTable payTerms;
			if ((err = dbm.dbSelect(out payTerms)) != TzCommandError.NoError)
				return err;

			if ((err = OnPayMethod.GetAllPayMethodsForPayslip(TZ_CI)) != TzCommandError.NoError)
				return err;

			TZ_CI.AddOutTable(outTable);
			TZ_CI.AddOutTable(payTerms);

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Command handler that opens a store from profile settings sent by the caller instead of
		/// the client's stored config, and lists its storages. The reply holds a Settings table
		/// with the serialized general settings and a FileSettings table with one row per storage
		/// the store reports.
		/// </summary>
		internal static TzCommandError ConnectToDMS(TzNetClient TZ_CI)
		{
			TzCommandError err = TzCommandError.GenericError;
			if ((err = SQLTransaction.CheckOnInputValues(
			     TZ_CI.ds_in, "Settings", 1, "dmsSettings", typeof(String), -1)) != TzCommandError.NoError)
			    return err;
			if (!TZ_CI.Access(TzAccessArea.bprcAutomation, TzAccessMethod.amSelect))
			    return TzCommandError.NoPermission;

			DMSProfileSettings rootDmsSettings = Settings.Deserialize<DMSProfileSettings>(TZ_CI.ds_in.Tables["Settings"].Rows[0]["dmsSettings"].ToString());
			DocumentManager documentManager;
			if ((err = GetDocumentManager(TZ_CI, rootDmsSettings, false, out documentManager)) != TzCommandError.NoError)
				return err;
			
			List<IDMSFileSettings> list = documentManager.GetDMSFileSettings(TZ_CI); 

			DataTable outTable = TZ_CI.ds_out.Tables.Add("Settings");
			outTable.Columns.Add("dmsSettings", typeof(String));
			outTable.Columns.Add("fileSettings", typeof(String));
			
			// Only one value is given, so it fills the dmsSettings column and fileSettings stays
			// empty in this row.
			outTable.Rows.Add(Settings.Serialize<IDMSGeneralSettings>(rootDmsSettings.GeneralSettings));

			outTable = TZ_CI.ds_out.Tables.Add("FileSettings");
			outTable.Columns.Add("fileSettings", typeof(String));
			foreach(IDMSFileSettings fileSettings in list)
				outTable.Rows.Add(Settings.Serialize<IDMSFileSettings>(fileSettings));
			
			return TzCommandError.NoError;
		}

		/// <summary>
		/// Command handler exporting all of a client's stored documents as a clientDocs zip
		/// attachment; it needs only the client name.
		/// </summary>
		internal static TzCommandError ExportDocuments(TzNetClient TZ_CI)
		{
			TzCommandError err = TzCommandError.GenericError;
			if ((err = SQLTransaction.CheckOnInputValues(
			     TZ_CI.ds_in, "Settings", 1, "clientName", typeof(String), -1)) != TzCommandError.NoError)
			    return err;
			string clientName = TZ_CI.ds_in.Tables["Settings"].Rows[0]["clientName"].ToString();
			
			if ((err = ExportDocuments(TZ_CI, clientName)) != TzCommandError.NoError) return err;
			
			return TzCommandError.NoError;
		}

		/// <summary>
		/// Export runs a migration from the client's stored config to the local temp provider: the
		/// null target makes MigrateDocuments zip the result and attach it, and false leaves the
		/// stored config unchanged.
		/// </summary>
		internal static TzCommandError ExportDocuments(TzNetClient TZ_CI, string clientName)
		{
			TzCommandError err = TzCommandError.NoError;
			int clientID;
			if ((err = CheckDMS(TZ_CI, out clientID, clientName)) != TzCommandError.NoError)
			    return err;
			
			string configString;
			DMSType dmsType;
			if((err = GetClientSettings(TZ_CI, clientID, out configString, out dmsType)) != TzCommandError.NoError)
				return err;
			
			return MigrateDocuments(TZ_CI, clientName, false, configString, null, true, true, true);
		}

		/// <summary>
		/// Import reverses export: the null source makes MigrateDocuments read the files from the
		/// clientDocs attachment, with the client's stored config as target. All three areas are
		/// requested, and areas the config lacks are dropped inside the migration.
		/// </summary>
		internal static TzCommandError ImportDocuments(TzNetClient TZ_CI)
		{
			TzCommandError err = TzCommandError.GenericError;
			if ((err = SQLTransaction.CheckOnInputValues(
			     TZ_CI.ds_in, "Settings", 1, "clientName", typeof(String), -1)) != TzCommandError.NoError)
			    return err;
			string clientName = TZ_CI.ds_in.Tables["Settings"].Rows[0]["clientName"].ToString();
			
			int clientID;
			if ((err = CheckDMS(TZ_CI, out clientID, clientName)) != TzCommandError.NoError)
			    return err;
			
			string configString;
			DMSType dmsType;
			if((err = GetClientSettings(TZ_CI, clientID, out configString, out dmsType)) != TzCommandError.NoError)
				return err;
			
			return MigrateDocuments(TZ_CI, clientName, false, null, configString, true, true, true);
		}

		/// <summary>
		/// Command handler for a migration between two explicit configs with one flag per area. A
		/// non-empty target is saved as the client's new DMS config after the copy, and CheckDMS is
		/// run against that target's storages.
		/// </summary>
		internal static TzCommandError MigrateDocuments(TzNetClient TZ_CI)
		{
			TzCommandError err = TzCommandError.GenericError;
			if ((err = SQLTransaction.CheckOnInputValues(
				TZ_CI.ds_in, "Settings", 1, 
				"clientName", typeof(String), -1, "sourceManagerSettings", typeof(String), -1, "targetMangerSettings", typeof(String), -1,
				"migratePayables", typeof(Boolean), "migrateReceivables", typeof(Boolean), "migrateTransaction", typeof(Boolean))) != TzCommandError.NoError)
				return err;

			string clientName = TZ_CI.ds_in.Tables["Settings"].Rows[0]["clientName"].ToString();
			string sourceManagerSettings = TZ_CI.ds_in.Tables["Settings"].Rows[0]["sourceManagerSettings"].ToString();
			string targetMangerSettings = TZ_CI.ds_in.Tables["Settings"].Rows[0]["targetMangerSettings"].ToString();
			bool migratePayables = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["migratePayables"];
			bool migrateReceivables = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["migrateReceivables"];
			bool migrateTransaction = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["migrateTransaction"];

			return MigrateDocuments(TZ_CI, clientName, true, sourceManagerSettings, targetMangerSettings, migratePayables, migrateReceivables, migrateTransaction);
		}

		/// <summary>
		/// Copies documents for one client from a source store to a target store, area by area. An
		/// empty source means the local temp provider filled from the clientDocs attachment; an
		/// empty target means the local temp provider whose result is zipped and returned as
		/// clientDocs. Files are matched to database rows by fiscal year name and doc number, or by
		/// invoice number and role, downloaded one at a time into a scratch folder and linked on
		/// the target under the row's GUID. Unmatched files are reported through DocumentsProcess;
		/// temp folders and managers are released in the finally block.
		/// </summary>
		private static TzCommandError MigrateDocuments(TzNetClient TZ_CI, string clientName, bool updateClientSettings, string sourceManagerSettings, string targetManagerSettings, bool migratePayables, bool migrateReceivables, bool migrateTransaction)
		{
			TzQueryAttachment clientDocs = null;
			// Both ends empty is rejected as DataCorrupted, and so is an empty source when the
			// query carries no clientDocs attachment.
			if (string.IsNullOrWhiteSpace(sourceManagerSettings))
			{
				if (string.IsNullOrWhiteSpace(targetManagerSettings))
					return TzCommandError.DataCorrupted;

				clientDocs = TZ_CI.readQuery.Attachments["clientDocs"];
				if (clientDocs == null)
					return TzCommandError.DataCorrupted;
				clientDocs.removable = true;
			}

			int clientID;
			// Passing the target here lets activation be judged on the storages about to be
			// written, which matters for a client whose stored config has none yet; export and
			// import pass null and are checked against the stored config.
			TzCommandError err = CheckDMS(TZ_CI, out clientID, clientName, updateClientSettings && !string.IsNullOrEmpty(targetManagerSettings) ? targetManagerSettings : null);
			if (err != TzCommandError.NoError)
				return err;

			var rootTempPath = string.Empty;
			var temporaryFoldersTemp = string.Empty;

			DocumentManager sourcetransactionDocumentManager = null;
			DocumentManager sourcereceivablesDocumentManager = null;
			DocumentManager sourcepayablesDocumentManager = null;

			DocumentManager targetTransactionDocumentManager = null;
			DocumentManager targetReceivablesDocumentManager = null;
			DocumentManager targetPayablesDocumentManager = null;
			try
			{
				int syncedDocumentsCount = 0;
				int documentsCount = 0;
				var transactionDocumentFileSettings = new List<IDMSTransactionFileSettings>();
				var receivablesDocumentFileSettings = new List<IDMSInvoiceFileSettings>();
				var payablesDocumentFileSettings = new List<IDMSInvoiceFileSettings>();

				// rootTempPath is the local provider's root holding the client folder;
				// temporaryFoldersTemp is the scratch folder each download lands in before it is
				// linked.
				rootTempPath = TzTypesSettings.GetTempDirectory(true, Guid.NewGuid().ToString());
				temporaryFoldersTemp = TzTypesSettings.GetTempDirectory(true, Guid.NewGuid().ToString());

				if (string.IsNullOrWhiteSpace(sourceManagerSettings))
				{
					// One local manager serves all three areas, since GetLocalDocumentProvider
					// points each area at the same profile.
					var localDocumentManager = GetLocalDocumentProvider(rootTempPath);
					sourcetransactionDocumentManager = localDocumentManager;
					sourcereceivablesDocumentManager = localDocumentManager;
					sourcepayablesDocumentManager = localDocumentManager;

					var fileManager = new FileManager(string.Empty);
					// The attachment is unpacked under a folder named by the sanitized client
					// name; the local-target step at the end zips that same folder name back.
					var clientFolderPath = Path.Combine(rootTempPath, fileManager.RemoveIllegalCharacters(clientName));
					TzUtils.UnZipAll(clientDocs.filePath, clientFolderPath);
				}
				else
				{
					// Each area gets a manager only when the source config defines it and the
					// caller asked for it; err is checked after each step so a licence or profile
					// failure stops the migration.
					var sourceDmsManager = new DMSManager(TZ_CI, sourceManagerSettings);
					if (sourceDmsManager.TransactionSettings != null && migrateTransaction)
						err = GetDocumentManager(TZ_CI, sourceDmsManager.GetProfile(sourceDmsManager.TransactionSettings), true, out sourcetransactionDocumentManager);
					if (err != TzCommandError.NoError) return err;
					if (sourceDmsManager.PayablesSettings != null && migratePayables)
						err = GetDocumentManager(TZ_CI, sourceDmsManager.GetProfile(sourceDmsManager.PayablesSettings), true, out sourcepayablesDocumentManager);
					if (err != TzCommandError.NoError) return err;
					if (sourceDmsManager.ReceivablesSettings != null && migrateReceivables)
						err = GetDocumentManager(TZ_CI, sourceDmsManager.GetProfile(sourceDmsManager.ReceivablesSettings), true, out sourcereceivablesDocumentManager);
					if (err != TzCommandError.NoError) return err;
				}

				if (string.IsNullOrWhiteSpace(targetManagerSettings))
				{
					var localDocumentManager = GetLocalDocumentProvider(rootTempPath);
					targetTransactionDocumentManager = localDocumentManager;
					targetReceivablesDocumentManager = localDocumentManager;
					targetPayablesDocumentManager = localDocumentManager;
				}
				else
				{
					var targetDmsManager = new DMSManager(TZ_CI, targetManagerSettings);
					if (targetDmsManager.TransactionSettings != null && migrateTransaction)
						err = GetDocumentManager(TZ_CI, targetDmsManager.GetProfile(targetDmsManager.TransactionSettings), true, out targetTransactionDocumentManager);
					if (err != TzCommandError.NoError) return err;
					if (targetDmsManager.PayablesSettings != null && migratePayables)
						err = GetDocumentManager(TZ_CI, targetDmsManager.GetProfile(targetDmsManager.PayablesSettings), true, out targetPayablesDocumentManager);
					if (err != TzCommandError.NoError) return err;
					if (targetDmsManager.ReceivablesSettings != null && migrateReceivables)
						err = GetDocumentManager(TZ_CI, targetDmsManager.GetProfile(targetDmsManager.ReceivablesSettings), true, out targetReceivablesDocumentManager);
					if (err != TzCommandError.NoError) return err;
				}

				TzDBManager dbm = new TzDBManager(TZ_CI);
				var documentsProcess = new DocumentsProcess(TZ_CI, documentsCount);
				// An area runs only when both ends have a manager, e.g. migratePayables true with
				// no payables settings in the target becomes false here.
				migrateTransaction = migrateTransaction && sourcetransactionDocumentManager != null && targetTransactionDocumentManager != null;
				migrateReceivables = migrateReceivables && sourcereceivablesDocumentManager != null && targetReceivablesDocumentManager != null;
				migratePayables = migratePayables && sourcepayablesDocumentManager != null && targetPayablesDocumentManager != null;


				// get trnasactions
				TzDataTable transactions = null;
				// transactions first holds the client's fiscal years, used only to ask the source
				// for files per fiscal year name, and is then reused for the transaction rows
				// matched below.
				if (migrateTransaction)
				{
					dbm.Table = TzTable.FiscalYear;
					dbm.SelFlt |= TzFiscalYearFilter.Name;
					dbm.Criteria.Add(TzFiscalYearFilter.FirmFID, TzSQLOperator.eq, clientID);
					err = dbm.dbSelect(out transactions);
					if (err != TzCommandError.NoError) return err;

					foreach (TzDataRow fiscalYear in transactions.Rows)
					{
						string fiscalYearName = fiscalYear[TzFiscalYearFilter.Name].StringTrimValue;
						transactionDocumentFileSettings.AddRange(sourcetransactionDocumentManager.GetTransactions(TZ_CI, clientName, fiscalYearName));
					}

					dbm.Table = TzTable.Transaction;
					dbm.SelFlt |= TzFilter.EmptyFilter | TzTransactionFilter.DocNum | TzTransactionFilter.GUID | TzTransactionFilter.FiscalYearFID | TzTransactionFilter.TransactionTypeFID;
					dbm.FrnFlt |= TzTransactionFrnFilter.fiscalYearFrnFilterUserCompanySearchKey;
					dbm.Criteria.Add(TzTransactionFrnFilter.firmFrnFID, TzSQLOperator.eq, clientID);

					err = dbm.dbSelect(out transactions);
					if (err != TzCommandError.NoError) return err;
					for (int i = 0; i < transactionDocumentFileSettings.Count; i++)
					{
						var fileSetting = transactionDocumentFileSettings[i];
						// The fiscal year name is placed inside a DataTable filter string, so
						// single quotes are doubled, e.g. Year's becomes 'Year''s'; a null name
						// filters on the empty string.
						DataRow[] rows = transactions.Select(string.Format("fiscalYearName = '{0}' AND docNum = {1}", (fileSetting.FiscalYearName ?? string.Empty).Replace("'", "''"), fileSetting.DocNum));
						// Files with no matching row, and files whose row is an invoice-type
						// transaction, are dropped; invoice documents move with the receivables
						// and payables areas.
						if (rows.Length == 0 || (int)rows[0]["transactionTypeFID"] == (int)TzTransactionType.cINVOICE)
						{
							// Removing at i and stepping i back keeps the next item from being
							// skipped: in [A, B, C] with B dropped, i goes from 1 to 0, the loop
							// raises it to 1 and C is examined.
							transactionDocumentFileSettings.RemoveAt(i);
							i--;
						}
					}
					// Totals are counted before copying starts so progress runs against the final
					// count; the transaction count is set here and the invoice areas add to it.
					documentsCount = transactionDocumentFileSettings.Count;
					documentsProcess.Progress(0, documentsCount);
				}

				// get invoices
				TzDataTable receivablesInvoices = null;
				if (migrateReceivables)
				{
					var personRole = TzPersonRole.Customer;
					// Customer invoices of the client; files whose number has no invoice row for
					// this role are dropped by the same remove-and-step-back loop.
					receivablesDocumentFileSettings = sourcereceivablesDocumentManager.GetInvoices(TZ_CI, clientName, personRole);

					dbm.Table = TzTable.Invoice;
					dbm.SelFlt |= TzFilter.EmptyFilter | TzInvoiceFilter.InvoiceNumber | TzInvoiceFilter.GUID | TzInvoiceFilter.TypeOfInvoice;
					dbm.FrnFlt |= TzInvoiceFrnFilter.PersonSearchKey;
					dbm.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.eq, (int)personRole);
					dbm.Criteria.Add(TzInvoiceFilter.FirmFID, TzSQLOperator.eq, clientID);
					err = dbm.dbSelect(out receivablesInvoices);
					if (err != TzCommandError.NoError) return err;

					for (int i = 0; i < receivablesDocumentFileSettings.Count; i++)
					{
						var fileSetting = receivablesDocumentFileSettings[i];
						// InvoiceNum is an int, so it goes into the filter unquoted.
						DataRow[] rows = receivablesInvoices.Select(string.Format("invoiceNum = {0}", fileSetting.InvoiceNum));
						if (rows.Length == 0)
						{
							receivablesDocumentFileSettings.RemoveAt(i);
							i--;
						}
					}
					documentsCount += receivablesDocumentFileSettings.Count;
					documentsProcess.Progress(0, documentsCount);
				}
				              
				// get invoices
				TzDataTable payablesInvoices = null;
				if (migratePayables)
				{
					var personRole = TzPersonRole.Vendor;
					// Vendor invoices, selected and filtered the same way as the customer ones.
					payablesDocumentFileSettings = sourcepayablesDocumentManager.GetInvoices(TZ_CI, clientName, personRole);

					dbm.Table = TzTable.Invoice;
					dbm.SelFlt |= TzFilter.EmptyFilter | TzInvoiceFilter.InvoiceNumber | TzInvoiceFilter.GUID | TzInvoiceFilter.TypeOfInvoice;
					dbm.FrnFlt |= TzInvoiceFrnFilter.PersonSearchKey;
					dbm.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.eq, (int)personRole);
					dbm.Criteria.Add(TzInvoiceFilter.FirmFID, TzSQLOperator.eq, clientID);
					err = dbm.dbSelect(out payablesInvoices);
					if (err != TzCommandError.NoError) return err;

					for (int i = 0; i < payablesDocumentFileSettings.Count; i++)
					{
						var fileSetting = payablesDocumentFileSettings[i];
						DataRow[] rows = payablesInvoices.Select(string.Format("invoiceNum = {0}", fileSetting.InvoiceNum));
						if (rows.Length == 0)
						{
							payablesDocumentFileSettings.RemoveAt(i);
							i--;
						}
					}
					documentsCount += payablesDocumentFileSettings.Count;
					documentsProcess.Progress(0, documentsCount);
				}

				// transactions
				if (migrateTransaction)
				{
					foreach (var transaction in transactionDocumentFileSettings)
					{
						// Files with doc number 0 are skipped and don't advance progress.
						if (transaction.DocNum != 0)
						{
							DataRow[] rows = transactions.Select(string.Format("fiscalYearName = '{0}' AND docNum = {1}", (transaction.FiscalYearName ?? string.Empty).Replace("'", "''"), transaction.DocNum));
							if (rows.Length != 0)
							{
								// The download lands in the scratch folder, which then holds only
								// this file, so index 0 is it; deleting it after the link leaves
								// the folder empty for the next download.
								if (sourcetransactionDocumentManager.GetTransactionDocument(TZ_CI, temporaryFoldersTemp, string.Empty, clientName, transaction.FiscalYearName, transaction.DocNum.ToString()))
								{
									string tempFileName = Directory.GetFiles(temporaryFoldersTemp)[0];
									targetTransactionDocumentManager.LinkTransactionDocument(TZ_CI, tempFileName, Path.GetFileName(tempFileName),
										clientName, transaction.FiscalYearName, transaction.DocNum.ToString(), (Guid)rows[0]["transactionID"]);
									File.Delete(tempFileName);
								}
							}
							else
							{
								// An unmatched file is recorded as LinkedRecordNotFound on a row
								// carrying only its number; the entry goes out with the next
								// progress notice that is sent.
								TzDataRow tzrow = new TzDataRow(TzTable.Transaction);
								tzrow[TzTransactionFilter.DocNum].Value = transaction.DocNum;
								documentsProcess.errProtocol.Add(new TzErrorItem(TzCommandError.LinkedRecordNotFound, tzrow));
							}
							// Each file with a non-zero number advances progress by one, whether
							// it was copied or reported.
							documentsProcess.Progress(++syncedDocumentsCount);
						}
					}
				}

				// receivables
				if (migrateReceivables)
				{
					var personRole = TzPersonRole.Customer;
					foreach (var invoice in receivablesDocumentFileSettings)
					{
						if (invoice.InvoiceNum != 0)
						{
							DataRow[] rows = receivablesInvoices.Select(string.Format("invoiceNum = {0}", invoice.InvoiceNum));
							if (rows.Length != 0)
							{
								// Same download, link and delete cycle as for transactions, with
								// the invoice's GUID from the matched row.
								if (sourcereceivablesDocumentManager.GetInvoiceDocument(TZ_CI, temporaryFoldersTemp, string.Empty, clientName, personRole, invoice.InvoiceNum.ToString()))
								{
									string tempFileName = Directory.GetFiles(temporaryFoldersTemp)[0];
									targetReceivablesDocumentManager.LinkInvoiceDocument(TZ_CI, tempFileName, Path.GetFileName(tempFileName),
										clientName, personRole, invoice.InvoiceNum.ToString(), (Guid)rows[0]["invoiceID"]);
									File.Delete(tempFileName);
								}
							}
							else
							{
								TzDataRow tzrow = new TzDataRow(TzTable.Invoice);
								tzrow[TzInvoiceFilter.InvoiceNumber].Value = invoice.InvoiceNum;
								documentsProcess.errProtocol.Add(new TzErrorItem(TzCommandError.LinkedRecordNotFound, tzrow));
							}
							documentsProcess.Progress(++syncedDocumentsCount);
						}
					}
				}

				// payables
				if (migratePayables)
				{
					var personRole = TzPersonRole.Vendor;
					foreach (var invoice in payablesDocumentFileSettings)
					{
						if (invoice.InvoiceNum != 0)
						{
							DataRow[] rows = payablesInvoices.Select(string.Format("invoiceNum = {0}", invoice.InvoiceNum));
							if (rows.Length != 0)
							{
								if (sourcepayablesDocumentManager.GetInvoiceDocument(TZ_CI, temporaryFoldersTemp, string.Empty, clientName, personRole, invoice.InvoiceNum.ToString()))
								{
									string tempFileName = Directory.GetFiles(temporaryFoldersTemp)[0];
									targetPayablesDocumentManager.LinkInvoiceDocument(TZ_CI, tempFileName, Path.GetFileName(tempFileName),
										clientName, personRole, invoice.InvoiceNum.ToString(), (Guid)rows[0]["invoiceID"]);
									File.Delete(tempFileName);
								}
							}
							else
							{
								TzDataRow tzrow = new TzDataRow(TzTable.Invoice);
								tzrow[TzInvoiceFilter.InvoiceNumber].Value = invoice.InvoiceNum;
								documentsProcess.errProtocol.Add(new TzErrorItem(TzCommandError.LinkedRecordNotFound, tzrow));
							}
							documentsProcess.Progress(++syncedDocumentsCount);
						}
					}
				}

				// The final call sets value equal to count, which bypasses the one-second throttle
				// so the last errors are sent.
				documentsProcess.Progress(documentsCount);

				// Local target: the files written under rootTempPath are zipped and returned; a
				// root with no subfolder returns SearchFileError.
				if (string.IsNullOrWhiteSpace(targetManagerSettings))
				{
					if (Directory.GetDirectories(rootTempPath).Length == 0)
						return TzCommandError.SearchFileError;

					var fileManager = new FileManager(null); ;
					var clientFolderName = fileManager.RemoveIllegalCharacters(clientName);
					var clientArchivePath = TzTypesSettings.GetTempFileFullPath(clientFolderName + defExt, true);

					// Only the client folder's subfolders go into the archive, uncompressed, in a
					// temp file named after the sanitized client.
					TzUtils.ZipAll(0, Directory.GetDirectories(Path.Combine(rootTempPath, clientFolderName)), clientArchivePath);

					var returnFiles = new TzQueryAttachment("clientDocs", clientArchivePath, false, 0);
					returnFiles.removable = true;
					TZ_CI.sendQuery.Attachments.Add(returnFiles);
				}

				// The new config is saved only after every area finished without a returned error,
				// so an aborted migration leaves the stored config as it was.
				if (updateClientSettings && !string.IsNullOrEmpty(targetManagerSettings))
				{
					err = SetClientSettings(TZ_CI, clientID, targetManagerSettings);
					if (err != TzCommandError.NoError) return err;
				}
			}
			finally
			{
				// Temp folders are removed on every exit, early returns included; the checks cover
				// a failure before they were created.
				if (!string.IsNullOrWhiteSpace(rootTempPath) && Directory.Exists(rootTempPath))
				{
					Directory.Delete(rootTempPath, true);
				}
				if (!string.IsNullOrWhiteSpace(temporaryFoldersTemp) && Directory.Exists(temporaryFoldersTemp))
				{
					Directory.Delete(temporaryFoldersTemp, true);
				}
				// Managers are disposed whether or not the copy finished; with a local end, the
				// same manager object sits in all three variables of that end.
				if (sourcepayablesDocumentManager != null)
					sourcepayablesDocumentManager.Dispose();
				if (sourcereceivablesDocumentManager != null)
					sourcereceivablesDocumentManager.Dispose();
				if (sourcetransactionDocumentManager != null)
					sourcetransactionDocumentManager.Dispose();
				if (targetPayablesDocumentManager != null)
					targetPayablesDocumentManager.Dispose();
				if (targetReceivablesDocumentManager != null)
					targetReceivablesDocumentManager.Dispose();
				if (targetTransactionDocumentManager != null)
					targetTransactionDocumentManager.Dispose();
			}
			return TzCommandError.NoError;
		}

		/// <summary>
		/// Command handler that reconciles a client's stored files with the HasDocument flags of
		/// its records, area by area, using the config in managerSettings. A file whose record is
		/// unflagged is reported as DocumentNotLinked, flagged and linked again; a file with no
		/// record is reported as LinkedRecordNotFound; a flagged record with no file is reported as
		/// SearchFileError. Progress and the error protocol reach the caller through
		/// DocumentsProcess.
		/// </summary>
		internal static TzCommandError SyncDocuments(TzNetClient TZ_CI)
		{
			TzCommandError err = TzCommandError.GenericError;
			if ((err = SQLTransaction.CheckOnInputValues(
				TZ_CI.ds_in, "Settings", 1, 
				"clientName", typeof(String), -1, "managerSettings", typeof(String), -1,
				"syncPayables", typeof(Boolean), "syncReceivables", typeof(Boolean), "syncTransaction", typeof(Boolean))) != TzCommandError.NoError)
				return err;

			string clientName = TZ_CI.ds_in.Tables["Settings"].Rows[0]["clientName"].ToString();
			string managerSettings = TZ_CI.ds_in.Tables["Settings"].Rows[0]["managerSettings"].ToString();
			bool syncPayables = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["syncPayables"];
			bool syncReceivables = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["syncReceivables"];
			bool syncTransaction = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["syncTransaction"];

			int clientID;
			if ((err = CheckDMS(TZ_CI, out clientID, clientName)) != TzCommandError.NoError)
				return err;

			int syncedDocumentsCount = 0;
			int documentsCount = 0;
			DocumentManager transactionDocumentManager = null;
			DocumentManager receivablesDocumentManager = null;
			DocumentManager payablesDocumentManager = null;
			try
			{
				// An area gets a manager only when the config defines it and its sync flag is set;
				// later steps test the manager for null instead of the flag.
				var dmsManager = new DMSManager(TZ_CI, managerSettings);
				if (dmsManager.TransactionSettings != null && syncTransaction)
					err = GetDocumentManager(TZ_CI, dmsManager.GetProfile(dmsManager.TransactionSettings), true, out transactionDocumentManager);
				if (err != TzCommandError.NoError) return err;
				if (dmsManager.PayablesSettings != null && syncPayables)
					err = GetDocumentManager(TZ_CI, dmsManager.GetProfile(dmsManager.PayablesSettings), true, out payablesDocumentManager);
				if (err != TzCommandError.NoError) return err;
				if (dmsManager.ReceivablesSettings != null && syncReceivables)
					err = GetDocumentManager(TZ_CI, dmsManager.GetProfile(dmsManager.ReceivablesSettings), true, out receivablesDocumentManager);
				if (err != TzCommandError.NoError) return err;

				var transactionDocumentFileSettings = new List<IDMSTransactionFileSettings>();
				var receivablesDocumentFileSettings = new List<IDMSInvoiceFileSettings>();
				var payablesDocumentFileSettings = new List<IDMSInvoiceFileSettings>();

				TzDBManager dbm = new TzDBManager(TZ_CI);
				var documentsProcess = new DocumentsProcess(TZ_CI, 0);

				// get trnasactions
				if (transactionDocumentManager != null) 
				{
					TzDataTable transactions;
					dbm.Table = TzTable.FiscalYear;
					dbm.SelFlt |= TzFiscalYearFilter.Name;
					dbm.Criteria.Add(TzFiscalYearFilter.FirmFID, TzSQLOperator.eq, clientID);
					err = dbm.dbSelect(out transactions);
					if (err != TzCommandError.NoError) return err;

					foreach (TzDataRow fiscalYear in transactions.Rows)
					{
						string fiscalYearName = fiscalYear[TzFiscalYearFilter.Name].StringTrimValue;
						transactionDocumentFileSettings.AddRange(transactionDocumentManager.GetTransactions(TZ_CI, clientName, fiscalYearName));
						// Reassigned from the growing list on each fiscal year, so after the loop
						// it equals the number of transaction files.
						documentsCount = transactionDocumentFileSettings.Count;
						documentsProcess.Progress(0, documentsCount);
					}
				}
				if (receivablesDocumentManager != null)
				{
					// Customer and vendor file lists come from their own stores and are added to
					// the running total.
					receivablesDocumentFileSettings = receivablesDocumentManager.GetInvoices(TZ_CI, clientName, TzPersonRole.Customer);
					documentsCount += receivablesDocumentFileSettings.Count;
					documentsProcess.Progress(0, documentsCount);
				}
				if (payablesDocumentManager != null)
				{
					payablesDocumentFileSettings = payablesDocumentManager.GetInvoices(TZ_CI, clientName, TzPersonRole.Vendor);
					documentsCount += payablesDocumentFileSettings.Count;
					documentsProcess.Progress(0, documentsCount);
				}

				// transactions
				if (transactionDocumentManager != null)
				{
					TzDataTable dbTransactions;
					dbm.Table = TzTable.FiscalYear;
					dbm.SelFlt |= TzFilter.EmptyFilter | TzFiscalYearFilter.Name | TzFiscalYearFilter.ID;
					dbm.Criteria.Add(TzFiscalYearFilter.FirmFID, TzSQLOperator.eq, clientID);
					err = dbm.dbSelect(out dbTransactions);
					if (err != TzCommandError.NoError) return err;

					dbm.Table = TzTable.Transaction;
					dbm.SelFlt |= TzFilter.EmptyFilter | TzTransactionFilter.DocNum | TzTransactionFilter.GUID | TzTransactionFilter.FiscalYearFID | TzTransactionFilter.HasDocument;
					dbm.FrnFlt |= TzTransactionFrnFilter.fiscalYearFrnFilterUserCompanySearchKey;
					dbm.Criteria.Add(TzTransactionFrnFilter.firmFrnFID, TzSQLOperator.eq, clientID);
					// Deleted transactions are left out, so files filed under their numbers are
					// reported as LinkedRecordNotFound.
					dbm.Criteria.Add(TzTransactionFilter.IsDeleted, TzSQLOperator.eq, false);
					TzDataTable transactions;
					err = dbm.dbSelect(out transactions);
					if (err != TzCommandError.NoError) return err;

					// Per fiscal year name, compared ignoring case, Item1 maps doc number to every
					// live transaction row and Item2 only the rows with HasDocument set. Matched
					// files remove their entries, so what is left in Item2 at the end are flagged
					// records with no file.
					Dictionary<string, Tuple<Dictionary<int, TzDataRow>, Dictionary<int, TzDataRow>>> transactionList = new Dictionary<string, Tuple<Dictionary<int, TzDataRow>, Dictionary<int, TzDataRow>>>(StringComparer.OrdinalIgnoreCase);
					foreach (TzDataRow row in transactions.Rows)
					{
						string fiscalYearName = row[TzTransactionFrnFilter.fiscalYearFrnFilterUserCompanySearchKey].StringTrimValue;
						Dictionary<int, TzDataRow> transaction = null;
						Dictionary<int, TzDataRow> linkedTransaction = null;
						if (transactionList.ContainsKey(fiscalYearName))
						{
							transaction = transactionList[fiscalYearName].Item1;
							linkedTransaction = transactionList[fiscalYearName].Item2;
						}
						else
						{
							transaction = new Dictionary<int,TzDataRow>();
							linkedTransaction = new Dictionary<int,TzDataRow>();
							transactionList.Add(fiscalYearName, new Tuple<Dictionary<int, TzDataRow>, Dictionary<int, TzDataRow>>(transaction, linkedTransaction));
						}
						
						// Doc numbers must be unique within a fiscal year here, since
						// Dictionary.Add throws on a repeated key.
						transaction.Add(row[TzTransactionFilter.DocNum].IntValue, row);
						if (row[TzTransactionFilter.HasDocument].BooleanValue)
						{
							linkedTransaction.Add(row[TzTransactionFilter.DocNum].IntValue, row);
						}
					}

					foreach (var fileSettings in transactionDocumentFileSettings)
					{
						// Files with doc number 0 are ignored and don't advance progress.
						if (fileSettings.DocNum != 0)
						{
							var dates = transactionList.ContainsKey(fileSettings.FiscalYearName) ? transactionList[fileSettings.FiscalYearName] : null;
							var transaction = dates == null ? null : dates.Item1;
							var linkedTransaction = dates == null ? null : dates.Item2;
							if (transaction != null && transaction.ContainsKey(fileSettings.DocNum))
							{
								var row = transaction[fileSettings.DocNum];
								// A flagged record with a file is consistent; only its entry in
								// the leftover set is removed.
								if (row[TzTransactionFilter.HasDocument].BooleanValue)
								{
									linkedTransaction.Remove(fileSettings.DocNum);
								}
								else
								{
									// An unflagged record that has a file is reported, flagged in
									// the database and then linked; an error from the flag update
									// stops the sync.
									documentsProcess.errProtocol.Add(new TzErrorItem(TzCommandError.DocumentNotLinked, row));
									dbm.Table = TzTable.Transaction;
									dbm.UpdFlt |= TzTransactionFilter.HasDocument;
									dbm.DataRow[TzTransactionFilter.HasDocument].Value = true;
									dbm.Criteria.Add(TzTransactionFilter.GUID, TzSQLOperator.eq, row.Guid);
									err = dbm.dbUpdate();
									if (err != TzCommandError.NoError) return err;
									transactionDocumentManager.LinkTransactionDocument(TZ_CI, fileSettings, clientName, fileSettings.FiscalYearName, fileSettings.DocNum.ToString(), row.Guid);
								}
								// Removing the matched record means a second file with the same
								// number finds no record and is reported as LinkedRecordNotFound.
								transaction.Remove(fileSettings.DocNum);
							}
							else
							{
								var tzrow = new TzDataRow(TzTable.Transaction);
								tzrow[TzTransactionFilter.DocNum].Value = fileSettings.DocNum;
								documentsProcess.errProtocol.Add(new TzErrorItem(TzCommandError.LinkedRecordNotFound, tzrow));
							}
							documentsProcess.Progress(++syncedDocumentsCount);
						}
					}

					// Every row still in a fiscal year's flagged set had no file in the store and
					// is reported as SearchFileError.
					List<TzDataRow> notLinkedTransactions = new List<TzDataRow>();
					foreach (Tuple<Dictionary<int, TzDataRow>, Dictionary<int, TzDataRow>> list in transactionList.Values)
					{
						Dictionary<int, TzDataRow> linkedTransactions = list.Item2;
						if (linkedTransactions.Count > 0)
						{
							foreach (TzDataRow row in linkedTransactions.Values)
							{
								notLinkedTransactions.Add(row);
							}
						}
					}
					if (notLinkedTransactions.Count > 0)
					{
						foreach (TzDataRow row in notLinkedTransactions)
						{
							documentsProcess.errProtocol.Add(new TzErrorItem(TzCommandError.SearchFileError, row));
						}
					}
				}

				// receivables
				if (receivablesDocumentManager != null)
				{
					var personRole = TzPersonRole.Customer;
					dbm.Table = TzTable.Invoice;
					// Only non-deleted customer invoices of the client take part in the matching.
					dbm.SelFlt |= TzFilter.EmptyFilter | TzInvoiceFilter.InvoiceNumber | TzInvoiceFilter.GUID | TzInvoiceFilter.HasDocument | TzInvoiceFilter.TypeOfInvoice | TzInvoiceFilter.PersonRoleFID;
					dbm.FrnFlt |= TzFilter.EmptyFilter | TzInvoiceFrnFilter.PersonSearchKey | TzInvoiceFrnFilter.VendorExtraInfo;
					dbm.Criteria.Add(TzInvoiceFilter.FirmFID, TzSQLOperator.eq, clientID);
					dbm.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.eq, (int)personRole);
					dbm.Criteria.Add(TzInvoiceFilter.IsDeleted, TzSQLOperator.eq, false);
					TzDataTable dtInvoices;
					err = dbm.dbSelect(out dtInvoices);
					if (err != TzCommandError.NoError) return err;

					// Same scheme as transactions with one key space per role: invoices holds all
					// rows, linkedInvoices the flagged ones; invoice numbers must be unique per
					// role, since Dictionary.Add throws on a repeat.
					Dictionary<int, TzDataRow> invoices = new Dictionary<int, TzDataRow>();
					Dictionary<int, TzDataRow> linkedInvoices = new Dictionary<int, TzDataRow>();
					foreach (TzDataRow row in dtInvoices.Rows)
					{
						invoices.Add(row[TzInvoiceFilter.InvoiceNumber].IntValue, row);
						if (row[TzInvoiceFilter.HasDocument].BooleanValue)
						{
							linkedInvoices.Add(row[TzInvoiceFilter.InvoiceNumber].IntValue, row);
						}
					}

					foreach (var fileSettings in receivablesDocumentFileSettings)
					{
						if (fileSettings.InvoiceNum != 0)
						{
							if (invoices.ContainsKey(fileSettings.InvoiceNum))
							{
								var row = invoices[fileSettings.InvoiceNum];
								if (row[TzInvoiceFilter.HasDocument].BooleanValue)
								{
									linkedInvoices.Remove(fileSettings.InvoiceNum);
								}
								else
								{
									documentsProcess.errProtocol.Add(new TzErrorItem(TzCommandError.DocumentNotLinked, row));
									dbm.Table = TzTable.Invoice;
									dbm.UpdFlt |= TzInvoiceFilter.HasDocument;
									dbm.DataRow[TzInvoiceFilter.HasDocument].Value = true;
									dbm.Criteria.Add(TzInvoiceFilter.GUID, TzSQLOperator.eq, row.Guid);
									err = dbm.dbUpdate();
									if (err != TzCommandError.NoError) return err;
									receivablesDocumentManager.LinkInvoiceDocument(TZ_CI, fileSettings, clientName, personRole, fileSettings.InvoiceNum.ToString(), row.Guid);
								}
								invoices.Remove(fileSettings.InvoiceNum);
							}
							else
							{
								var tzrow = new TzDataRow(TzTable.Invoice);
								tzrow[TzInvoiceFilter.InvoiceNumber].Value = fileSettings.InvoiceNum;
								documentsProcess.errProtocol.Add(new TzErrorItem(TzCommandError.LinkedRecordNotFound, tzrow));
							}
							documentsProcess.Progress(++syncedDocumentsCount);
						}
					}

					// Flagged customer invoices that no file matched are reported as
					// SearchFileError.
					if (linkedInvoices.Count > 0)
					{
						List<TzDataRow> notLinkedInvoices = new List<TzDataRow>();
						foreach (TzDataRow row in linkedInvoices.Values)
						{
							notLinkedInvoices.Add(row);
						}
						foreach (var row in notLinkedInvoices)
						{
							documentsProcess.errProtocol.Add(new TzErrorItem(TzCommandError.SearchFileError, row));
						}
					}
				}

				// payables
				if (payablesDocumentManager != null)
				{
					// Vendor invoices go through the same matching as customer invoices, using the
					// payables manager.
					var personRole = TzPersonRole.Vendor;
					dbm.Table = TzTable.Invoice;
					dbm.SelFlt |= TzFilter.EmptyFilter | TzInvoiceFilter.InvoiceNumber | TzInvoiceFilter.GUID | TzInvoiceFilter.HasDocument | TzInvoiceFilter.TypeOfInvoice | TzInvoiceFilter.PersonRoleFID;
					dbm.FrnFlt |= TzFilter.EmptyFilter | TzInvoiceFrnFilter.PersonSearchKey | TzInvoiceFrnFilter.VendorExtraInfo;
					dbm.Criteria.Add(TzInvoiceFilter.FirmFID, TzSQLOperator.eq, clientID);
					dbm.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.eq, (int)personRole);
					dbm.Criteria.Add(TzInvoiceFilter.IsDeleted, TzSQLOperator.eq, false);
					TzDataTable dtInvoices;
					err = dbm.dbSelect(out dtInvoices);
					if (err != TzCommandError.NoError) return err;

					Dictionary<int, TzDataRow> invoices = new Dictionary<int, TzDataRow>();
					Dictionary<int, TzDataRow> linkedInvoices = new Dictionary<int, TzDataRow>();
					foreach (TzDataRow row in dtInvoices.Rows)
					{
						invoices.Add(row[TzInvoiceFilter.InvoiceNumber].IntValue, row);
						if (row[TzInvoiceFilter.HasDocument].BooleanValue)
						{
							linkedInvoices.Add(row[TzInvoiceFilter.InvoiceNumber].IntValue, row);
						}
					}

					foreach (var fileSettings in payablesDocumentFileSettings)
					{
						if (fileSettings.InvoiceNum != 0)
						{
							if (invoices.ContainsKey(fileSettings.InvoiceNum))
							{
								var row = invoices[fileSettings.InvoiceNum];
								if (row[TzInvoiceFilter.HasDocument].BooleanValue)
								{
									linkedInvoices.Remove(fileSettings.InvoiceNum);
								}
								else
								{
									documentsProcess.errProtocol.Add(new TzErrorItem(TzCommandError.DocumentNotLinked, row));
									dbm.Table = TzTable.Invoice;
									dbm.UpdFlt |= TzInvoiceFilter.HasDocument;
									dbm.DataRow[TzInvoiceFilter.HasDocument].Value = true;
									dbm.Criteria.Add(TzInvoiceFilter.GUID, TzSQLOperator.eq, row.Guid);
									err = dbm.dbUpdate();
									if (err != TzCommandError.NoError) return err;
									payablesDocumentManager.LinkInvoiceDocument(TZ_CI, fileSettings, clientName, personRole, fileSettings.InvoiceNum.ToString(), row.Guid);
								}
								invoices.Remove(fileSettings.InvoiceNum);
							}
							else
							{
								var tzrow = new TzDataRow(TzTable.Invoice);
								tzrow[TzInvoiceFilter.InvoiceNumber].Value = fileSettings.InvoiceNum;
								documentsProcess.errProtocol.Add(new TzErrorItem(TzCommandError.LinkedRecordNotFound, tzrow));
							}
							documentsProcess.Progress(++syncedDocumentsCount);
						}
					}

					if (linkedInvoices.Count > 0)
					{
						List<TzDataRow> notLinkedInvoices = new List<TzDataRow>();
						foreach (TzDataRow row in linkedInvoices.Values)
						{
							notLinkedInvoices.Add(row);
						}
						foreach (var row in notLinkedInvoices)
						{
							documentsProcess.errProtocol.Add(new TzErrorItem(TzCommandError.SearchFileError, row));
						}
					}
				}

				// Final notice with value equal to count, so it is sent regardless of the throttle
				// and carries any errors still queued.
				documentsProcess.Progress(documentsCount);
			}
			finally
			{
				// Each manager is disposed even after an early return from inside the try.
				if (transactionDocumentManager != null)
				{
					transactionDocumentManager.Dispose();
				}
				if (receivablesDocumentManager != null)
				{
					receivablesDocumentManager.Dispose();
				}
				if (payablesDocumentManager != null)
				{
					payablesDocumentManager.Dispose();
				}
			}
			return TzCommandError.NoError;
		}

		/// <summary>
		/// Builds an in-memory Obbenix profile for a LocalDocumentProvider rooted at rootPath, with
		/// transaction, receivables and payables settings all pointing at the one general profile
		/// ID. One DocumentManager can thus stand for all three areas, which is how
		/// MigrateDocuments uses it for a local source or target.
		/// </summary>
		private static DocumentManager GetLocalDocumentProvider(string rootPath)
		{
			ObbenixDMSSettings dialogSettings = new ObbenixDMSSettings();
			dialogSettings.GeneralSettings = dialogSettings.CreateGeneralSettings();
			dialogSettings.TransactionSettings = dialogSettings.CreateTransactionSettings();
			dialogSettings.TransactionSettings.ProfileID = dialogSettings.GeneralSettings.ID;
			dialogSettings.ReceivablesSettings = dialogSettings.CreateReceivablesSettings();
			dialogSettings.ReceivablesSettings.ProfileID = dialogSettings.GeneralSettings.ID;
			dialogSettings.PayablesSettings = dialogSettings.CreatePayablesSettings();
			dialogSettings.PayablesSettings.ProfileID = dialogSettings.GeneralSettings.ID;
			return new DocumentManager(new LocalDocumentProvider(rootPath), dialogSettings);
		}

		/// <summary>
		/// Command handler that stores the uploaded documentFile attachment through the local file
		/// proxy. The Settings row says whether to use the client root, create a date subfolder and
		/// replace an existing file; the FileParts table, with any number of rows, supplies parts
		/// added to the settings in row order. The attachment's temp file is deleted after the
		/// upload.
		/// </summary>
		internal static TzCommandError UploadFile(TzNetClient TZ_CI)
		{
			TzCommandError err = TzCommandError.GenericError;
			if ((err = SQLTransaction.CheckOnInputValues(
				TZ_CI.ds_in, "Settings", 1, "createDateSubFolder", typeof(Boolean), "useClientRoot", typeof(Boolean), "withReplace", typeof(Boolean), "fileName", typeof(String), -1)) != TzCommandError.NoError)
				return err;
			if ((err = SQLTransaction.CheckOnInputValues(
				TZ_CI.ds_in, "FileParts", -1, "filePart", typeof(String), -1)) != TzCommandError.NoError)
				return err;

			int clientID;
			if ((err = CheckDMS(TZ_CI, out clientID)) != TzCommandError.NoError)
				return err;

			LocalFilesProxySettings fileSettings = new LocalFilesProxySettings();
			fileSettings.UseClientRoot = (Boolean)TZ_CI.ds_in.Tables["Settings"].Rows[0]["useClientRoot"];
			fileSettings.UseDatesSubFolder = (Boolean)TZ_CI.ds_in.Tables["Settings"].Rows[0]["createDateSubFolder"];
			
			Boolean withReplace = (Boolean)TZ_CI.ds_in.Tables["Settings"].Rows[0]["withReplace"];
			
			// Path.GetFileName keeps only the last segment, e.g. "a\b\report.pdf" gives
			// "report.pdf", so any folder part in the sent name is dropped.
			string fileName = Path.GetFileName(TZ_CI.ds_in.Tables["Settings"].Rows[0]["fileName"].ToString());
			
			List<string> tempPaths = new List<string>();
			foreach(DataRow row in TZ_CI.ds_in.Tables["FileParts"].Rows)
			{
				fileSettings.FileParts.Add(row[0].ToString());
			}
			
			TzQueryAttachment attachment = TZ_CI.readQuery.Attachments["documentFile"];;
			
			LocalFilesProxy fileProxy = new LocalFilesProxy();
			fileProxy.UploadFile(attachment.filePath, fileName, withReplace, new LocalDMSGeneralSettings(), fileSettings, TZ_CI);
			TzUtils.DeleteFile(attachment.filePath);

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Asks the store directly whether the record's number has a file, without reading or
		/// changing HasDocument; exists stays false on any error.
		/// </summary>
		internal static TzCommandError IsLinkedDocumentExists(TzNetClient TZ_CI, Guid tranasctionID, Guid invoiceID, out bool exists)
		{
			exists = false;
			int clientID;
			TzCommandError err = CheckDMS(TZ_CI, out clientID);
			if (err != TzCommandError.NoError)
				return err;
			
			string clientName = null;
			string fiscalYearName = null;
			string docNum = null;
			string invoiceNum = null;
			TzPersonRole personRole = TzPersonRole.Empty;

			if ((err = GetTransactionDocumentMetaData(TZ_CI, tranasctionID, invoiceID, out clientName, out fiscalYearName, out personRole, out docNum, out invoiceNum)) != TzCommandError.NoError)
				return err;

			DocumentManager documentManager;
			if (docNum != null)
			{
				if ((err = GetTransactionDocumentManager(TZ_CI, clientID, false, out documentManager)) != TzCommandError.NoError)
					return err;

				exists = documentManager.IsTransactionDocumentExists(TZ_CI, clientName, fiscalYearName, docNum);
			}
			else
			{
				if ((err = GetInvoiceDocumentManager(TZ_CI, clientID, personRole, false, out documentManager)) != TzCommandError.NoError)
					return err;

				exists = documentManager.IsInvoiceDocumentExists(TZ_CI, clientName, personRole, invoiceNum);
			}

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Returns DuplicateClientName when another client with any PermBook flag set in a
		/// user-company row has a name equal to clientName once illegal characters are removed,
		/// compared ignoring case; e.g. "ACME" and "acme" collide. Sanitized names are compared
		/// because a client's archive folder path is built from that form, as ArchiveClientFolder
		/// shows.
		/// </summary>
		internal static TzCommandError CheckClientNameIsUsed(INetClient TZ_CI, string clientName, int clientID)
		{
			var fileManager = GetFileManager();
			var name = fileManager.RemoveIllegalCharacters(clientName);

			TzDBManager dbm = new TzDBManager(TZ_CI);
			TzDataTable table = null;
			dbm.Table = TzTable.UserCompany;
			dbm.FrnFlt |= TzUserClientFrnFilter.ClientName;
			// The client being checked is excluded, so keeping a client's own name passes.
			dbm.Criteria.Add(TzUserClientFilter.FirmFID, TzSQLOperator.ne, clientID);
			dbm.Criteria.BeginGroup();
			dbm.Criteria.Add(TzUserClientFilter.PermBookSales, TzSQLOperator.eq, true);
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.or);
			dbm.Criteria.Add(TzUserClientFilter.PermBookPurchase, TzSQLOperator.eq, true);
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.or);
			dbm.Criteria.Add(TzUserClientFilter.PermBookFI, TzSQLOperator.eq, true);
			dbm.Criteria.EndGroup();
			TzCommandError err = dbm.dbSelect(out table);
			if (err != TzCommandError.NoError)
				return err;

			foreach(TzDataRow row in table.Rows)
			{
				var cmpName = fileManager.RemoveIllegalCharacters(row[TzUserClientFrnFilter.ClientName].StringTrimValue);
				if (StringComparer.OrdinalIgnoreCase.Compare(name, cmpName) == 0)
				{
					return TzCommandError.DuplicateClientName;
				}
			}

			return TzCommandError.NoError;
		}

		/// <summary>
		/// The client's DMS is activated by its document storages: those of its stored profile or,
		/// for a migration that writes its profile (its first one too), those it writes.
		/// </summary>
		internal static TzCommandError CheckDMS(TzNetClient TZ_CI, out int clientID, string clientName = null, string dmsSettings = null)
		{
			// err is shared with the finally block: each failing path assigns it before returning,
			// so a failure is logged under CheckDMS.
			TzCommandError err = TzCommandError.NoError;
			try
			{
				clientID = TZ_CI.ClientID;
				// An explicit name wins over the session's client name; a blank result skips the
				// lookup and keeps TZ_CI.ClientID.
				clientName = clientName ?? TZ_CI.ClientName;
				if (!string.IsNullOrWhiteSpace(clientName))
				{
					Guid companyGUID;
					err = TZ_CI.GetClientID(clientName, out companyGUID);
					if (err != TzCommandError.NoError)
						return err;
					// The session is switched only when the named client differs from its current
					// one.
					if (companyGUID != TZ_CI.ClientGUID)
					{
						err = TZ_CI.SetClient(companyGUID, null, true, false);
						if (err != TzCommandError.NoError)
							return err;
						// The session's client row (its name: the archive's client folder) follows the switch.
						TZ_CI.InitClientData();
					}

					// The numeric ID is taken from the session's client cache by GUID.
					clientID = TZ_CI.sqlHelper.ClientCache.FindClient(companyGUID).ID;
				}

				// The client's document storages (its DMS profile, kept in its config).
				DMSManager dmsManager = dmsSettings == null ? null : new DMSManager(TZ_CI, dmsSettings);
				// Settings passed in by a migration take the place of the stored config.
				if (dmsManager == null && (err = GetDMSManager(TZ_CI, clientID, out dmsManager)) != TzCommandError.NoError)
					return err;

				TzDBManager dbm = new TzDBManager(TZ_CI);
				// With a user ID, activation is judged on the client's LegalEntity row read with
				// that user's report and view permissions; Rows[0] requires the row to exist, and
				// the manager receives it through SetDMSFlags before IsDMSActivated checks it.
				if (TZ_CI.UserID != -1)
				{
					TzDataTable table = null;
					dbm.Table = TzTable.LegalEntity;
					dbm.SelFlt |= TzClientFilter.ClientConfig;
					dbm.FrnFlt |= TzFilter.EmptyFilter | TzClientFrnFilter.PermReportSales | TzClientFrnFilter.PermReportPurchase | TzClientFrnFilter.PermReportFI | 
						TzClientFrnFilter.PermViewSales | TzClientFrnFilter.PermViewPurchase | TzClientFrnFilter.PermViewFI;
					dbm.Criteria.Add(TzClientFilter.ID, TzSQLOperator.eq, clientID);
					dbm.SetParam(TzFieldParam.ParentID, TZ_CI.UserID);
					err = dbm.dbSelect(out table);
					if (err != TzCommandError.NoError)
						return err;

					dmsManager.SetDMSFlags(table.Rows[0]);
					if (!DMSManager.IsDMSActivated(table.Rows[0]))
					{
						return err = TzCommandError.DMSNotActivated;
					}
				}
				else
				{
					// With UserID -1, activation needs a user-company row for the client with
					// sales or FI booking permission or a non-zero security level, or else at
					// least one storage in the DMS settings.
					TzDataTable table = null;
					dbm.Table = TzTable.UserCompany;
					dbm.SelFlt |= TzFilter.EmptyFilter | TzUserClientFilter.PermBookSales | TzUserClientFilter.PermBookPurchase | TzUserClientFilter.PermBookFI;
					dbm.Criteria.Add(TzUserClientFilter.FirmFID, TzSQLOperator.eq, clientID);
					dbm.Criteria.GroupOperator(TzSQLGroupOperator.and);
					dbm.Criteria.BeginGroup();
					dbm.Criteria.Add(TzUserClientFilter.PermBookSales, TzSQLOperator.eq, true);
					dbm.Criteria.GroupOperator(TzSQLGroupOperator.or);
					dbm.Criteria.Add(TzUserClientFilter.PermBookFI, TzSQLOperator.eq, true);
					dbm.Criteria.GroupOperator(TzSQLGroupOperator.or);
					dbm.Criteria.Add(TzUserClientFrnFilter.SecurityLevel, TzSQLOperator.ne, 0);
					dbm.Criteria.EndGroup();
					dbm.SetParam(TzFieldParam.ParentID, TZ_CI.UserID);
					err = dbm.dbSelect(out table);
					if (err != TzCommandError.NoError)
						return err;

					if (table.Rows.Count == 0 && !dmsManager.HasAnyStorage)
					{
						return err = TzCommandError.DMSNotActivated;
					}
				}
			}
			finally
			{
				if (err != TzCommandError.NoError)
					TzServer.LogCommandError("CheckDMS", err);
			}

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Renames a client's archive folder; both names pass through RemoveIllegalCharacters so
		/// they match folder names built elsewhere from client names.
		/// </summary>
		internal static void ChangePath(string oldClientName, string newClientName)
		{
			var fileManager = GetFileManager();
			string oldName = fileManager.RemoveIllegalCharacters(oldClientName);
			string newName = fileManager.RemoveIllegalCharacters(newClientName);
			fileManager.ChangePath(oldName, newName);
		}

		/// <summary>
		/// Copies a client's archive folder to the folder of another client name, both names
		/// sanitized first.
		/// </summary>
		internal static void CopyPath(string sourceClientName, string targetClientName)
		{
			var fileManager = GetFileManager();
			string sourceName = fileManager.RemoveIllegalCharacters(sourceClientName);
			string targetName = fileManager.RemoveIllegalCharacters(targetClientName);
			fileManager.CopyPath(sourceName, targetName);
		}

		/// <summary>
		/// Removes the archive folder of a client name after sanitizing it.
		/// </summary>
		internal static void DeletePath(string clientName)
		{
			var fileManager = GetFileManager();
			string name = fileManager.RemoveIllegalCharacters(clientName);
			fileManager.DeletePath(name);
		}

		/// <summary>
		/// Hands the new archive root to FileManager.ChangeRoot with its flag set to true.
		/// </summary>
		internal static void ChangeRootPath(string newPath)
		{
			var fileManager = GetFileManager();
			fileManager.ChangeRoot(newPath, true);
		}

		/// <summary>
		/// True when the archive path doesn't exist or holds no .zip file in any subfolder; files
		/// of other types don't count.
		/// </summary>
		internal static bool IsArchiveEmpty()
		{
			var archivePath = TzServer.Settings.Current.ArchivePath;
			return !Directory.Exists(archivePath) || Directory.GetFiles(archivePath, "*.zip", SearchOption.AllDirectories).Length == 0;
		}

		/// <summary>
		/// Zips the subfolders of a client's archive folder, uncompressed, into a temp file named
		/// after the sanitized client; returns null when the client has no folder.
		/// </summary>
		internal static string ArchiveClientFolder(string clientName)
		{
			var fileManager = GetFileManager();
			string name = fileManager.RemoveIllegalCharacters(clientName);
			var clientPath = fileManager.GenerateFullPath(name);
			if (!Directory.Exists(clientPath))
				return null;
			var clientArchivePath = TzTypesSettings.GetTempFileFullPath(name + defExt, true);
			TzUtils.ZipAll(0, Directory.GetDirectories(clientPath), clientArchivePath);
			return clientArchivePath;
		}

		/// <summary>
		/// Creates the client's archive folder and unpacks the archive into it, returning the
		/// folder path.
		/// </summary>
		internal static string UnArchiveClientFolder(string clientName, string archivePath)
		{
			var fileManager = GetFileManager();
			string name = fileManager.RemoveIllegalCharacters(clientName);
			var clientPath = fileManager.GenerateFullPath(name);
			fileManager.CreatePath(name);
			TzUtils.UnZipAll(archivePath, clientPath);
			return clientPath;
		}

		/// <summary>
		/// Zips the archive root's subfolders into a temp Archive.zip; returns null when the root
		/// doesn't exist or holds neither folders nor files.
		/// </summary>
		internal static string ArchiveRootFolder()
		{
			var archivePath = TzServer.Settings.Current.ArchivePath;
			if (!Directory.Exists(archivePath) || (Directory.GetDirectories(archivePath).Length == 0 && Directory.GetFiles(archivePath).Length == 0))
				return null;
			var tempPath = TzTypesSettings.GetTempFileFullPath(archiveFileName, true);
			TzUtils.ZipAll(0, Directory.GetDirectories(archivePath), tempPath);
			return tempPath;
		}

		/// <summary>
		/// Unpacks an archive into the archive root and returns that root path.
		/// </summary>
		internal static string UnArchiveRootFolder(string archivePath)
		{
			var fileManager = GetFileManager();
			var archiveRootPath = TzServer.Settings.Current.ArchivePath;
			TzUtils.UnZipAll(archivePath, archiveRootPath);
			return archiveRootPath;
		}

		/// <summary>
		/// Builds an uncompressed zip of only the archived files that belong to the records in ds:
		/// one folder per fiscal year for transactions, then Receivables and Payables. allPaths
		/// receives every file put in the zip, ready for DeleteFiles. Returns null when the client
		/// has no archive folder.
		/// </summary>
		internal static string ArchiveDataSet(string clientName, DataSet ds, out List<string> allPaths)
		{
			allPaths = new List<string>();
			string clientAlias;
			Dictionary<string, List<string>> transactions;
			List<string> receivables;
			List<string> payables;
			GetLists(ds, out transactions, out receivables, out payables);

			string tempFilePath;
			Dictionary<string, List<string>> transactionArchivePaths;
			List<string> receivablesArchivePathes;
			List<string> payablesArchivePathes;
			if ((tempFilePath = GetFilePaths(clientName, transactions, receivables, payables,
				out clientAlias, out transactionArchivePaths, out receivablesArchivePathes, out payablesArchivePathes)) == null)
				return null;

			// A file left under the same temp name by an earlier call is removed first.
			if (File.Exists(tempFilePath))
			{
				File.Delete(tempFilePath);
			}

			using (FileStream fs = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write))
			using (var zipStream = new ZipOutputStream(fs))
			{
				// Level 0 stores entries without compression; each ZipAll call below writes into
				// this one stream under the folder name it is given.
				zipStream.SetLevel(0);
				foreach (string subfolder in transactionArchivePaths.Keys)
				{
					allPaths.AddRange(transactionArchivePaths[subfolder]);
					TzUtils.ZipAll(0, transactionArchivePaths[subfolder].ToArray(), tempFilePath, subfolder, zipStream);
				}
				TzUtils.ZipAll(0, receivablesArchivePathes.ToArray(), tempFilePath, defReceivables, zipStream);
				TzUtils.ZipAll(0, payablesArchivePathes.ToArray(), tempFilePath, defPayables, zipStream);
				allPaths.AddRange(receivablesArchivePathes);
				allPaths.AddRange(payablesArchivePathes);
			}
			return tempFilePath;
		}

		/// <summary>
		/// Splits ds into number lists: invoice numbers by role, Customer to receivables and any
		/// other role to payables, and transaction doc numbers grouped by fiscal year name.
		/// Transactions are listed only when both FiscalYear and Transaction tables are present,
		/// and a transaction whose fiscal year isn't in FiscalYear is left out. Two fiscal years
		/// with the same name make Dictionary.Add throw.
		/// </summary>
		internal static void GetLists(DataSet ds, out Dictionary<string, List<string>> transactions, out List<string> receivablesInvoices, out List<string> payablesInvoices)
		{
			receivablesInvoices = new List<string>();
			payablesInvoices = new List<string>();

			if (ds.Tables.Contains("Invoice"))
			{
				foreach (DataRow row in ds.Tables["Invoice"].Rows)
				{
					if ((TzPersonRole)row["personRoleFID"] == TzPersonRole.Customer)
					{
						receivablesInvoices.Add(row["invoiceNum"].ToString());
					}
					else
					{
						payablesInvoices.Add(row["invoiceNum"].ToString());
					}
				}
			}

			transactions = new Dictionary<string, List<string>>();

			if (ds.Tables.Contains("FiscalYear") && ds.Tables.Contains("Transaction"))
			{
				DataTable fiscalYearTable = ds.Tables["FiscalYear"];
				DataTable transactionTable = ds.Tables["Transaction"];

				Dictionary<int, string> fiscals = new Dictionary<int, string>();
				foreach (DataRow row in fiscalYearTable.Rows)
				{
					fiscals.Add((int)row["fiscalYearID"], row["name"].ToString());
					transactions.Add(row["name"].ToString(), new List<string>());
				}
				foreach (DataRow row in transactionTable.Rows)
				{
					string docNum = row["docNum"].ToString();
					int fiscalYearID = (int)row["fiscalYearFID"];
					if (fiscals.ContainsKey(fiscalYearID))
					{
						transactions[fiscals[fiscalYearID]].Add(docNum);
					}
				}
			}
		}

		internal static void DeleteFiles(List<string> allPaths)
		{
			TzUtils.DeleteFiles(allPaths.ToArray());
		}

		/// <summary>
		/// Picks, under the client's archive folder, the files whose name without extension equals
		/// a listed number, e.g. doc number "42" matches "42.pdf". Transaction files are looked for
		/// in one subfolder per sanitized fiscal year name and keyed by that name; invoices in
		/// Receivables and Payables. Returns null when the client folder doesn't exist, else the
		/// temp zip path to write.
		/// </summary>
		private static string GetFilePaths(string clientName, Dictionary<string, List<string>> transactions, 
			List<string> receivableInvocies, List<string> payableInvoices, out string clientAlias, out Dictionary<string, List<string>> transactionArchivePaths, 
			out List<string> receivableArchivePathes, out List<string> payablesArchivePathes)
		{
			transactionArchivePaths = new Dictionary<string, List<string>>();
			receivableArchivePathes = new List<string>();
			payablesArchivePathes = new List<string>();

			FileManager fileManager = GetFileManager();
			clientAlias = fileManager.RemoveIllegalCharacters(clientName);
			var path = fileManager.GenerateFullPath(clientAlias);
			if (!Directory.Exists(path))
				return null;
			
			foreach(var key in transactions.Keys)
			{
				var name = fileManager.RemoveIllegalCharacters(key);

				transactionArchivePaths.Add(name, new List<string>());
				foreach (var file in fileManager.GetFileList(new string[] { clientAlias, name}))
				{
					if (transactions[key].Contains(Path.GetFileNameWithoutExtension(file)))
						transactionArchivePaths[name].Add(file);
				}
			}

			foreach (var file in fileManager.GetFileList(new string[] { clientAlias, defReceivables }))
			{
				if (receivableInvocies.Contains(Path.GetFileNameWithoutExtension(file)))
					receivableArchivePathes.Add(file);
			}
			foreach (var file in fileManager.GetFileList(new string[] { clientAlias, defPayables }))
			{
				if (payableInvoices.Contains(Path.GetFileNameWithoutExtension(file)))
					payablesArchivePathes.Add(file);
			}

			return TzTypesSettings.GetTempFileFullPath(clientAlias + defExt, true);
		}

		/// <summary>
		/// Creates a new FileManager on the current archive path setting on each call.
		/// </summary>
		private static FileManager GetFileManager()
		{
			return new FileManager(TzServer.Settings.Current.ArchivePath);
		}

		/// <summary>
		/// Builds the manager for the transaction profile in the client's stored config; the
		/// connection flag is passed through unchanged.
		/// </summary>
		private static TzCommandError GetTransactionDocumentManager(TzNetClient TZ_CI, int clientID, bool cahceConnection, out DocumentManager docManager)
		{
			DMSManager dmsManager = null;
			docManager = null;
			TzCommandError err;
			if ((err = GetDMSManager(TZ_CI, clientID, out dmsManager)) != TzCommandError.NoError)
				return err;

			if ((err = GetDocumentManager(TZ_CI, dmsManager.TransactionProfile, cahceConnection, out docManager)) != TzCommandError.NoError)
				return err;

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Builds the manager for the receivables profile in the client's stored config.
		/// </summary>
		private static TzCommandError GetReceivablesDocumentManager(TzNetClient TZ_CI, int clientID, bool cahceConnection, out DocumentManager docManager)
		{
			DMSManager dmsManager = null;
			docManager = null;
			TzCommandError err;
			if ((err = GetDMSManager(TZ_CI, clientID, out dmsManager)) != TzCommandError.NoError)
				return err;

			if ((err = GetDocumentManager(TZ_CI, dmsManager.ReceivalesProfile, cahceConnection, out docManager)) != TzCommandError.NoError)
				return err;

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Builds the manager for the payables profile in the client's stored config.
		/// </summary>
		private static TzCommandError GetPayablesDocumentManager(TzNetClient TZ_CI, int clientID, bool cahceConnection, out DocumentManager docManager)
		{
			DMSManager dmsManager = null;
			docManager = null;
			TzCommandError err;
			if ((err = GetDMSManager(TZ_CI, clientID, out dmsManager)) != TzCommandError.NoError)
				return err;

			if ((err = GetDocumentManager(TZ_CI, dmsManager.PayablesProfile, cahceConnection, out docManager)) != TzCommandError.NoError)
				return err;

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Finds the report storage by storageID in the stored config; a match of another kind
		/// becomes null through the as cast before its profile is looked up.
		/// </summary>
		private static TzCommandError GetReportDocumentManager(TzNetClient TZ_CI, int clientID, Guid storageID, bool cahceConnection, out DocumentManager docManager, out IDMSReportFileSettings fileSettings)
		{
			fileSettings = null;
			DMSManager dmsManager = null;
			docManager = null;
			TzCommandError err;
			if ((err = GetDMSManager(TZ_CI, clientID, out dmsManager)) != TzCommandError.NoError)
				return err;

			fileSettings = dmsManager.FindSettings(storageID) as IDMSReportFileSettings;

			if ((err = GetDocumentManager(TZ_CI, dmsManager.GetProfile(fileSettings), cahceConnection, out docManager)) != TzCommandError.NoError)
				return err;

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Builds the manager for the stored profile whose ID the caller gives, as GetDocument does
		/// from a file's ProfileID.
		/// </summary>
		private static TzCommandError GetDocumentManager(TzNetClient TZ_CI, int clientID, Guid profileID, bool cahceConnection, out DocumentManager docManager)
		{
			DMSManager dmsManager = null;
			docManager = null;
			TzCommandError err;
			if ((err = GetDMSManager(TZ_CI, clientID, out dmsManager)) != TzCommandError.NoError)
				return err;

			if ((err = GetDocumentManager(TZ_CI, dmsManager.GetProfile(profileID), cahceConnection, out docManager)) != TzCommandError.NoError)
				return err;

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Customer maps to the receivables profile; every other role, Empty included, maps to
		/// payables.
		/// </summary>
		private static TzCommandError GetInvoiceDocumentManager(TzNetClient TZ_CI, int clientID, TzPersonRole personRole, bool cahceConnection, out DocumentManager docManager)
		{
			if (personRole == TzPersonRole.Customer)
			{
				return GetReceivablesDocumentManager(TZ_CI, clientID, cahceConnection, out docManager);
			}
			else
			{
				return GetPayablesDocumentManager(TZ_CI, clientID, cahceConnection, out docManager);
			}
		}

		/// <summary>
		/// Wraps the client's stored config string in a DMSManager; a client without a LegalEntity
		/// row gives a null config string here.
		/// </summary>
		private static TzCommandError GetDMSManager(TzNetClient TZ_CI, int clientID, out DMSManager dmsManager)
		{
			dmsManager = null;
			string configString;
			DMSType dmsType;
			TzCommandError err;

			if ((err = GetClientSettings(TZ_CI, clientID, out configString, out dmsType)) != TzCommandError.NoError)
				return err;

			dmsManager = new DMSManager(TZ_CI, configString);
			return TzCommandError.NoError;
		}

		/// <summary>
		/// Turns a profile into a DocumentManager for its provider type. A null profile gives
		/// NoDocuments and an unlicensed type CheckSoftKeyError; None or an unlisted type returns
		/// NoError with docManager null. The Obbenix type uses the local provider, which takes no
		/// connection flag; the other types receive cacheConnection.
		/// </summary>
		private static TzCommandError GetDocumentManager(TzNetClient TZ_CI, DMSProfileSettings dmsProfile, bool cacheConnection, out DocumentManager docManager)
		{
			docManager = null;
			if (dmsProfile != null)
			{
				if(!IsLicensed(TZ_CI, dmsProfile.DMSSProviderType))
					return TzCommandError.CheckSoftKeyError;

				switch (dmsProfile.DMSSProviderType)
				{
					case DMSType.None: break;
					case DMSType.Obbenix: docManager = new DocumentManager(new LocalDocumentProvider(), dmsProfile); break;
					case DMSType.SharePoint: docManager = new DocumentManager(new SharePointDocumentProvider(cacheConnection), dmsProfile); break;
					case DMSType.DocuWare: docManager = new DocumentManager(new DocuwareDocumentProvider(cacheConnection), dmsProfile); break;
					case DMSType.Kendox: docManager = new DocumentManager(new KendoxDocumentProvider(cacheConnection), dmsProfile); break;
					default: break;	
				}
			}
			else
			{
				return TzCommandError.NoDocuments;
			}
			return TzCommandError.NoError;
		}

		/// <summary>
		/// True for system logins and logins licensed for document processing. Otherwise the
		/// Obbenix type passes with any of the three extended-process licences, and any type passes
		/// only with the HQ add-on licence and useDMSViewer set; e.g. a login holding only
		/// ExtendedProcess gets Obbenix but no other provider type.
		/// </summary>
		private static bool IsLicensed(TzNetClient TZ_CI, DMSType type)
		{
			if (!TZ_CI.IsSysLogin && !TzLicenseManager.IsLicensed(TZ_CI.Login, TzLicenseItemType.BProcessDocumentProcess))
			{
				if (!(type == DMSType.Obbenix && (TzLicenseManager.IsLicensed(TZ_CI.Login, TzLicenseItemType.ExtendedProcess) || 
					TzLicenseManager.IsLicensed(TZ_CI.Login, TzLicenseItemType.ExtendedProcessHQ) || TzLicenseManager.IsLicensed(TZ_CI.Login, TzLicenseItemType.ExtendedProcessExport))))
					return TzLicenseManager.IsLicensed(TZ_CI.Login, TzLicenseItemType.ExtendedProcessAddonHQ) && TZ_CI.useDMSViewer;
			}
			return true;
		}

		public static TzCommandError GetClientSettings(TzNetClient TZ_CI, int clientID, out string dmsConfig, out DMSType dmsType)
		{
			dmsConfig = null;
			dmsType = DMSType.None;
			TzDBManager dbm = new TzDBManager(TZ_CI);
			dbm.Table = TzTable.LegalEntity;
			TzDataTable table = null;

			dbm.SelFlt |= TzClientFilter.ClientConfig;
			dbm.FrnFlt |= TzClientFrnFilter.ClientConfigBLOB;
			dbm.Criteria.Add(TzClientFilter.ID, TzSQLOperator.eq, clientID);

			TzCommandError err = dbm.dbSelect(out table);
			if (err != TzCommandError.NoError)
				return err;
			
			if (table.Rows.Count > 0)
			{
				// The ClientConfig column holds the store type as an int, cast to DMSType; the DMS
				// config itself comes from the config blob.
				dmsType = (DMSType)table.Rows[0][TzClientFilter.ClientConfig].IntValue;
				dmsConfig = ConfigHelper.GetDMSSettings(table.Rows[0][TzClientFrnFilter.ClientConfigBLOB].BytesValue);
			}

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Writes dmsConfig into the client's stored config XML and saves it. When no LegalEntity
		/// row matches, nothing is saved and NoError is returned.
		/// </summary>
		public static TzCommandError SetClientSettings(INetClient TZ_CI, int clientID, string dmsConfig)
		{
			TzDBManager dbm = new TzDBManager(TZ_CI);
			dbm.Table = TzTable.LegalEntity;
			TzDataTable table = null;
			
			dbm.SelFlt |= TzClientFilter.ClientConfig;
			dbm.FrnFlt |= TzClientFrnFilter.ClientConfigBLOB;
			dbm.Criteria.Add(TzClientFilter.ID, TzSQLOperator.eq, clientID);
			
			TzCommandError err = dbm.dbSelect(out table);
			if (err != TzCommandError.NoError)
				return err;
			
			if (table.Rows.Count > 0)
			{
				string strXML = ConfigHelper.ExtractConfigString(table.Rows[0][TzClientFrnFilter.ClientConfigBLOB].BytesValue, false);
				// A client without a config yet (a new one) gets its first with the DMS settings.
				strXML = SetDMSSettings(string.IsNullOrWhiteSpace(strXML) ? "<ObbenixConfig><PelvaTor.TzClientConfig /></ObbenixConfig>" : strXML, dmsConfig);
				dbm.Table = TzTable.ClientConfig;
				err = ConfigHelper.SaveClientConfig(TZ_CI, strXML);
				if (err != TzCommandError.NoError)
					return err;
			}

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Stores dmsSettings as the value attribute of
		/// /ObbenixConfig/PelvaTor.TzClientConfig/DMSManagerSettings, creating that element under
		/// TzClientConfig when absent. If TzClientConfig itself is absent, the XML comes back
		/// unchanged. An existing value attribute is replaced, since XmlAttributeCollection.Append
		/// removes an attribute of the same name first, e.g. value="old" becomes value="new".
		/// </summary>
		public static string SetDMSSettings(string configString, string dmsSettings)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			// LoadXml throws an XmlException on malformed config text.
			doc.LoadXml(configString);

			System.Xml.XmlNode node = doc.SelectSingleNode("/ObbenixConfig/PelvaTor.TzClientConfig/DMSManagerSettings");
			if (node == null)
			{
				node = doc.SelectSingleNode("/ObbenixConfig/PelvaTor.TzClientConfig");
				if (node != null)
				{
					node = node.AppendChild(doc.CreateElement("DMSManagerSettings"));
				}
			}
			if (node != null)
			{
				System.Xml.XmlAttribute attr = doc.CreateAttribute("value");
				attr.Value = dmsSettings;
				node.Attributes.Append(attr);
			}
			return doc.InnerXml;
		}

		/// <summary>
		/// Resolves a record to its client name plus either fiscal year and doc number, or invoice
		/// number and role. A found transaction of non-invoice type gives fiscal year and doc
		/// number; an invoice-type transaction gives invoice number and role through its foreign
		/// columns. When transactionID is empty or matches nothing, the invoice is read by
		/// invoiceID, and an empty or unknown invoiceID returns DataCorrupted. Numbers not found
		/// stay -1.
		/// </summary>
		private static TzCommandError GetTransactionInfo(TzNetClient TZ_CI, Guid tranasctionID, Guid invoiceID, 
			out string clientName, out string fiscalYearName, out int docNum, out int invoiceNum, out TzPersonRole personRole)
		{
			TzCommandError err = TzCommandError.NoError;
			TzDBManager dbm = new TzDBManager(TZ_CI);
			clientName = null;
			fiscalYearName = null;
			docNum = -1;
			invoiceNum = -1;
			personRole = TzPersonRole.Empty;
			TzDataTable transactions = null;
			if (tranasctionID != Guid.Empty)
			{
				dbm.Table = TzTable.Transaction;
				dbm.SelFlt |= TzFilter.EmptyFilter | TzTransactionFilter.DocNum | TzTransactionFilter.TransactionTypeFID;
				dbm.FrnFlt |= TzFilter.EmptyFilter | TzTransactionFrnFilter.fiscalYearFrnFilterUserCompanySearchKey | TzTransactionFrnFilter.firmFrnFIDFilterCompSearchKey | TzTransactionFrnFilter.invoiceNumber | TzTransactionFrnFilter.personRoleFID;
				dbm.Criteria.Add(TzTransactionFilter.GUID, TzSQLOperator.eq, tranasctionID);
				err = dbm.dbSelect(out transactions);
				if (err != TzCommandError.NoError)
					return err;

				if (transactions.Rows.Count > 0)
				{
					if (transactions.Rows[0][TzTransactionFilter.TransactionTypeFID].IntValue != (int)TzTransactionType.cINVOICE)
					{
						fiscalYearName = transactions.Rows[0][TzTransactionFrnFilter.fiscalYearFrnFilterUserCompanySearchKey].StringTrimValue;
						docNum = transactions.Rows[0][TzTransactionFilter.DocNum].IntValue;
					}
					else
					{
						invoiceNum = transactions.Rows[0][TzTransactionFrnFilter.invoiceNumber].IntValue;
						personRole = (TzPersonRole)transactions.Rows[0][TzTransactionFrnFilter.personRoleFID].IntValue;
					}						
					clientName = transactions.Rows[0][TzTransactionFrnFilter.firmFrnFIDFilterCompSearchKey].StringTrimValue;
				}
			}
			// Also falls through to the invoice table when a transaction ID was given but no row
			// matched it.
			if (transactions == null || transactions.Rows.Count == 0)
			{
				if (invoiceID == Guid.Empty)
					return TzCommandError.DataCorrupted;
				TzDataTable invoices = null;
				dbm.Table = TzTable.Invoice;
				dbm.SelFlt |= TzFilter.EmptyFilter | TzInvoiceFilter.InvoiceNumber | TzInvoiceFilter.PersonRoleFID;
				dbm.FrnFlt |= TzInvoiceFrnFilter.CompSearchKey;
				dbm.Criteria.Add(TzInvoiceFilter.GUID, TzSQLOperator.eq, invoiceID);
				err = dbm.dbSelect(out invoices);
				if (err != TzCommandError.NoError)
					return err;

				if (invoices.Rows.Count == 0)
					return TzCommandError.DataCorrupted;

				clientName = invoices.Rows[0][TzInvoiceFrnFilter.CompSearchKey].StringTrimValue;
				invoiceNum = invoices.Rows[0][TzInvoiceFilter.InvoiceNumber].IntValue;
				personRole = (TzPersonRole)invoices.Rows[0][TzInvoiceFilter.PersonRoleFID].IntValue;
			}
			return TzCommandError.NoError;
		}

		/// <summary>
		/// Converts GetTransactionInfo's numbers to strings for the document managers: docNum is
		/// set when a doc number was found, otherwise invoiceNum, so exactly one is non-null after
		/// success and callers branch on docNum != null.
		/// </summary>
		private static TzCommandError GetTransactionDocumentMetaData(TzNetClient TZ_CI, Guid tranasctionID, Guid invoiceID, 
			out string clientName, out string fiscalYearName, out TzPersonRole personRole, out string docNum, out string invoiceNum)
		{
			FileManager fileManager = GetFileManager();
			clientName = null;
			fiscalYearName = null;
			docNum = null;
			invoiceNum = null;
			int docNumInt = -1;
			int invoiceNumInt = -1;
			TzCommandError err = TzCommandError.NoError;
			if ((err = GetTransactionInfo(TZ_CI, tranasctionID, invoiceID, out clientName, out fiscalYearName, out docNumInt, out invoiceNumInt, out personRole)) != TzCommandError.NoError)
				return err;

			if (docNumInt != -1)
			{
				docNum = docNumInt.ToString();
			}
			else
			{
				invoiceNum = invoiceNumInt.ToString();
			}

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Throttled progress reporter for bulk document commands: it keeps the current value and
		/// total, collects per-row errors in errProtocol, and sends both to the client as a
		/// ClientProgress notice.
		/// </summary>
		public class DocumentsProcess
		{
			private TzNetClient TZ_CI;
			/// <summary>
			/// Total reported against; a later call passing a count of 0 keeps it.
			/// </summary>
			private int count;
			private int value;
			/// <summary>
			/// Measures time since the last notice was sent, for the one-second throttle in
			/// Progress.
			/// </summary>
			private Stopwatch sw = new Stopwatch();

			/// <summary>
			/// Entries are sent with the next notice that goes out and then cleared, so each error
			/// is sent once.
			/// </summary>
			public TzErrorProtocol errProtocol = new TzErrorProtocol(TzTable.Transaction);

			/// <summary>
			/// Sends a first notice at construction, because the stopwatch isn't running yet.
			/// </summary>
			public DocumentsProcess(TzNetClient TZ_CI, int count)
			{
				this.TZ_CI = TZ_CI;
				Progress(0, count);
			}
			
			/// <summary>
			/// Records value and, when non-zero, count, then sends a notice unless one went out
			/// less than a second ago and value hasn't reached count. E.g. with count 10, a call
			/// with value 4 only 0.3 s after the last notice returns at once, while value 10 is
			/// sent at any time. A failed send returns NoResponse; the query is disposed either
			/// way.
			/// </summary>
			public TzCommandError Progress(int value, int count = 0)
			{
				TzCommandError err = TzCommandError.NoError;
				this.value = value;
				if (count != 0)
					this.count = count;

				if (sw.IsRunning)
				{
					if (sw.Elapsed.TotalSeconds < 1 && this.count != this.value)
					{
						return err;
					}
				}
				// The timer restarts only when a notice is actually sent.
				sw.Restart();
				using (TzQuery query = TZ_CI.CreateQuery(TzCommand.ClientProgress))
				{
					query.QueryType = TzQueryType.Notice;
					query.Result = TzCommandError.NoError;
					DataTable table = query.DS.Tables.Add("Info");
					table.Columns.Add("value", typeof(int));
					table.Columns.Add("count", typeof(int));
					DataRow row = table.NewRow();
					row["value"] = this.value;
					row["count"] = this.count;
					table.Rows.Add(row);

					if (errProtocol.Count > 0)
					{
						// Queued errors go out as a second table in the same notice and are
						// cleared right after being attached.
						DataTable et = errProtocol.ToDataTable();
						query.DS.Tables.Add(et);
						errProtocol.Clear();
					}
					if (!TZ_CI.SendQuery(query))
						 return TzCommandError.NoResponse;
				}
				return err;
			}
		}
	}
}
