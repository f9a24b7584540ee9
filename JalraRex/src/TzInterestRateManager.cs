/*
 * Imports interest-rate rows in bulk, rewriting each row's interest foreign key through FindID
 * before the base check.
 */
using IxtaVik;

namespace JalraRex
{
	internal class TzInterestRateManager : TzTableManager
	{
		#region Properties
		#region TableEnum
		internal override TzTable TableEnum { get { return TzTable.tz_InterestRate; } }
		#endregion TableEnum
		#endregion Properties

		#region Init
		internal override void Init()
		{
			base.Init();
			bulkInsert = true;
		}
		#endregion Init

		#region OnCheckRow
		internal override TzCommandError OnCheckRow(TzDataRow row)
		{
			int new_InterestID = row[TzInterestRateFilter.tz_FKInterest].IntValue;
			int new_InterestIDX = -1;
			// If FindID finds no interest for the key, the row fails with a broken-key error and
			// the base check is skipped.
			if (parent.FindID(TzTable.tz_Interest, new_InterestID, ref new_InterestIDX))
			{
				row[TzInterestRateFilter.tz_FKInterest].Value = new_InterestIDX;
			}
			else
			{
				return TzCommandError.tzClient_ImportBrokenKey1;
			}

			return base.OnCheckRow(row);
		}
		#endregion OnCheckRow
	}
}
