/*
 * Defines seven jokers, each tagged by a TzFieldJoker attribute that pairs it with a number, a
 * dollar token, a label and a filter member.
 */
namespace IxtaVik
{
	public enum TzRecurrectTransactionJokers
	{
		/// <summary>
		/// Values start at 1, so each equals its token's digit: text is 1 for $1, through
		/// invoiceText as 7 for $7.
		/// </summary>
		[TzFieldJoker(530626, "$1", "Original text", TzRecurrentPostingFilter.text)]
		text = 1,
		/// <summary>
		/// From here on, filters come from TzRecurrentPostingFrnFilter instead of
		/// TzRecurrentPostingFilter.
		/// </summary>
		[TzFieldJoker(530000, "$2", "Debtor-/Creditor#", TzRecurrentPostingFrnFilter.partyNum)]
		partyNum,
		[TzFieldJoker(530001, "$3", "Party Short Name", TzRecurrentPostingFrnFilter.partyShortName)]
		partyShortName,
		[TzFieldJoker(530002, "$4", "Party Name", TzRecurrentPostingFrnFilter.partyName)]
		partyName,
		[TzFieldJoker(530003, "$5", "Invoice#", TzRecurrentPostingFrnFilter.invoiceNum)]
		invoiceNum,
		[TzFieldJoker(530004, "$6", "Free#", TzRecurrentPostingFrnFilter.freeInvoiceNum)]
		invoiceFreeNum,
		[TzFieldJoker(530009, "$7", "Invoice text", TzRecurrentPostingFrnFilter.invoiceText)]
		invoiceText
	}
}
