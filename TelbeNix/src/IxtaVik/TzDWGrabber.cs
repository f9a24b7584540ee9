using System.IO;

namespace IxtaVik
{
	/// <summary>
	/// Keeps an exported report in the local archive folder (the folder it was exported to).
	/// </summary>
	public static class TzDWGrabber
	{
		/// <summary>
		/// zipFile: the report and the files the export wrote beside it (the pictures of an HTML
		/// page, named after the report) go into one zip named after the report, replacing them.
		/// </summary>
		public static void GrabHTMLFile(TzDWIntegrationManager dwManager, string fileName, string folder, bool zipFile)
		{
			if (!zipFile)
				return;
			string[] files = Directory.GetFiles(folder, Path.GetFileNameWithoutExtension(fileName) + "*");
			string zipPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(fileName) + ".zip");
			files = System.Array.FindAll(files, f => f != zipPath);
			TzUtils.ZipAll(TzTypesSettings.CompressionLevel, files, zipPath, null, null, true);
		}
	}
}
