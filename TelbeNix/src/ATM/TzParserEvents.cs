using System;

namespace ATM
{
	/// <summary>Asks the owner for a table the parser needs (args.DataTable is filled in).</summary>
	public delegate void TzParserNeedDataEventHandler(TzParserEventArgs args);

	/// <summary>A parse or export ended with an error; byUser when it was cancelled.</summary>
	public delegate void ParserExceptionEventHandler(string message, bool byUser, Exception ex);

	/// <summary>A message for the user: caption, text and details.</summary>
	public delegate void ParserMessageEventHandler(string caption, string text, string details);

	public delegate void StringEventHandler(string text);

	/// <summary>The export needs the data of a missing account (posting number posNr).</summary>
	public delegate void AccountInfoNeededHandler(int posNr, AccountInfoArgs args);
}
