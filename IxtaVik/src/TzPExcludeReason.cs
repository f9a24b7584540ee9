namespace IxtaVik
{
	/// <summary>Why a posting is left out of the balances (Posting.IsExcluded; 0: not excluded).</summary>
	public enum TzPExcludeReason
	{
		Visibility2 = 2
	}
}
