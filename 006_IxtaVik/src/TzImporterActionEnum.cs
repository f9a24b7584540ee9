namespace IxtaVik
{
	public enum TzImporterActionEnum
	{
		Delete,
		NotDefined
	}
}
