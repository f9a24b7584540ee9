/*
 * Enumerates four tokens, $1 to $4, each tagged by TzFieldJokerAttribute with a number, an English
 * label and a field name.
 */
namespace IxtaVik
{
	public enum TzConsolidationJokers
	{
		[TzFieldJokerAttribute(530606, "$1", "Client name", "name")]
		clientName = 1,
		[TzFieldJokerAttribute(530607, "$2", "Account name", "accountName")]
		accountName = 2,
		[TzFieldJokerAttribute(530608, "$3", "Month/Year of transaction", "trnsaction_my")]
		trnsaction_my = 3,
		[TzFieldJokerAttribute(530609, "$4", "Year of transaction", "trnsaction_y")]
		trnsaction_y = 4
	}
}
