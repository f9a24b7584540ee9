using System;
using System.IO;

namespace TelbeNix
{
	/// <summary>
	/// The log of a wizard run (the XML wizard's backup and restore): its messages, one a line,
	/// appended to a log file.
	/// </summary>
	public class TzLogManager
	{
		public string LogFileName { get; set; }

		public TzLogManager(string logFileName)
		{
			LogFileName = logFileName;
		}

		public void LogMessage(string message)
		{
			File.AppendAllText(LogFileName, message + Environment.NewLine);
		}
	}
}
