namespace IxtaVik
{
	/// <summary>The texts of the command errors.</summary>
	public static class TzErrorProvider
	{
		public static string ErrorMessage(TzCommandError error)
		{
			return error.GetEnumText();
		}
	}
}
