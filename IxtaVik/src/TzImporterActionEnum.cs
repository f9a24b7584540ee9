namespace IxtaVik
{
	/// <summary>What a data view's import does with the rows; NotDefined (0) for every other import, such as a saved party.</summary>
	public enum TzImporterActionEnum
	{
		NotDefined,
		Delete
	}
}
