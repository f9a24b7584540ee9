using System;

namespace IxtaVik
{
	/// <summary>
	/// The localized text and tool tip of one text id, with the default text as fallback.
	/// </summary>
	public class TzLocalizationString : IDisposable
	{
		public string Text { get; private set; }
		public string ToolTipText { get; private set; }

		public TzLocalizationString(int stringID, string text)
		{
			Text = TzLocalization.CreateText(stringID, text);
			ToolTipText = TzLocalization.CreateToolTipText(stringID, string.Empty);
		}

		public void Dispose()
		{
		}
	}
}
