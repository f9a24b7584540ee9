namespace IxtaVik
{
	public enum TzGroupAccessArea
	{
		AdministrationClientReport
	}
}
