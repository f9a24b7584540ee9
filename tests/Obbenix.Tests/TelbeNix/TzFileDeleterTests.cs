using System;
using System.IO;
using TelbeNix;
using Xunit;

namespace Obbenix.Tests.TelbeNix
{
	public class TzFileDeleterTests
	{
		/// <summary>
		/// Old backups matching the mask go, recent ones and other files stay; a subfolder emptied
		/// by the run goes, the backup folder itself stays; every deletion is in the wizard's log.
		/// </summary>
		[Fact]
		public void DeleterRemovesOldBackupsAndEmptiedFolders()
		{
			string root = Path.Combine(Path.GetTempPath(), "deleter-" + Guid.NewGuid().ToString("N"));
			string sub = Directory.CreateDirectory(Path.Combine(root, "2020")).FullName;
			try
			{
				string old = Path.Combine(sub, "a.xml"), recent = Path.Combine(root, "b.zip"), other = Path.Combine(root, "c.txt");
				foreach (string file in new[] { old, recent, other })
					File.WriteAllText(file, "x");
				File.SetLastWriteTime(old, DateTime.Today.AddDays(-400));
				File.SetLastWriteTime(other, DateTime.Today.AddDays(-400));
				TzXMLWizardSettings settings = new TzXMLWizardSettings { BackupPath = root, LogManager = new TzLogManager(Path.Combine(root, "log.log")) };
				TzFileDeleter deleter = new TzFileDeleter(settings.DeleterSettings, new TzXMLWizard(settings));
				deleter.Execute();
				Assert.Equal((1, 1), (deleter.DeletedFilesCount, deleter.DeletedFoldersCount));
				Assert.Equal((false, true, true), (Directory.Exists(sub), File.Exists(recent), File.Exists(other)));
				Assert.Contains(old, File.ReadAllText(Path.Combine(root, "log.log")));
				// Without recursion the subfolders keep their old backups.
				Directory.CreateDirectory(sub);
				File.WriteAllText(old, "x");
				File.SetLastWriteTime(old, DateTime.Today.AddDays(-400));
				settings.DeleterSettings.DeleteRecursively = false;
				deleter.Execute();
				Assert.Equal((0, true), (deleter.DeletedFilesCount, File.Exists(old)));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}
	}
}
