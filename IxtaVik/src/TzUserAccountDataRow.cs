namespace IxtaVik
{
	/// <summary>A row of the user accounts (TzTable.UserAccount).</summary>
	public class TzUserAccountDataRow : TzDataRow
	{
		public TzUserAccountDataRow() : base(TzTable.UserAccount)
		{
		}
	}
}
