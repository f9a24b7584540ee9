using System.Collections.Generic;

namespace IxtaVik
{
	public static partial class TzUtils
	{
		/// <summary>
		/// The name=value arguments of a command line by name (leading '-' or '/' dropped);
		/// "passkey=a=b" gives passkey "a=b". Arguments without '=' are left out.
		/// </summary>
		public static Dictionary<string, string> GetArguments(List<string> args)
		{
			var result = new Dictionary<string, string>();
			foreach (string arg in args)
			{
				int i = arg.IndexOf('=');
				if (i > 0)
					result[arg.Substring(0, i).TrimStart('-', '/')] = arg.Substring(i + 1);
			}
			return result;
		}
	}
}
