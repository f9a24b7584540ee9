namespace IxtaVik
{
	/// <summary>The text of a command's error, in the current language.</summary>
	public static class TzErrorProvider
	{
		public static string ErrorMessage(TzCommandError error)
		{
			return error.GetEnumText();
		}
	}
}
