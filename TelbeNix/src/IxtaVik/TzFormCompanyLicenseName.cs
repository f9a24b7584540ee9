using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelriDor;

namespace IxtaVik
{
	/// <summary>
	/// Asks the name of a new company licence, or the new name of one (rename); the name must not
	/// be empty nor one of the given names (lower case).
	/// </summary>
	public class TzFormCompanyLicenseName : TzForm
	{
		private readonly List<string> licenseNames;
		private TzTextBox tb_LicenseName;

		public TzFormCompanyLicenseName(List<string> licenseNames, bool rename) : base(true, true)
		{
			this.licenseNames = licenseNames;
			TzDialogLayout.SetUp(this, rename ? TzLocalization.CreateText(200156, "Rename License") : TzLocalization.CreateText(200142, "New License"), new Size(340, 80), Accept);
			tb_LicenseName = new TzTextBox { Location = new Point(100, 12), Width = 228 };
			Controls.AddRange(new Control[] { new TzLabel { Text = TzLocalization.CreateText(200143, "License"), Location = new Point(12, 15), AutoSize = true }, tb_LicenseName });
		}

		public string LicenseName
		{
			get { return tb_LicenseName.Text.Trim(); }
			set { tb_LicenseName.Text = value; }
		}

		private void Accept()
		{
			if (LicenseName.Length == 0)
				MessageBox.Show(this, TzLocalization.CreateText(TzCommandError.NoLicenseNameGiven, "No license name given"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			else if (licenseNames.Contains(LicenseName.ToLower()))
				MessageBox.Show(this, TzLocalization.CreateText(TzCommandError.InvalidLicenseGroup, "The license '{0}' exists already", LicenseName), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			else
				DialogResult = DialogResult.OK;
		}
	}
}
