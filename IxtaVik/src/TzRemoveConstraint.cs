namespace IxtaVik
{
	public enum TzRemoveConstraint
	{
		Abort,
		Auto,
		Resolve
	}
}
