using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using IxtaVik;
using RenvaVex;

namespace TelbeNix
{
	/// <summary>
	/// Shows a document a task stored: the server sends the file its file settings name (as the
	/// attachment "file") and it opens from the temp folder with the program registered for it.
	/// </summary>
	public static class TzFormImageViewer
	{
		public static void ShowDocument(IWin32Window owner, IQueryManager manager, string clientName, ISettings fileSettings)
		{
			using (TzQuery query = new TzQuery(owner, TzCommand.PFileDownload))
			{
				DataTable table = query.DS.Tables.Add("FileSettings");
				table.Columns.Add("clientName");
				table.Columns.Add("fileSettings");
				table.Rows.Add(clientName, Settings.Serialize(fileSettings));
				using (TzQuery result = manager.ProcessQuery(query))
				{
					TzQueryAttachment file = result.Result == TzCommandError.OK ? result.Attachments["file"] : null;
					if (file == null)
					{
						MessageBox.Show(owner, TzLocalization.CreateText(307077, "The document could not be loaded."), string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}
					string path = TzTypesSettings.GetTempLogPath(file.name);
					TzUtils.DeleteFile(path);
					File.Copy(file.filePath, path);
					Process.Start(path);
				}
			}
		}
	}
}
