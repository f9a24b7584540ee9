using System;
using System.Drawing;
using System.ServiceProcess;
using System.Windows.Forms;
using IxtaVik;
using JalraRex;

namespace FenvaVik
{
	/// <summary>
	/// The window of -configure: the server service (state; install, uninstall, start, stop) and
	/// the listener of the default instance (address, port, remote connections), saved to the
	/// server's settings.
	/// </summary>
	public class TzFormServiceManager : Form
	{
		private readonly Label labelState = new Label();
		private readonly TextBox textIP = new TextBox();
		private readonly NumericUpDown numericPort = new NumericUpDown();
		private readonly CheckBox checkRemote = new CheckBox();

		public TzFormServiceManager()
		{
			Text = TzLocalization.CreateText(510010, "FenvaVik service manager");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(420, 200);

			TableLayoutPanel panel = new TableLayoutPanel() { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
			panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140));
			panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			labelState.AutoSize = true;
			numericPort.Minimum = 1;
			numericPort.Maximum = ushort.MaxValue;
			checkRemote.Text = TzLocalization.CreateText(510011, "Allow remote connections");
			checkRemote.AutoSize = true;
			panel.Controls.Add(new Label() { Text = TzLocalization.CreateText(510012, "Service"), AutoSize = true }, 0, 0);
			panel.Controls.Add(labelState, 1, 0);
			panel.Controls.Add(new Label() { Text = TzLocalization.CreateText(510013, "Address"), AutoSize = true }, 0, 1);
			panel.Controls.Add(textIP, 1, 1);
			panel.Controls.Add(new Label() { Text = TzLocalization.CreateText(510014, "Port"), AutoSize = true }, 0, 2);
			panel.Controls.Add(numericPort, 1, 2);
			panel.Controls.Add(checkRemote, 1, 3);

			FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
			buttons.Controls.Add(CreateButton(TzLocalization.CreateText(510015, "Save"), Save));
			buttons.Controls.Add(CreateButton(TzLocalization.CreateText(510016, "Stop"), () => Run(TzUtility.StopObbenixService)));
			buttons.Controls.Add(CreateButton(TzLocalization.CreateText(510017, "Start"), () => Run(TzUtility.StartObbenixService)));
			buttons.Controls.Add(CreateButton(TzLocalization.CreateText(510018, "Uninstall"), () => Run((bool viaUtility, out string error) => TzUtility.ObbenixUninstall(out error))));
			buttons.Controls.Add(CreateButton(TzLocalization.CreateText(510019, "Install"), () => Run((bool viaUtility, out string error) => TzUtility.ObbenixInstall(out error))));
			Controls.Add(panel);
			Controls.Add(buttons);

			ObbenixInstance instance = TzServer.Settings.Current;
			textIP.Text = instance.ServerIP;
			numericPort.Value = instance.ServerPort;
			checkRemote.Checked = instance.AllowRemoteConnections;
			ShowState();
		}

		private delegate bool ServiceJob(bool viaUtility, out string error);

		private Button CreateButton(string text, Action click)
		{
			Button button = new Button() { Text = text, AutoSize = true };
			button.Click += (sender, e) => click();
			return button;
		}

		private void Run(ServiceJob job)
		{
			string error;
			Cursor = Cursors.WaitCursor;
			try
			{
				if (!job(false, out error))
					InvisibleForm.ShowMessage(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			ShowState();
		}

		private void ShowState()
		{
			using (ServiceController service = TzServer.Settings.FindService())
				labelState.Text = service == null ? TzLocalization.CreateText(510020, "not installed") : service.Status.ToString();
		}

		private void Save()
		{
			ObbenixInstance instance = TzServer.Settings.Current;
			instance.ServerIP = textIP.Text.Trim();
			instance.ServerPort = (ushort)numericPort.Value;
			instance.AllowRemoteConnections = checkRemote.Checked;
			try
			{
				TzServer.Settings.SaveInstance(instance);
			}
			catch (Exception ex)
			{
				InvisibleForm.ShowMessage(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
