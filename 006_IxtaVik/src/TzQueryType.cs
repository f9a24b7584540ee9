namespace IxtaVik
{
	/// <summary>
	/// Byte-backed, so Data is 0, Abort 1, System 2. The server's own queries to its internal
	/// sessions (Server, XmlToSQLAndXml: the automation's logon, reports and attachments) are data queries.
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
		Notification,
		QT_FAST,
		Result,
		ShowMsgOK,
		Snd,
		Break = Abort,
		DataSet = Data,
		Query = Data,
		Standard = Data,
		SysQuery = System,
		Server = Data,
		XmlToSQLAndXml = Data
	}
}
