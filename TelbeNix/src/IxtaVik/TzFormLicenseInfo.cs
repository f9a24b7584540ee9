using System;
using System.Drawing;
using System.Windows.Forms;
using PelriDor;

namespace IxtaVik
{
	/// <summary>
	/// Shows the licence of one company licence (read only).
	/// </summary>
	public class TzFormLicenseInfo : TzForm
	{
		public TzFormLicenseInfo(TzBaseClientManager manager, string licenseName) : base(true, true)
		{
			Text = TzLocalization.CreateText(200143, "License") + " " + licenseName;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(600, 420);
			TzControlLicenseInfo control = new TzControlLicenseInfo { Dock = DockStyle.Fill, manager = manager, LicenseName = licenseName };
			Controls.Add(control);
			Load += (s, e) => control.ShowLicenseInfo();
		}
	}
}
