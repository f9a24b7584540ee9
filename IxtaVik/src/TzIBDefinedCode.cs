namespace IxtaVik
{
	public enum TzIBDefinedCode
	{
		AccountsPayable,
		AccountsReceivable
	}
}
