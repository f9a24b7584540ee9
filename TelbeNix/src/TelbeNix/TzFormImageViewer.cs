using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using IxtaVik;
using RenvaVex;

namespace TelbeNix
{
	/// <summary>
	/// Shows a document a task stored: the server (GetDocument) sends the file its file settings
	/// name, zipped, as the attachment "documentFile"; it is unzipped into the temp folder and
	/// opens with the program registered for it.
	/// </summary>
	public static class TzFormImageViewer
	{
		public static void ShowDocument(IWin32Window owner, IQueryManager manager, string clientName, ISettings fileSettings)
		{
			using (TzQuery query = new TzQuery(owner, TzCommand.GetDocument))
			{
				DataTable table = query.DS.Tables.Add("FileSettings");
				table.Columns.Add("clientName");
				table.Columns.Add("fileSettings");
				table.Rows.Add(clientName, Settings.Serialize(fileSettings));
				using (TzQuery result = manager.ProcessQuery(query))
				{
					TzQueryAttachment file = result.Result == TzCommandError.OK ? result.Attachments["documentFile"] : null;
					if (file == null)
					{
						MessageBox.Show(owner, TzLocalization.CreateText(307077, "The document could not be loaded."), string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return;
					}
					Process.Start(TzUtils.UnZipFile(file.filePath, TzTypesSettings.GetTempDirectory(), false));
				}
			}
		}
	}
}
