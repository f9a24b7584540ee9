namespace IxtaVik {
	/// <summary>
	/// A log or log archive an ILogRetreiver lists (nothing implements the interface yet).
	/// </summary>
	public class LogInfo {
	}
}
