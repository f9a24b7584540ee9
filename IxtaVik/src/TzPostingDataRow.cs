namespace IxtaVik
{
	[TzTableName(TzTable.Posting)]
	public class TzPostingDataRow : TzDataRow
	{
	}
}
