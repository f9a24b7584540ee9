using System.Text.RegularExpressions;

namespace IxtaVik
{
	public static class AddressHelper
	{
		private static readonly Regex NumberLast = new Regex(@"^(?<street>.*?[^\d\s,])[\s,]+(?<number>\d+\s?[a-zA-Z]?(?:[-/]\d+\s?[a-zA-Z]?)?)$");
		private static readonly Regex NumberFirst = new Regex(@"^(?<number>\d+\s?[a-zA-Z]?)[\s,]+(?<street>\D.*)$");

		/// <summary>
		/// Splits a street line into street name and building number, the number at its end
		/// ("Bahnhofstrasse 12a") or at its start ("12 Main Street"); false when the line holds
		/// no such number.
		/// </summary>
		public static bool GetStreetNameAndNumber(string street, out string streetName, out string buildingNumber)
		{
			string line = (street ?? string.Empty).Trim();
			Match match = NumberLast.Match(line);
			if (!match.Success)
				match = NumberFirst.Match(line);
			streetName = match.Success ? match.Groups["street"].Value.Trim() : line;
			buildingNumber = match.Success ? match.Groups["number"].Value.Trim() : string.Empty;
			return match.Success;
		}
	}
}
