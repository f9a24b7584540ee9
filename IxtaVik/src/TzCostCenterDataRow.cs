namespace IxtaVik
{
	/// <summary>A row of the CostCenter table.</summary>
	[TzTableName(TzTable.CostCenter)]
	public class TzCostCenterDataRow : TzDataRow
	{
	}
}
