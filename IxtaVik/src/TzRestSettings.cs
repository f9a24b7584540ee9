namespace IxtaVik
{
	/// <summary>
	/// Settings of the REST server, sent to it serialized as XML over its settings pipe
	/// ("ObbenixPipe" + process id). A positive RestartDelay restarts the server after that many ms.
	/// </summary>
	public class TzRestSettings
	{
		public string ServerInstance { get; set; }
		public string Address { get; set; }
		public int Port { get; set; }
		public string ServerIP { get; set; }
		public int ServerPort { get; set; }
		public string CertThumbprint { get; set; }
		public bool HOST_WEB_APP { get; set; }
		public bool HTTPS { get; set; }
		public bool USESSL { get; set; }
		public int RestartDelay { get; set; }
	}
}
