using System;
using System.Windows.Forms;

namespace PelriDor
{
	/// <summary>
	/// The folder dialog with a box to type the path in. Mono's folder dialog has no such box:
	/// ShowEditBox and ShowFullPathInEditBox are kept, the dialog shown is the framework's.
	/// </summary>
	public class FolderBrowserDialogEx : IDisposable
	{
		private readonly FolderBrowserDialog dialog = new FolderBrowserDialog();

		public bool ShowEditBox { get; set; }
		public bool ShowFullPathInEditBox { get; set; }

		public string Description
		{
			get { return dialog.Description; }
			set { dialog.Description = value; }
		}

		public Environment.SpecialFolder RootFolder
		{
			get { return dialog.RootFolder; }
			set { dialog.RootFolder = value; }
		}

		public bool ShowNewFolderButton
		{
			get { return dialog.ShowNewFolderButton; }
			set { dialog.ShowNewFolderButton = value; }
		}

		public string SelectedPath
		{
			get { return dialog.SelectedPath; }
			set { dialog.SelectedPath = value; }
		}

		public DialogResult ShowDialog(IWin32Window owner = null)
		{
			return dialog.ShowDialog(owner);
		}

		public void Dispose()
		{
			dialog.Dispose();
		}
	}
}
