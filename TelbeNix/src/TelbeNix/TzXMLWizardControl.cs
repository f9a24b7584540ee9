using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;

using IxtaVik;
using PelriDor;

namespace TelbeNix
{
	/// <summary>
	/// The XML wizard on a page: Connect logs in, Select lists what can be processed (the clients
	/// for a backup, the XML files of the backup folder for a restore), Process backs up or restores
	/// the checked items through the server (XMLBackup, XMLRestore); TzXMLWizard keeps the log.
	/// </summary>
	public abstract class TzXMLWizardControl : UserControl
	{
		private readonly CheckedListBox list = new CheckedListBox();
		private readonly TzLabel lbl_State = new TzLabel();
		private readonly TzButton btn_Process = new TzButton();
		protected TzBaseClientManager manager;
		protected IWin32Window owner;
		protected TzXMLWizard wizard;

		public event ActionEventHandler OnStartAction;
		public event ActionEventHandler OnFinishAction;
		public event ActionEventHandler OnStopActions;

		protected TzXMLWizardControl()
		{
			list.Dock = DockStyle.Fill;
			list.CheckOnClick = true;
			lbl_State.Dock = DockStyle.Top;
			btn_Process.Dock = DockStyle.Bottom;
			btn_Process.Text = TzXMLWizardAction.Process.GetEnumText();
			btn_Process.Visible = false;
			btn_Process.Click += (s, e) => Start(new TzXMLWizardAction[] { TzXMLWizardAction.Process });
			Controls.Add(list);
			Controls.Add(lbl_State);
			Controls.Add(btn_Process);
		}

		public TzXMLWizardSettings Settings { get; private set; }

		public bool ShowProcessButton
		{
			get { return btn_Process.Visible; }
			set { btn_Process.Visible = value; }
		}

		public void Init(TzXMLWizardSettings settings, TzBaseClientManager manager, IWin32Window owner)
		{
			this.Settings = settings;
			this.manager = manager;
			this.owner = owner;
			this.wizard = new TzXMLWizard(settings);
			// Without a folder of its own the wizard uses the backup folder of the data folder.
			if (string.IsNullOrEmpty(settings.BackupPath))
				settings.BackupPath = Path.Combine(TzTypesSettings.GetAppDataDirectory(), "Backup");
		}

		/// <summary>Runs the actions in turn; stops at the first that fails.</summary>
		public void Start(TzXMLWizardAction[] actions)
		{
			TzXMLWizardAction last = TzXMLWizardAction.None;
			foreach (TzXMLWizardAction action in actions)
			{
				last = action;
				lbl_State.Text = action.GetEnumText();
				if (OnStartAction != null) OnStartAction(action);
				bool ok = Run(action);
				if (OnFinishAction != null) OnFinishAction(action);
				if (!ok) break;
			}
			if (OnStopActions != null) OnStopActions(last);
		}

		private bool Run(TzXMLWizardAction action)
		{
			switch (action)
			{
				case TzXMLWizardAction.Connect:
					return manager.IsLogined || manager.Login(owner, true);
				case TzXMLWizardAction.Select:
					list.Items.Clear();
					foreach (object item in GetItems())
						list.Items.Add(item, false);
					return true;
				case TzXMLWizardAction.Process:
					string folder = Settings.UseDateFolder ? Path.Combine(Settings.BackupPath, DateTime.Now.ToString("yyyyMMdd")) : Settings.BackupPath;
					foreach (object item in list.CheckedItems)
					{
						TzCommandError error = ProcessItem(item, folder);
						if (error != TzCommandError.None)
						{
							lbl_State.Text = item + ": " + manager.GetErrorMessage(error);
							return false;
						}
					}
					lbl_State.Text = TzXMLWizardAction.Process.GetEnumText() + " " + list.CheckedItems.Count;
					if (Settings.DeleteFiles)
						new TzFileDeleter(Settings.DeleterSettings, wizard).Execute();
					return true;
				default:
					return true;
			}
		}

		/// <summary>The clients that may be backed up (XMLBackupWizard), by name.</summary>
		protected List<KeyValuePair<Guid, string>> GetClients()
		{
			List<KeyValuePair<Guid, string>> clients = new List<KeyValuePair<Guid, string>>();
			using (TzQuery query = new TzQuery(this, TzCommand.XMLBackupWizard))
			using (TzQuery answer = manager.ProcessQuery(query))
			{
				if (answer.Result != TzCommandError.None) return clients;
				foreach (TzDataRow row in new TzDataTable(TzTable.Client, answer.DS).Rows)
					clients.Add(new KeyValuePair<Guid, string>(row[TzClientFilter.GUID].GuidValue, row[TzClientFilter.Name].StringTrimValue));
			}
			return clients;
		}

