namespace IxtaVik
{
	/// <summary>
	/// Column filters of a select that are not bound to a table's filter enum: All selects every
	/// column of the table (a filter without members), Empty is the start of a filter the caller
	/// adds its columns to ("Empty | column").
	/// </summary>
	public static class TzSelectionFilter
	{
		public static TzFilter All
		{
			get { return TzFilter.EmptyFilter; }
		}

		public static TzFilter Empty
		{
			get { return TzFilter.EmptyFilter; }
		}
	}
}
