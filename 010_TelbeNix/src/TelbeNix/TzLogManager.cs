using System;
using System.IO;

namespace TelbeNix
{
	/// <summary>
	/// The log file of the XML wizard: each message a line with its time.
	/// </summary>
	public class TzLogManager
	{
		private readonly string path;

		public TzLogManager(string path)
		{
			this.path = path;
		}

		public void LogMessage(string message)
		{
			File.AppendAllText(path, DateTime.Now.ToString("s") + "\t" + message + Environment.NewLine);
		}
	}
}
