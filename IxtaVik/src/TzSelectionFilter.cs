namespace IxtaVik
{
	/// <summary>
	/// Column filters of a select that are not bound to a table's filter enum: All selects every
	/// column of the manager's table (TzDBManager.SelFlt takes it as its table's filter All),
	/// Empty is the start of a filter the caller adds its columns to ("Empty | column").
	/// </summary>
	public static class TzSelectionFilter
	{
		/// <summary>The marker of All: a filter without members that stands for all columns of the table.</summary>
		public sealed class AllColumns : TzFilter
		{
		}

		public static TzFilter All
		{
			get { return new AllColumns(); }
		}

		public static TzFilter Empty
		{
			get { return TzFilter.EmptyFilter; }
		}
	}
}