		/// <summary>
		/// The server writes the client's backup (XMLBackup) and sends it as attachment; it is kept
		/// as folder/name_GUID.xml (.zip when the server zipped it).
		/// </summary>
		protected TzCommandError Backup(Guid clientID, string name, string folder)
		{
			string fileName = string.Join("_", name.Split(Path.GetInvalidFileNameChars())) + "_" + clientID.ToString("N");
			using (TzQuery query = CreateQuery(TzCommand.XMLBackup, clientID, fileName, Settings.UseZIPArchive))
			using (TzQuery answer = manager.ProcessQuery(query))
			{
				TzQueryAttachment attach = answer.Attachments["xmlbackup"];
				if (answer.Result != TzCommandError.None || attach == null) return answer.Result;
				bool zipped = (bool)answer.DS.Tables["Result"].Rows[0]["waszipped"];
				Directory.CreateDirectory(folder);
				string path = Path.Combine(folder, fileName + (zipped ? ".zip" : ".xml"));
				File.Copy(attach.filePath, path, true);
				Log(path);
			}
			return TzCommandError.None;
		}

		/// <summary>Restores a file written by Backup into its client (XMLRestore, the file as attachment).</summary>
		protected TzCommandError Restore(Guid clientID, string path)
		{
			using (TzQuery query = CreateQuery(TzCommand.XMLRestore, clientID, Path.GetFileName(path), Path.GetExtension(path).Equals(".zip", StringComparison.OrdinalIgnoreCase)))
			{
				query.Attachments.Add(new TzQueryAttachment("xmlrestore", path, true));
				using (TzQuery answer = manager.ProcessQuery(query))
				{
					if (answer.Result == TzCommandError.None) Log(path);
					return answer.Result;
				}
			}
		}

		private TzQuery CreateQuery(TzCommand cmd, Guid clientID, string fileName, bool useZip)
		{
			TzQuery query = new TzQuery(this, cmd);
			DataTable client = query.DS.Tables.Add("Client");
			client.Columns.Add("GUID", typeof(Guid));
			client.Rows.Add(clientID);
			DataTable settings = query.DS.Tables.Add("Settings");
			settings.Columns.Add("fileName", typeof(string));
			settings.Columns.Add("useZip", typeof(bool));
			settings.Rows.Add(fileName, useZip);
			// The export or import template of the settings (none: the server's backup template).
			DataTable template = query.DS.Tables.Add("TemplateSettings");
			template.Columns.Add("name", typeof(string));
			template.Rows.Add(Settings.TemplateName ?? string.Empty);
			return query;
		}

		/// <summary>Shows the message and writes it to the wizard's log.</summary>
		private void Log(string message)
		{
			lbl_State.Text = message;
			wizard.LogMessage(message);
		}

		protected abstract IEnumerable<object> GetItems();

		protected abstract TzCommandError ProcessItem(object item, string folder);

		/// <summary>A client of the server's client list (Name: a backup file's path for a restore).</summary>
		protected class ClientItem
		{
			public Guid ID;
			public string Name;

			public override string ToString()
			{
				return Name;
			}
		}
	}

	/// <summary>Backs up the checked clients, each to a file of the backup folder.</summary>
	public class TzXMLWizardBackupControl : TzXMLWizardControl
	{
		protected override IEnumerable<object> GetItems()
		{
			foreach (KeyValuePair<Guid, string> client in GetClients())
				yield return new ClientItem { ID = client.Key, Name = client.Value };
		}

		protected override TzCommandError ProcessItem(object item, string folder)
		{
			ClientItem client = (ClientItem)item;
			return Backup(client.ID, client.Name, folder);
		}
	}

	/// <summary>Restores the checked backup files of the backup folder (name_GUID.xml/.zip) into their clients.</summary>
	public class TzXMLWizardRestoreControl : TzXMLWizardControl
	{
		protected override IEnumerable<object> GetItems()
		{
			if (!Directory.Exists(Settings.BackupPath)) yield break;
			foreach (string path in Directory.GetFiles(Settings.BackupPath, "*_*.*", SearchOption.AllDirectories))
			{
				string name = Path.GetFileNameWithoutExtension(path);
				Guid id;
				if (Guid.TryParse(name.Substring(name.LastIndexOf('_') + 1), out id))
					yield return new ClientItem { ID = id, Name = path };
			}
		}

		protected override TzCommandError ProcessItem(object item, string folder)
		{
			ClientItem file = (ClientItem)item;
			return Restore(file.ID, file.Name);
		}
	}

	/// <summary>The XML wizard in a window of its own.</summary>
	public class TzXMLWizardForm : TzForm
	{
		public static TzXMLWizardForm GetWizardWindow(TzXMLWizardType type, TzBaseClientManager manager, string regKey)
		{
			TzXMLWizardSettings settings = TzSettings.LoadSettings<TzXMLWizardSettings>(true);
			settings.Init(regKey, type);
			TzXMLWizardControl control = type == TzXMLWizardType.Restore ? (TzXMLWizardControl)new TzXMLWizardRestoreControl() : new TzXMLWizardBackupControl();
			TzXMLWizardForm form = new TzXMLWizardForm();
			form.Text = type.GetEnumText();
			form.Size = new System.Drawing.Size(640, 480);
			control.Dock = DockStyle.Fill;
			control.ShowProcessButton = true;
			form.Controls.Add(control);
			control.Init(settings, manager, form);
			form.Shown += (s, e) => control.Start(new TzXMLWizardAction[] { TzXMLWizardAction.Connect, TzXMLWizardAction.Select });
			return form;
		}
	}
}
