using System;
using System.Text;
using System.Windows.Forms;
using IxtaVik;

namespace TelbeNix.DMS
{
	/// <summary>
	/// Progress of a document migration: the step's text, done of total documents and the errors
	/// the server reported, which can be copied out as text.
	/// </summary>
	public class ProgressDocsControl : UserControl
	{
		private readonly Label lbl_Text = new Label { Dock = DockStyle.Top, Height = 20 };
		private readonly ProgressBar pb_Progress = new ProgressBar { Dock = DockStyle.Top };
		private readonly ListBox lb_Errors = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

		public ProgressDocsControl()
		{
			Controls.Add(lb_Errors);
			Controls.Add(pb_Progress);
			Controls.Add(lbl_Text);
		}

		public bool ErrorsExists { get { return lb_Errors.Items.Count > 0; } }

		public void BeginProcess(string text)
		{
			lbl_Text.Text = text;
			lb_Errors.Items.Clear();
			pb_Progress.Style = ProgressBarStyle.Marquee;
		}

		public void EndProcess()
		{
			pb_Progress.Style = ProgressBarStyle.Blocks;
			pb_Progress.Value = pb_Progress.Maximum;
		}

		public void Progress(int value, int count)
		{
			pb_Progress.Style = ProgressBarStyle.Blocks;
			pb_Progress.Maximum = Math.Max(count, 1);
			pb_Progress.Value = Math.Min(Math.Max(value, 0), pb_Progress.Maximum);
			lbl_Text.Text = string.Format("{0} / {1}", value, count);
		}

		public void Error(TzErrorItem item)
		{
			lb_Errors.Items.Add(string.IsNullOrEmpty(item.ItemInfo) ? item.ErrorMessage : item.ItemInfo + ": " + item.ErrorMessage);
		}

		public string GetErrors()
		{
			StringBuilder errors = new StringBuilder();
			foreach (object error in lb_Errors.Items)
				errors.AppendLine(error.ToString());
			return errors.ToString();
		}
	}
}
