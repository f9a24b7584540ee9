namespace IxtaVik
{
	/// <summary>
	/// Raises an event when it has handlers.
	/// </summary>
	public static class TzDelegateProvider
	{
		public static void GenerateEvent(NullEventHandler handler)
		{
			if (handler != null)
				handler();
		}

		public static void GenerateEvent(QueryEventHandler handler, TzQuery query)
		{
			if (handler != null)
				handler(query);
		}
	}
}
