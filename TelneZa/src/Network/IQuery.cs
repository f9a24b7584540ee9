using System;
using System.Data;
using System.IO;
using IxtaVik;

namespace TelneZa.Network
{
	/// <summary>
	/// A query as the transport sees it (IxtaVik.TzQuery is the implementation).
	/// </summary>
	public interface IQuery
	{
		Guid ID { get; set; }
		TzCommand Cmd { get; set; }
		QueryType Type { get; set; }
		TzCommandError Result { get; set; }
		bool Empty { get; set; }
		DataSet DS { get; }
	}

	/// <summary>
	/// Reads and writes queries of type T on a stream.
	/// </summary>
	public interface IQueryStreamer<in T> where T : IQuery
	{
		void Read(T query, Stream stream);
		void Write(T query, Stream stream);
	}

	public delegate void NetConnectEventHandler(object sender, NetConnectEventArgs e);

	public delegate void NetReconnectEventHandler(object sender, NetReconnectEventArgs e);

	public class NetConnectEventArgs : EventArgs
	{
		public string Message { get; private set; }
		public TzCommandError Result { get; private set; }

		public NetConnectEventArgs(string message, TzCommandError result)
		{
			Message = message;
			Result = result;
		}
	}

	public class NetReconnectEventArgs : EventArgs
	{
	}

	/// <summary>
	/// A query that failed on the client side, with the protocol's error code.
	/// </summary>
	public class QueryException : Exception
	{
		public TzCommandError Result { get; private set; }

		public QueryException(TzCommandError result) : base(TzLocalization.GetEnumText(result))
		{
			Result = result;
		}

		public QueryException(string message) : base(message)
		{
			Result = TzCommandError.ERROR_MESSAGE;
		}
	}

	/// <summary>
	/// Where and how NetClient connects.
	/// </summary>
	public class FenvaVikConfiguration
	{
		/// <summary>"server", "server:port" or "server\instance".</summary>
		public string ServerAddress { get; set; } = Types.Server;
		public string ServerInstance { get; set; } = string.Empty;
		public bool AutoReconnect { get; set; }
		public bool UseSSL { get; set; }
		public string CertThumbprint { get; set; }
		public bool CheckCertRevocation { get; set; }
		public bool UseCertificateValidation { get; set; }
	}
}
