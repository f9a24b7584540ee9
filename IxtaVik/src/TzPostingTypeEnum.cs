namespace IxtaVik
{
	public enum TzPostingTypeEnum
	{
		BalanceCarryForward,
		// A cost centre's posting: the posting type CCPosting.
		PostCostCenterAccounting = TzPostingType.CCPosting
	}
}
