namespace IxtaVik
{
	public enum TzCoincidenceAction
	{
		Default,
		FullOverwrite,
		Insert,
		insert = Insert,
		MatchID,
		MatchValidatedTransaction,
		MultOverwrite,
		None,
		Replace,
		replace = Replace,
		Update,
		update = Update,
		Use
	}
}
