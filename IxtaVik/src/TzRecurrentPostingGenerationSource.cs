namespace IxtaVik
{
	public enum TzRecurrentPostingGenerationSource
	{
		Empty,
		Expenses,
		Outstanding,
		Revenue
	}
}
