using System.Collections.Generic;

namespace IxtaVik
{
	public static partial class TzReportUtils
	{
		/// <summary>
		/// The filter types whose saved report filters an export carries: the base filters (type
		/// 59), the ones a restore replaces and the import marks as base filters.
		/// </summary>
		public static List<int> GetExportableFitlerTypes()
		{
			return new List<int> { 59 };
		}
	}
}
