using System.Data;

namespace IxtaVik
{
	/// <summary>
	/// Row of the UserGroup table; a pick list shows its name.
	/// </summary>
	[TzTableName(TzTable.UserGroup)]
	public class TzUserGroupDataRow : TzDataRow
	{
		public TzUserGroupDataRow()
		{
		}

		public TzUserGroupDataRow(DataRow row) : base(row)
		{
		}

		public override string ToString()
		{
			return this[TzUserGroupFilter.Name].StringTrimValue;
		}
	}
}
