using System;
using System.Windows.Forms;

namespace IxtaVik
{
	/// <summary>
	/// A form that is never seen: the top-most owner of the message boxes of programs that have no
	/// window of their own (the server, the agent in the tray), so that the message comes to the
	/// front. Without an interactive session the message goes to the log instead.
	/// </summary>
	public class InvisibleForm : Form
	{
		public InvisibleForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Location = new System.Drawing.Point(-2000, -2000);
			Size = new System.Drawing.Size(1, 1);
			Opacity = 0;
			TopMost = true;
		}

		/// <summary>
		/// The program runs in a user's session with a display, not as a service. Mono's
		/// Environment.UserInteractive is always false: there, a display (DISPLAY) counts unless
		/// mono-service hosts the program (it sets ServiceBase's RunService hook).
		/// </summary>
		public static bool IsInteractive
		{
			get
			{
				if (Type.GetType("Mono.Runtime") == null)
					return Environment.UserInteractive;
				System.Reflection.FieldInfo hook = typeof(System.ServiceProcess.ServiceBase).GetField("RunService", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
				return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) && (hook == null || hook.GetValue(null) == null);
			}
		}

		public static DialogResult ShowMessage(string text, string caption)
		{
			return ShowMessage(null, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return ShowMessage(null, text, caption, buttons, icon);
		}

		public static DialogResult ShowMessage(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			if (!IsInteractive)
			{
				TzTypesSettings.LogMessage(caption, text);
				return DialogResult.None;
			}
			if (owner != null)
				return MessageBox.Show(owner, text, caption, buttons, icon);
			using (InvisibleForm form = new InvisibleForm())
			{
				form.Show();
				return MessageBox.Show(form, text, caption, buttons, icon);
			}
		}
	}
}
