namespace IxtaVik
{
	public enum TzPostingTypeEnum
	{
		BalanceCarryForward,
		PostCostCenterAccounting
	}
}
