using System.Data;

namespace IxtaVik
{
	public class TzCOATreeViewDataRow : TzDataRow
	{
		public TzCOATreeViewDataRow(DataRow row) : base(row)
		{
		}
	}
}
