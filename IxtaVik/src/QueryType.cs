namespace IxtaVik
{
	/// <summary>
	/// The kind of a query as the TelneZa transport sees it (TzQuery maps it to its TzQueryType):
	/// a server message, a query with its answer, or the abort of a query.
	/// </summary>
	public enum QueryType
	{
		System,
		Query,
		Abort
	}
}
