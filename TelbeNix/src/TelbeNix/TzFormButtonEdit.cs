using System.Windows.Forms;
using IxtaVik;
using PelriDor;

namespace TelbeNix
{
	/// <summary>
	/// Picks one of the aliases a string builder offers (double click or OK).
	/// </summary>
	public class TzFormButtonEdit : TzForm
	{
		private readonly ListBox lb_Aliases = new ListBox { Name = "lb_Aliases", Dock = DockStyle.Fill, IntegralHeight = false };

		public TzFormButtonEdit(TzDSStringBuilder builder)
		{
			Text = TzLocalization.CreateText(307078, "Placeholders");
			StartPosition = FormStartPosition.CenterParent;
			Button ok = new Button { Name = "btn_OK", Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Button cancel = new Button { Name = "btn_Cancel", Text = TzLocalization.CreateText(307079, "Cancel"), DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
			Controls.Add(lb_Aliases);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			foreach (TzDSStringAlias alias in builder.GetPublicAliases())
				lb_Aliases.Items.Add(alias);
			lb_Aliases.DoubleClick += (s, e) => { if (SelectedAlias != null) DialogResult = DialogResult.OK; };
		}

		public TzDSStringAlias SelectedAlias { get { return lb_Aliases.SelectedItem as TzDSStringAlias; } }
	}
}
