// Stand-in for combit List & Label 21 (see ListLabel.cs): the preview control shows the printed pages
// as text, one page at a time, at the chosen zoom.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace combit.ListLabel21
{
	public class ListLabelPreviewControl : Control
	{
		public delegate void ButtonPressHandler(object sender, ButtonPressEventArgs e);

		public class ButtonPressEventArgs : EventArgs
		{
			public ButtonPressEventArgs(int buttonID) { ButtonID = buttonID; }
			public int ButtonID { get; private set; }
		}

		public class ToolbarButtonStates
		{
			public LlButtonState PrintAllPages { get; set; }
			public LlButtonState PrintCurrentPage { get; set; }
			public LlButtonState PrintToFax { get; set; }
			public LlButtonState SaveAs { get; set; }
			public LlButtonState SendTo { get; set; }
		}

		private List<ReportPage> pages = new List<ReportPage>();
		private int current;
		private int percent = 100;
		private string fileName;

		public ListLabelPreviewControl()
		{
			ToolbarButtons = new ToolbarButtonStates();
			BackColor = Color.White;
			DoubleBuffered = true;
		}

		public event ButtonPressHandler ButtonPress;

		public LlLanguage Language { get; set; }
		public ToolbarButtonStates ToolbarButtons { get; private set; }
		public int PageCount { get { return pages.Count; } }
		public int CurrentPage { get { return current; } }

		/// <summary>The preview file (.ll) shown.</summary>
		public string FileName
		{
			get { return fileName; }
			set
			{
				fileName = value;
				ShowPages(ReportPage.Load(value));
			}
		}

		internal void ShowPages(List<ReportPage> printed)
		{
			if (InvokeRequired)
			{
				Invoke(new Action(() => ShowPages(printed)));
				return;
			}
			pages = printed;
			current = 0;
			Invalidate();
		}

		public void GotoFirst() { Goto(0); }
		public void GotoLast() { Goto(pages.Count - 1); }
		public void GotoNext() { Goto(current + 1); }
		public void GotoPrevious() { Goto(current - 1); }

		private void Goto(int page)
		{
			current = Math.Max(0, Math.Min(page, pages.Count - 1));
			Invalidate();
		}

		public void SetZoom(LlZoomPredefined zoom)
		{
			percent = 100;
			Invalidate();
		}

		public void SetZoom(LlZoomMode mode, int percent)
		{
			this.percent = percent;
			Invalidate();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Escape is the close button of the toolbar.
			if (e.KeyCode == Keys.Escape && ButtonPress != null)
				ButtonPress(this, new ButtonPressEventArgs(114));
			base.OnKeyDown(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (pages.Count == 0)
				return;
			using (Font font = new Font(FontFamily.GenericMonospace, 9f * percent / 100))
				e.Graphics.DrawString(pages[current] + Environment.NewLine + (current + 1) + " / " + pages.Count, font, Brushes.Black, 10, 10);
		}
	}
}
