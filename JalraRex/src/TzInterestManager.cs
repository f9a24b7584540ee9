/*
 * Imports interest rows in bulk, setting bulkInsert after the base initialisation so that it stays
 * true.
 */
using IxtaVik;

namespace JalraRex
{
	internal class TzInterestManager : TzTableManager
	{
		#region Properties
		#region TableEnum
		internal override TzTable TableEnum { get { return TzTable.tz_Interest; } }
		#endregion TableEnum
		#endregion Properties
		#region Init
		internal override void Init()
		{
			base.Init();
			bulkInsert = true;
		}
		#endregion Init
	}
}
