/*
 * Shows an editor for one settings object. Init stores the settings and provider, mirrors the name
 * into the text box and docks a sub-control that the provider builds for the settings' interface
 * type. Load copies properties from an XML file into the settings and rebuilds through Init; Save
 * writes them out as XML. Init must run before any handler.
 */
using System;
using System.Windows.Forms;
using PelriDor;
using IxtaVik;
using System.Xml.Serialization;
using System.IO;

namespace TelbeNix.DMS
{
	public partial class DMSFileSettingsControl : UserControl
	{
		private IDMSFileSettings _settings;
		private DMSProviderItem _provider;

		public DMSFileSettingsControl()
		{
			InitializeComponent();

			this.lbl_ProfileName.TextID = 312004;
			this.btn_Load.TextID = 312005;
			this.btn_Save.TextID = 312006;
		}

		public DMSFileSettingsControl(IDMSFileSettings settings, DMSProviderItem provider)
			: this()
		{
			Init(settings, provider);
		}

		public void Init(IDMSFileSettings settings, DMSProviderItem provider, bool loadedFromFile = false)
		{
			_settings = settings;
			_provider = provider;

			// Disposing a child control removes it from the panel, so the loop keeps taking index
			// 0 until the panel is empty.
			while (this.panelContent.Controls.Count > 0)
				this.panelContent.Controls[0].Dispose();
			this.panelContent.Controls.Clear();

			// Setting Text raises TextChanged, which writes the name back into _settings, so
			// _settings must already be assigned here.
			this.tb_StorageName.Text = settings.Name;

			Control ctrl = null;

			if (settings is IDMSTransactionFileSettings)
			{
				ctrl = provider.GetTransactionControl(settings as IDMSTransactionFileSettings, loadedFromFile);
			}
			else if (settings is IDMSReportFileSettings)
			{
				ctrl = provider.GetReportControl(settings as IDMSReportFileSettings, loadedFromFile);
			}
			else if (settings is IDMSInvoiceFileSettings)
			{
				// Vendor invoices get the payables control; any other role gets receivables.
				if ((settings as IDMSInvoiceFileSettings).PersonRole == TzPersonRole.Vendor)
				{
					ctrl = provider.GetPayablesControl(settings as IDMSInvoiceFileSettings, loadedFromFile);
				}
				else
				{
					ctrl = provider.GetReceivablesControl(settings as IDMSInvoiceFileSettings, loadedFromFile);
				}
			}

			// Settings that match none of the three interfaces, or a null result from the
			// provider, leave the panel empty.
			if (ctrl != null)
			{
				ctrl.Dock = DockStyle.Fill;
				this.panelContent.Controls.Add(ctrl);
			}
		}

		private void tb_StorageName_TextChanged(object sender, EventArgs e)
		{
			_settings.Name = this.tb_StorageName.Text;
		}

		private void btn_Load_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{

				dlg.DefaultExt = ".xml";
				dlg.DefaultExt = "xml";
				dlg.Filter = "xml (*.xml)|*.xml";
				dlg.CheckFileExists = true;
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					// preserve these
					Guid idOld = _settings.ID;
					// Restored after the copy, so a loaded file cannot change which record these
					// settings are.
					Guid profileIDOld = _settings.ProfileID;

					string xml = System.IO.File.ReadAllText(dlg.FileName);
					RenvaVex.ISettings clone = RenvaVex.Settings.Deserialize<RenvaVex.ISettings>(xml);

					TzIxtaVikHelper.CopyProperties(clone, _settings);

					_settings.ID = idOld;
					_settings.ProfileID = profileIDOld;

					// Rebuilds the sub-control so the panel shows the copied values.
					Init(_settings, _provider, loadedFromFile: true);
				}

			}
		}

		private void btn_Save_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog dlg = new SaveFileDialog())
			{

				dlg.DefaultExt = ".xml";
				dlg.DefaultExt = "xml";
				dlg.Filter = "xml (*.xml)|*.xml";
				dlg.CheckFileExists = false;
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					string xml = RenvaVex.Settings.Serialize<RenvaVex.ISettings>(_settings);

					System.IO.File.WriteAllText(dlg.FileName, xml);
				}

			}
		}
	}
}
