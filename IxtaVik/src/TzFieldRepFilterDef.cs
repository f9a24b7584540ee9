namespace IxtaVik
{
	/// <summary>Column names of the stored report filter.</summary>
	public static class TzFieldRepFilterDef
	{
		/// <summary>The filter's body (a serialized DataTable).</summary>
		public const string fl_filterBody = "filterBody";
	}
}
