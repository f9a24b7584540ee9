using System.Windows.Forms;
using IxtaVik;
using PelriDor;

namespace JalraRex
{
	/// <summary>
	/// The server's own dialog for a new database of the instance: SQL Server instance, name and
	/// login; in create mode an existing database of the instance may be taken instead (DBSelected).
	/// </summary>
	public class TzFormCreateDB : TzForm
	{
		private readonly TzNetClient netClient;
		private readonly ObbenixDB db;
		private readonly TzComboBox cb_Instance = new TzComboBox();
		private readonly TzComboBox cb_Database = new TzComboBox();
		private readonly TzTextBox tb_Login = new TzTextBox();
		private readonly TzTextBox tb_Password = new TzTextBox { UseSystemPasswordChar = true };
		private readonly TzCheckBox chb_SSPI = new TzCheckBox { Text = "SSPI" };
		private readonly TzCheckBox chb_Existing = new TzCheckBox { Text = "Existing database" };

		public TzFormCreateDB(TzNetClient netClient, ObbenixDB db, bool create_modus)
		{
			this.netClient = netClient;
			this.db = db;
			Text = TzLocalization.GetEnumText(TzLocTextEnum.Text_DBCreate);
			StartPosition = FormStartPosition.CenterParent;
			string msg;
			cb_Instance.Items.AddRange(netClient.GetSQLInstances(true, out msg).ToArray());
			cb_Instance.Text = db.Instance;
			cb_Database.Text = db.Database;
			tb_Login.Text = db.Login;
			tb_Password.Text = db.Password;
			chb_SSPI.Checked = db.SSPI;
			chb_Existing.Visible = create_modus;
			cb_Database.DropDown += (s, e) => FillDatabases();
			TzButton btn_OK = new TzButton { Text = "OK", DialogResult = DialogResult.OK };
			btn_OK.Click += (s, e) => Apply();
			FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
			panel.Controls.AddRange(new Control[] {
				new TzLabel { Text = "SQL Server", AutoSize = true }, cb_Instance,
				new TzLabel { Text = "Database", AutoSize = true }, cb_Database,
				new TzLabel { Text = "Login", AutoSize = true }, tb_Login,
				new TzLabel { Text = "Password", AutoSize = true }, tb_Password,
				chb_SSPI, chb_Existing, btn_OK });
			Controls.Add(panel);
			AcceptButton = btn_OK;
		}

		/// <summary>An existing database of the instance was chosen (none is created).</summary>
		public bool DBSelected { get; private set; }

		private void Apply()
		{
			db.Instance = cb_Instance.Text.Trim();
			db.Database = cb_Database.Text.Trim();
			db.Login = tb_Login.Text.Trim();
			db.Password = tb_Password.Text;
			db.SSPI = chb_SSPI.Checked;
			DBSelected = chb_Existing.Visible && chb_Existing.Checked;
		}

		private void FillDatabases()
		{
			Apply();
			string dbPath, msg;
			bool? isLocal;
			cb_Database.Items.Clear();
			cb_Database.Items.AddRange(netClient.GetSQLDatabases(db, out dbPath, out isLocal, out msg).ToArray());
		}
	}
}
