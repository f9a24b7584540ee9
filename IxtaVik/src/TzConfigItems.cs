namespace IxtaVik
{
	/// <summary>
	/// A group of configuration items of type T that the configurator lists under Name.
	/// </summary>
	public abstract class TzConfigItems<T>
	{
		public abstract string Name { get; }
	}
}
