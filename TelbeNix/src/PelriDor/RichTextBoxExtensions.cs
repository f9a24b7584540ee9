using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelriDor
{
	/// <summary>Appends coloured text to a RichTextBox, optionally bold and ending the line.</summary>
	public static class RichTextBoxExtensions
	{
		public static void AppendText(this RichTextBox box, string text, Color color, bool bold, bool newLine)
		{
			box.SelectionStart = box.TextLength;
			box.SelectionLength = 0;
			box.SelectionColor = color;
			box.SelectionFont = new Font(box.Font, bold ? FontStyle.Bold : FontStyle.Regular);
			box.AppendText(newLine ? text + Environment.NewLine : text);
			box.SelectionColor = box.ForeColor;
			box.SelectionFont = box.Font;
		}

		/// <summary>The text after the current time.</summary>
		public static void AppendTimeText(this RichTextBox box, string text, Color color, bool bold, bool newLine)
		{
			box.AppendText(DateTime.Now.ToString("HH:mm:ss") + " ", box.ForeColor, false, false);
			box.AppendText(text, color, bold, newLine);
		}

		public static void AppendTimeText(this RichTextBox box, string text, bool newLine)
		{
			box.AppendTimeText(text, box.ForeColor, false, newLine);
		}
	}
}
