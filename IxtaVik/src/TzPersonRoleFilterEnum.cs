namespace IxtaVik
{
	[System.Flags]
	public enum TzPersonRoleFilterEnum
	{
		Expensive = 2,
		ReceivablesPayables = 1,
		Revenue = 4
	}
}
