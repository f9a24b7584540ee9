namespace IxtaVik
{
	public enum TzSQLGroupOperator
	{
		And,
		AND = And,
		and = And,
		BeginAnd,
		eAND,
		eOR,
		OpenBracket,
		Or,
		OR = Or,
		or = Or,
		Or_
	}
}
