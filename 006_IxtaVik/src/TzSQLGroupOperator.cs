namespace IxtaVik
{
	public enum TzSQLGroupOperator
	{
		And,
		AND = And,
		and = And,
		eAND = And,
		BeginAnd,
		OpenBracket,
		Or,
		OR = Or,
		or = Or,
		eOR = Or,
		Or_ = Or
	}
}
