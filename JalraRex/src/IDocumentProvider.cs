using System.Collections.Generic;
using System;
using TelbeNix;
using IxtaVik;

namespace JalraRex {

    /// <summary>
    /// IDocumentProvider
    /// </summary>
    public interface IDocumentProvider {

        /// <summary>
        /// FileProxy
        /// </summary>
        RenvaVex.FilesProxy FileProxy { get; }

        /// <summary>
        /// SetProviderSettings
        /// </summary>
        /// <param name="settings"></param>
        void SetProviderSettings(DMSProfileSettings settings);

        /// <summary>
        /// CreateFileSettings
        /// </summary>
        /// <returns></returns>
        RenvaVex.IFileProxySettings CreateFileSettings();

        /// <summary>
        /// FillTransactionSettings
        /// </summary>
        /// <param name="netClient"></param>
        /// <param name="fileName"></param>
        /// <param name="transactionDMSSettings"></param>
        /// <param name="transactionFileSettings"></param>
        /// <param name="clientName"></param>
        /// <param name="fiscalYearName"></param>
        /// <param name="docNum"></param>
        /// <param name="transactionID"></param>
        /// <param name="filterSettings"></param>
        /// <returns></returns>
        string FillTransactionSettings(INetClient netClient , string fileName , IDMSTransactionFileSettings transactionDMSSettings ,
            RenvaVex.ISettings transactionFileSettings , string clientName , string fiscalYearName , string docNum , Guid transactionID , IDMSTransactionFileSettings filterSettings = null);

        /// <summary>
        /// FillInvoiceSettings
        /// </summary>
        /// <param name="netClient"></param>
        /// <param name="fileName"></param>
        /// <param name="invoiceDMSSettings"></param>
        /// <param name="invoiceFileSettings"></param>
        /// <param name="clientName"></param>
        /// <param name="personRole"></param>
        /// <param name="invoiceNum"></param>
        /// <param name="invoiceID"></param>
        /// <param name="filterSettings"></param>
        /// <returns></returns>
        string FillInvoiceSettings(INetClient netClient, string fileName, IDMSInvoiceFileSettings invoiceDMSSettings, 
            RenvaVex.ISettings invoiceFileSettings, string clientName, TzPersonRole personRole, string invoiceNum, Guid invoiceID, IDMSInvoiceFileSettings filterSettings = null);
        /// <summary>
        /// Builds metadata name/value pairs for an invoice document from its DMS and file settings.
        /// </summary>
        Dictionary<string, string> GetInvoiceMetaData(IDMSInvoiceFileSettings dmsSettings, RenvaVex.ISettings fileSettings);
        /// <summary>
        /// Builds metadata name/value pairs for a transaction document from its DMS and file
        /// settings.
        /// </summary>
        Dictionary<string, string> GetTransactionMetaData(IDMSTransactionFileSettings dmsSettings, RenvaVex.ISettings fileSettings);
        /// <summary>
        /// Fills the file settings for a report from a report collection and returns a string
        /// result.
        /// </summary>
        string FillReportSettings(INetClient netClient, string fileName, IDMSReportFileSettings reportDMSSettings,
            RenvaVex.ISettings reportFileSettings, string clientName, int reportCollectionID);
    }
}
