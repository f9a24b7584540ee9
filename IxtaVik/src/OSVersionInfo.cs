using System;

namespace IxtaVik
{
	/// <summary>
	/// One line naming the operating system and runtime, for the start of a log.
	/// </summary>
	public static class OSVersionInfo
	{
		public static string GetInfo()
		{
			Type mono = Type.GetType("Mono.Runtime");
			string runtime = mono != null ? "Mono " + mono.GetMethod("GetDisplayName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.Invoke(null, null)
				: ".NET " + Environment.Version;
			return string.Format("OS: {0} ({1}), {2}, {3}", Environment.OSVersion.VersionString, Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit",
				Environment.Is64BitProcess ? "64-bit process" : "32-bit process", runtime);
		}
	}
}
