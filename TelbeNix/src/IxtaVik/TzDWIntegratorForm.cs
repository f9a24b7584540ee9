using System;
using System.Drawing;
using System.Windows.Forms;
using PelriDor;

namespace IxtaVik
{
	/// <summary>
	/// Edits the DocuWare integration settings of a manager in place (the manager restores them
	/// on Cancel); Test opens the link for the test value.
	/// </summary>
	public class TzDWIntegratorForm : TzForm
	{
		private readonly TzDWIntegrationManager manager;
		private readonly TzTextBox[] boxes = new TzTextBox[7];
		private TzComboBox cmb_Field, cmb_Action;

		public TzDWIntegratorForm(TzDWIntegrationManager manager) : base(true, true)
		{
			this.manager = manager;
			TzDialogLayout.SetUp(this, TzLocalization.CreateText(299808, "DocuWare"), new Size(420, 310), Accept);
			string[] captions = { "Server URL", "File cabinet", "User", "Password", "Passphrase", "DocuWare field", "Test value" };
			string[] values = { manager.ServerUrl, manager.FileCabinetID, manager.UserName, manager.Password, manager.Passphrase, manager.SearchField, manager.SearchFieldValue };
			for (int i = 0; i < boxes.Length; i++)
			{
				boxes[i] = new TzTextBox { Location = new Point(130, 12 + i * 28), Width = 278, Text = values[i], UseSystemPasswordChar = i == 3 || i == 4 };
				Controls.Add(new TzLabel { Text = captions[i], Location = new Point(12, 15 + i * 28), AutoSize = true });
				Controls.Add(boxes[i]);
			}
			cmb_Field = new TzComboBox { Location = new Point(130, 208), Width = 130, DropDownStyle = ComboBoxStyle.DropDownList };
			cmb_Field.Items.AddRange(manager.Items.ConvertAll(c => (object)c).ToArray());
			cmb_Field.SelectedItem = manager.Field;
			cmb_Action = new TzComboBox { Location = new Point(278, 208), Width = 130, DropDownStyle = ComboBoxStyle.DropDownList };
			cmb_Action.Items.AddRange(new object[] { TzDWIntegratorAction.OPEN, TzDWIntegratorAction.DOWNLOAD, TzDWIntegratorAction.DOWNLOAD_AND_OPEN });
			cmb_Action.SelectedItem = manager.Action;
			TzButton btn_Test = new TzButton { Text = "Test", Location = new Point(12, 275) };
			btn_Test.Click += (s, e) => { Take(); manager.Run(); };
			Controls.AddRange(new Control[] { new TzLabel { Text = "Field / action", Location = new Point(12, 211), AutoSize = true }, cmb_Field, cmb_Action, btn_Test });
		}

		private void Take()
		{
			manager.ServerUrl = boxes[0].Text.Trim();
			manager.FileCabinetID = boxes[1].Text.Trim();
			manager.UserName = boxes[2].Text.Trim();
			manager.Password = boxes[3].Text;
			manager.Passphrase = boxes[4].Text;
			manager.SearchField = boxes[5].Text.Trim();
			manager.SearchFieldValue = boxes[6].Text.Trim();
			if (cmb_Field.SelectedItem != null)
				manager.Field = (TzDWControl)cmb_Field.SelectedItem;
			if (cmb_Action.SelectedItem != null)
				manager.Action = (TzDWIntegratorAction)cmb_Action.SelectedItem;
		}

		private void Accept()
		{
			Take();
			DialogResult = DialogResult.OK;
		}
	}
}
