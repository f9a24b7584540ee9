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
		Or_ = Or,
		eOR = Or
	}
}
