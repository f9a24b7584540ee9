namespace IxtaVik
{
	/// <summary>
	/// Byte-backed, so Data is 0, Abort 1, System 2. The server's own queries (Server: the automation's
	/// logon on its internal session, and the task list it sends to the automation pages, which take it
	/// as a system query) are system queries, which a session serves as data queries; XmlToSQLAndXml
	/// (reports and attachments) and the automation page's (Notification, QT_FAST: answered, the
	/// server serves no other kind) are data queries.
	/// </summary>
	public enum TzQueryType : byte
	{
		Data,
		Abort,
		System,
		Async,
		ClientService,
		Naked,
		Notice,
		Result,
		ShowMsgOK,
		Snd,
		Break = Abort,
		DataSet = Data,
		Query = Data,
		Standard = Data,
		SysQuery = System,
		Server = System,
		Notification = Data,
		QT_FAST = Data,
		XmlToSQLAndXml = Data
	}
}
