/*
 * Lists the filter keys for the bank link setup table, several of them reaching transaction fields
 * through the link's transactionFID, plus aliases that share another member's value.
 */
using System.Xml.Serialization;

namespace IxtaVik
{
   	[TzSetupTable(TzTable.BankLink, true)]
	public enum TzBankLinkFrnFilter
	{
        [TzReference(nameof(clientFID), TzBankLinkFilter.transactionFID, TzTransactionFrnFilter.clientFID)]
        clientFID,
		[TzReference(nameof(fiscalYearFID), TzBankLinkFilter.transactionFID, TzTransactionFilter.fiscalYearFID)]
		fiscalYearFID,
		/// <summary>
		/// Aliases leave the numbering unchanged: fiscalYearFID is 1, so docDate takes 2 and
		/// PaymentDocDate takes 4.
		/// </summary>
		FiscalYear = fiscalYearFID,
		FiscalYearID = fiscalYearFID,
		[TzReference(nameof(docDate), TzBankLinkFilter.transactionFID, TzTransactionFilter.docDate)]
		docDate,
		JournalClientOutsideID,
		PaymentDocDate,
		ClientFID = clientFID,
		// SetBankLink replaces the link of its client's entry (ClientNum).
		ClientNum = clientFID
	}
}
