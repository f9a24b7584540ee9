namespace IxtaVik
{
	/// <summary>A row of the TransactionLink table (a transaction and the one it refers to).</summary>
	[TzTableName(TzTable.TransactionLink)]
	public class TzTransactionLinkDataRow : TzDataRow
	{
	}
}
