namespace IxtaVik
{
	public enum TzExportFieldKind
	{
		AlwaysExportable
	}
}
