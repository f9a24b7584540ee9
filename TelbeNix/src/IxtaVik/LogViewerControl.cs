using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxtaVik {
	/// <summary>
	/// Shows the content of the logs its ILogRetreiver lists; Clear empties the shown log.
	/// </summary>
	public class LogViewerControl : UserControl {
		private readonly ILogRetreiver retriever;
		private readonly TextBox textBox = new TextBox();
		private readonly Button btnClear = new Button();
		private LogInfo current;

		public LogViewerControl(ILogRetreiver retriever) {
			this.retriever = retriever;
			Name = "logViewer";
			textBox.Multiline = true;
			textBox.ReadOnly = true;
			textBox.ScrollBars = ScrollBars.Both;
			textBox.WordWrap = false;
			textBox.Font = new Font(FontFamily.GenericMonospace, 9f);
			textBox.Dock = DockStyle.Fill;
			btnClear.Text = "Clear";
			btnClear.Dock = DockStyle.Bottom;
			btnClear.Click += (s, e) => {
				if (current == null) return;
				retriever.ClearLog(current);
				ShowLog(current);
			};
			Controls.Add(textBox);
			Controls.Add(btnClear);
		}

		public LogInfo[] GetLogInfos() {
			return retriever.GetExistingLogs();
		}

		public void ShowLog(LogInfo log) {
			current = log;
			textBox.Text = retriever.GetLogContent(log);
		}
	}
}
