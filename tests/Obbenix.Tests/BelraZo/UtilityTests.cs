using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Obbenix.Tests.BelraZo
{
	/// <summary>
	/// The utility's switches as its README runs them (mono BelraZo.exe SWITCH), each run with a HOME and a
	/// temp folder of its own, so Mono's file registry and the temp folders are the test's.
	/// </summary>
	public class UtilityTests : IDisposable
	{
		static readonly string Exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../001_BelraZo/bin/Debug/BelraZo.exe"));
		readonly string home = Path.Combine(Path.GetTempPath(), "belrazo-test-" + Guid.NewGuid().ToString("N"));

		int Run(string args)
		{
			var info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args) { UseShellExecute = false };
			info.EnvironmentVariables["HOME"] = home;
			info.EnvironmentVariables["TMPDIR"] = Path.Combine(home, "tmp");
			using (Process process = Process.Start(info))
			{
				Assert.True(process.WaitForExit(60000));
				return process.ExitCode;
			}
		}

		string RegistryValues()
		{
			string file = Path.Combine(home, ".mono/registry/CurrentUser/software/obbenix software/obbenix/values.xml");
			return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
		}

		public void Dispose()
		{
			if (Directory.Exists(home))
				Directory.Delete(home, true);
		}

		[Fact]
		public void ClearTempDeletesTheTempFolderWithItsFiles()
		{
			string temp = Path.Combine(home, "tmp/Obbenix");
			Directory.CreateDirectory(Path.Combine(temp, "4711"));
			File.WriteAllText(Path.Combine(temp, "4711/report.pdf"), "x");
			File.WriteAllText(Path.Combine(temp, "log.txt"), "x");
			Assert.Equal(1, Run("-clearTemp"));
			Assert.False(Directory.Exists(temp));
		}

		[Fact]
		public void UpdateRegValuesWritesValuesAndAnEmptyValueRemovesIt()
		{
			Assert.Equal(1, Run("-updateregvalues ServerIP=127.0.0.1 LOGIN=admin"));
			Assert.Contains("127.0.0.1", RegistryValues());
			Assert.Contains("admin", RegistryValues());
			Assert.Equal(1, Run("-updateregvalues LOGIN="));
			Assert.DoesNotContain("admin", RegistryValues());
			Assert.Contains("127.0.0.1", RegistryValues());
		}

		[Fact]
		public void UnknownSwitchExitsWithZero()
		{
			Assert.Equal(0, Run("-noSuchSwitch"));
		}

		[Fact]
		public void UpdateWithoutItsArgumentsExitsWithMinusOneAndDownloadsNothing()
		{
			Assert.Equal(255, Run("-update passkey=K"));
			Assert.False(Directory.Exists(Path.Combine(home, "tmp/Obbenix")));
		}
	}
}
