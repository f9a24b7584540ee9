namespace IxtaVik
{
	/// <summary>
	/// Byte-backed, so Data is 0, Abort 1, System 2.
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
		Server,
		ShowMsgOK,
		Snd,
		XmlToSQLAndXml,
		Break = Abort,
		DataSet = Data,
		Query = Data,
		Standard = Data,
		SysQuery = System
	}
}
