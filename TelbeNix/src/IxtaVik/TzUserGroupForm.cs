using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelriDor;

namespace IxtaVik
{
	/// <summary>
	/// Asks the name and description of a new user group and the group whose rights it starts
	/// with; the name must be new.
	/// </summary>
	public class TzUserGroupForm : TzForm
	{
		private TzUserGroupDataRow[] groups = new TzUserGroupDataRow[0];
		private TzTextBox tb_Name;
		private TzTextBox tb_Description;
		private ComboBox cb_Template;

		public TzUserGroupForm() : base(true, true)
		{
			TzDialogLayout.SetUp(this, TzLocalization.CreateText(200178, "New group"), new Size(360, 135), Accept);
			tb_Name = new TzTextBox { Name = "tb_Name", Location = new Point(130, 12), Width = 218 };
			tb_Description = new TzTextBox { Name = "tb_Description", Location = new Point(130, 40), Width = 218 };
			cb_Template = new ComboBox { Name = "cb_Template", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(130, 68), Width = 218 };
			Controls.AddRange(new Control[] {
				new TzLabel { Text = TzLocalization.CreateText(200179, "Group"), Location = new Point(12, 15), AutoSize = true }, tb_Name,
				new TzLabel { Text = TzLocalization.CreateText(280607, "Description"), Location = new Point(12, 43), AutoSize = true }, tb_Description,
				new TzLabel { Text = TzLocalization.CreateText(280600, "User rights"), Location = new Point(12, 71), AutoSize = true }, cb_Template });
		}

		public void FillData(TzUserGroupDataRow[] groups)
		{
			this.groups = groups;
			cb_Template.Items.Clear();
			cb_Template.Items.AddRange(groups);
			if (groups.Length > 0)
				cb_Template.SelectedIndex = 0;
		}

		public string GroupName { get { return tb_Name.Text.Trim(); } }
		public string GroupDescription { get { return tb_Description.Text.Trim(); } }
		/// <summary>The group whose rights the new group takes.</summary>
		public string userGroupName { get { return cb_Template.SelectedItem == null ? string.Empty : cb_Template.SelectedItem.ToString(); } }

		private void Accept()
		{
			if (GroupName.Length == 0 || groups.Any(g => TzIxtaVikHelper.EqualNoCase(g.ToString(), GroupName)))
				MessageBox.Show(this, TzLocalization.CreateText(200180, "The group needs a name no other group has"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			else
				DialogResult = DialogResult.OK;
		}
	}
}
