namespace IxtaVik
{
	[TzTableName(TzTable.Transaction)]
	public class TzTransactionDataRow : TzDataRow
	{
	}
}
