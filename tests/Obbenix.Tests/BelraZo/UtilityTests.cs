using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IxtaVik;
using Obbenix.Tests.FenvaVik;
using Obbenix.Tests.IxtaVik;
using Xunit;

namespace Obbenix.Tests.BelraZo
{
	/// <summary>
	/// The utility's switches as its README runs them (mono BelraZo.exe SWITCH), each run with a HOME and a
	/// temp folder of its own, so Mono's file registry and the temp folders are the test's.
	/// </summary>
	public class UtilityTests : IDisposable
	{
		static readonly string Exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../BelraZo/bin/Debug/BelraZo.exe"));
		readonly string home = Path.Combine(Path.GetTempPath(), "belrazo-test-" + Guid.NewGuid().ToString("N"));

		int Run(string args)
		{
			var info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args) { UseShellExecute = false };
			info.EnvironmentVariables["HOME"] = home;
			info.EnvironmentVariables["TMPDIR"] = Path.Combine(home, "tmp");
			using (Process process = Process.Start(info))
			{
				bool exited = process.WaitForExit(60000);
				if (!exited)
					process.Kill();
				Assert.True(exited);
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

		/// <summary>Where the service manager (sc.exe) cannot run, the install fails: exit code 0, as a failed service command.</summary>
		[Fact]
		public void InstallThatFailsExitsWithZero()
		{
			Assert.Equal(0, Run("-install"));
		}

		/// <summary>A reinstall whose install fails (no service manager) exits with 0 as the install does.</summary>
		[Fact]
		public void ReinstallThatFailsExitsWithZero()
		{
			Assert.Equal(0, Run("-reinstall"));
		}

		/// <summary>
		/// -update against a server of a newer version whose setup folder holds the setup of that
		/// version, with the system login and its pass key (the agent's): the utility downloads the
		/// setup into its own setup folder and starts it silently; exit code 1. The setup's signer is
		/// trusted here (its certificate among this user's trusted roots).
		/// </summary>
		[Fact]
		public void UpdateDownloadsTheSetupOfTheServersVersionAndStartsIt()
		{
			using (var server = new TzServerTests.NewerServer(true))
			using (var sys = new PassKeyLogin { LoginName = "sys", IsSysLogin = true, AllowNonCompatibleLogin = true })
			{
				Directory.CreateDirectory(Path.Combine(home, "tmp"));
				TzServerTests.Tool("certmgr", "-add -c Trust vendor.cer", Path.GetDirectoryName(server.Certificate), home);
				sys.ServerAddress = "127.0.0.1:" + server.Port;
				Assert.True(sys.Login(null, true), sys.LoginMsg);
				Assert.Equal(1, Run("-update passkey=" + sys.ServerPassKey + " serverAddress=127.0.0.1:" + server.Port + " serverVersion=" + TzServerTests.NewerServer.Version + " loginName=sys"));
				string setup = Path.Combine(home, ".config/Obbenix/Setup", Path.GetFileName(server.Setup));
				Assert.Equal(File.ReadAllBytes(server.Setup), File.ReadAllBytes(setup));
				string started = Path.Combine(Path.GetDirectoryName(setup), "setup.ran");
				Assert.True(SpinWait.SpinUntil(() => File.Exists(started) && File.ReadAllText(started).Length > 0, TimeSpan.FromSeconds(20)));
				Assert.Equal("/S /RUNCLIENT", File.ReadAllText(started));
			}
		}

		/// <summary>A system login that keeps the pass key its login answers.</summary>
		private sealed class PassKeyLogin : TzBaseClientManagerTests.Manager
		{
			public string ServerPassKey;
			protected override void OnLogined(TzQuery query)
			{
				base.OnLogined(query);
				ServerPassKey = query.DS.Tables["Info"].Rows[0]["passkey"].ToString();
			}
		}

		[Fact]
		public void UpdateWithoutItsArgumentsExitsWithMinusOneAndDownloadsNothing()
		{
			Assert.Equal(255, Run("-update passkey=K"));
			Assert.False(Directory.Exists(Path.Combine(home, "tmp/Obbenix")));
			Assert.Equal(255, Run("-update passkey=K serverAddress=127.0.0.1:8500 serverVersion=1.2.3.4"));
		}
	}
}
