/*
 * Deletes aged files under the wizard's backup folder and, depending on settings, walks its
 * subfolders and removes those left empty, logging each action and failure through the wizard.
 * Execute resets both counters and starts at the root. ClearFolder deletes matching files,
 * recurses into each subfolder through DeleteFolders, then checks whether the folder itself is now
 * empty, so removal proceeds bottom-up. The root folder is never removed. Errors are caught per
 * file and per folder, so one failure does not stop the rest of the walk.
 */
using System;
using System.IO;

namespace TelbeNix
{
	public class TzFileDeleter
	{
		private TzFileDeleterSettings m_settings;
		private TzXMLWizard m_xmlWizard;

		private int m_deletedFilesCount;
		private int m_deletedFoldersCount;

		public TzFileDeleter(TzFileDeleterSettings settings, TzXMLWizard xmlWizard)
		{
			m_settings = settings;
			m_xmlWizard = xmlWizard;
		}

		public int DeletedFilesCount
		{
			get { return m_deletedFilesCount; }
		}

		public int DeletedFoldersCount
		{
			get { return m_deletedFoldersCount; }
		}

		/// <summary>
		/// The counters are cleared here, so after a run they report only that run.
		/// </summary>
		public void Execute()
		{
			m_deletedFilesCount = 0;
			m_deletedFoldersCount = 0;

			ClearFolder(m_xmlWizard.Settings.BackupPath, true);
		}

		/// <summary>
		/// isFirst marks the root, which is kept even when empty; without recursion no subfolder is
		/// visited, so DeleteEmptyFolders then has no effect.
		/// </summary>
		private void ClearFolder(string folderPath, bool isFirst)
		{
			try
			{
				DeleteFiles(folderPath);
				if (m_settings.DeleteRecursively)
				{
					DeleteFolders(folderPath);
				}

				if (m_settings.DeleteEmptyFolders && !isFirst)
				{
					// Checked after the children are processed, so a folder whose subfolders were
					// just removed can itself be removed in the same pass.
					if (Directory.GetDirectories(folderPath).Length == 0 &&
						Directory.GetFiles(folderPath).Length == 0)
					{
						DeleteFolder(folderPath);
					}
				}
			}
			catch (Exception ex)
			{
				// Log
				m_xmlWizard.LogMessage(folderPath);
				m_xmlWizard.LogMessage(ex.Message);
				m_xmlWizard.LogMessage(Environment.NewLine + Environment.NewLine);
			}
		}

		private void DeleteFiles(string folder)
		{
			string[] extensions = m_settings.FileMask.Split(';');

			if (extensions.Length == 0)
			{
				extensions = new string[] { "*.*" };
			}

			foreach (string ex in extensions)
			{
				// An empty mask entry, such as the one after the trailing semicolon in "*.xml;",
				// becomes "*.*".
				string[] files = Directory.GetFiles(folder, ex == string.Empty ? "*.*" : ex);
				foreach (string filePath in files)
				{
					FileInfo file = new FileInfo(filePath);
					// Only dates are compared: a file last written yesterday at 23:59 gives 1 day,
					// so with DeleteFileAge 360 a file must be at least 360 calendar days old.
					TimeSpan span = DateTime.Today.Subtract(file.LastWriteTime.Date);

					if (span.TotalDays >= m_settings.DeleteFileAge)
					{
						DeleteFile(file);
					}
				}
			}
		}

		private void DeleteFolders(string folder)
		{
			string[] folders = Directory.GetDirectories(folder);

			foreach (string f in folders)
			{
				ClearFolder(f, false);
			}
		}

		private void DeleteFile(FileInfo file)
		{
			try
			{
				// With DeleteReadOnly off, read-only files keep the flag, File.Delete throws and
				// the failure is logged below.
				if (file.IsReadOnly && m_settings.DeleteReadOnly)
				{
					file.IsReadOnly = false;
				}

				// Log
				m_xmlWizard.LogMessage(IxtaVik.TzLocalization.CreateText(281734, "Delete file: ") + file.FullName);

				File.Delete(file.FullName);
				// Counted only after a successful delete.
				m_deletedFilesCount++;
			}
			catch (Exception ex)
			{
				// Log
				m_xmlWizard.LogMessage(IxtaVik.TzLocalization.CreateText(281735, "Can't delete file : ") + file.FullName);
				m_xmlWizard.LogMessage(ex.Message);
				m_xmlWizard.LogMessage(Environment.NewLine + Environment.NewLine);
			}
		}

		private void DeleteFolder(string dirPath)
		{
			try
			{
				// Log
				m_xmlWizard.LogMessage(IxtaVik.TzLocalization.CreateText(281736, "Delete folder: ") + dirPath);
				// Non-recursive delete, so it throws if the folder has gained content since the
				// emptiness check.
				Directory.Delete(dirPath);
				m_deletedFoldersCount++;
			}
			catch (Exception ex)
			{
				// Log
				m_xmlWizard.LogMessage(IxtaVik.TzLocalization.CreateText(281737, "Can't delete folder : ") + dirPath);
				m_xmlWizard.LogMessage(ex.Message);
				m_xmlWizard.LogMessage(Environment.NewLine + Environment.NewLine);
			}
		}
	}

	[IxtaVik.TzConfigClassAttribute()]
	public class TzFileDeleterSettings : ICloneable
	{
		public TzFileDeleterSettings() {}

		/// <summary>
		/// Copies all five settings; the FileMask string can be shared because strings are
		/// immutable.
		/// </summary>
		public object Clone()
		{
			TzFileDeleterSettings settings = new TzFileDeleterSettings();
		
			settings.DeleteEmptyFolders = DeleteEmptyFolders;
			settings.DeleteRecursively = DeleteRecursively;
			settings.DeleteFileAge = DeleteFileAge;
			settings.FileMask = FileMask;
			settings.DeleteReadOnly = DeleteReadOnly;

			return settings;
		}

		public bool DeleteEmptyFolders = true;
		public bool DeleteRecursively = true;
		public bool DeleteReadOnly = true;
		public int DeleteFileAge = 360;
		public string FileMask = "*.xml;*.zip";
	}
}
