using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TelneZa.Network;

namespace IxtaVik
{
	/// <summary>
	/// One message of the client/server protocol: a command, its result and its data (a DataSet
	/// and file attachments). The server (TzNetClient) and the clients (TzBaseClientManager, the
	/// TelneZa NetClient through TzQueryStreamer) read and write it in one wire format:
	/// <code>
	/// byte version, byte flags (1 compressed, 2 empty, 4 async), byte query type,
	/// int command, 16 bytes id, int result,
	/// int length + DataSet XML with schema (UTF-8, deflated when compressed; absent when empty),
	/// int attachment count, per attachment: string name, long length + bytes.
	/// </code>
	/// All numbers little-endian, strings as BinaryWriter writes them.
	/// </summary>
	public partial class TzQuery : IQuery, ICloneable, IDisposable
	{
		public const byte QUERY_VERSION = 1;

		public static bool WithCompression = true;

		private const byte FlagCompressed = 1;
		private const byte FlagEmpty = 2;
		private const byte FlagAsync = 4;

		private DataSet m_ds;
		private TzQueryAttachments m_attachments;

		public Guid ID { get; set; }
		public TzCommand Cmd { get; set; }
		public TzQueryType QueryType { get; set; }
		public TzCommandError Result { get; set; }
		/// <summary>True when the query carries no DataSet on the wire.</summary>
		public bool Empty { get; set; }
		public bool isAsync { get; set; }
		public byte Version { get; set; }
		public bool UseCompression { get; set; }
		/// <summary>Whether Dispose disposes the DataSet (false when the DataSet is handed on).</summary>
		public bool AutoDisposingDS { get; set; }
		public bool IsDisposed { get; private set; }
		/// <summary>The object that created the query on the client side.</summary>
		public object Sender { get; set; }
		/// <summary>What failed in the last read or write (see exception).</summary>
		public TzQueryStateEnum state { get; private set; }
		/// <summary>The exception of the last failed read or write.</summary>
		public Exception exception { get; private set; }

		public DataSet DS
		{
			get
			{
				if (m_ds == null)
					m_ds = new DataSet("DS");
				return m_ds;
			}
			set { m_ds = value; }
		}

		/// <summary>
		/// The query type as the TelneZa transport sees it.
		/// </summary>
		QueryType IQuery.Type
		{
			get { return QueryType == TzQueryType.Break ? IxtaVik.QueryType.Abort : QueryType == TzQueryType.Snd || QueryType == TzQueryType.SysQuery ? IxtaVik.QueryType.System : IxtaVik.QueryType.Query; }
			set { QueryType = value == IxtaVik.QueryType.Abort ? TzQueryType.Break : value == IxtaVik.QueryType.System ? TzQueryType.SysQuery : TzQueryType.Query; }
		}

		public TzQueryAttachments Attachments
		{
			get
			{
				if (m_attachments == null)
					m_attachments = new TzQueryAttachments();
				return m_attachments;
			}
		}

		public TzQuery()
		{
			ID = Guid.NewGuid();
			Version = QUERY_VERSION;
			UseCompression = WithCompression;
			AutoDisposingDS = true;
			QueryType = TzQueryType.Query;
		}

		public TzQuery(TzCommand cmd) : this()
		{
			Cmd = cmd;
		}

		public TzQuery(object sender, TzCommand cmd) : this(cmd)
		{
			Sender = sender;
		}

		/// <summary>
		/// A new query on the same connection: keeps the version and compression of the previous
		/// one; copyData copies its header and data as well.
		/// </summary>
		public TzQuery(TzQuery previous, bool copyData) : this()
		{
			if (previous == null)
				return;
			Version = previous.Version;
			UseCompression = previous.UseCompression;
			if (copyData)
				Copy(previous, true);
		}

		/// <summary>
		/// Takes over the header (id, command, type, result, flags) of another query; withData
		/// copies its DataSet tables as well.
		/// </summary>
		public void Copy(TzQuery source, bool withData)
		{
			ID = source.ID;
			Cmd = source.Cmd;
			QueryType = source.QueryType;
			Result = source.Result;
			Empty = source.Empty;
			isAsync = source.isAsync;
			Version = source.Version;
			UseCompression = source.UseCompression;
			Sender = source.Sender;
			if (withData && source.m_ds != null)
			{
				DS.Clear();
				DS.Tables.Clear();
				foreach (DataTable table in source.m_ds.Tables)
					DS.Tables.Add(table.Copy());
			}
		}

		public object Clone()
		{
			TzQuery query = new TzQuery();
			query.Copy(this, true);
			if (m_attachments != null)
				foreach (TzQueryAttachment attachment in m_attachments)
					query.Attachments.Add(new TzQueryAttachment(attachment.name, attachment.filePath, attachment.shareRead, attachment.offset));
			return query;
		}

		/// <summary>
		/// Turns the query into the answer to an aborted query: no data, result tzAbort.
		/// </summary>
		public void Abort()
		{
			DS.Tables.Clear();
			Empty = true;
			Result = TzCommandError.tzAbort;
		}

		/// <summary>
		/// Marks a query that was not carried out (the session is closing).
		/// </summary>
		public void Cancel()
		{
			Abort();
			Result = TzCommandError.SQLOperationAborted;
		}

		/// <summary>
		/// OK when the sender allowed the error (listed in the table "AllowErrors"), else the error.
		/// </summary>
		public TzCommandError IsAllowError(TzCommandError error)
		{
			DataTable table = m_ds == null ? null : m_ds.Tables["AllowErrors"];
			if (table != null && table.Columns.Contains("error"))
				foreach (DataRow row in table.Rows)
					if (!row.IsNull("error") && Convert.ToInt32(row["error"]) == Convert.ToInt32(error))
						return TzCommandError.OK;
			return error;
		}

		/// <summary>
		/// The message of the result: the text the server sent (table "Message", column "msg", or
		/// its handler's error message: table "ErrorMessage", column "message"), else the localized
		/// text of the result.
		/// </summary>
		public string GetMessage()
		{
			foreach (string[] source in new[] { new[] { "Message", "msg" }, new[] { "ErrorMessage", "message" } })
			{
				DataTable table = m_ds == null ? null : m_ds.Tables[source[0]];
				if (table != null && table.Columns.Contains(source[1]) && table.Rows.Count > 0 && !table.Rows[0].IsNull(source[1]))
					return table.Rows[0][source[1]].ToString();
			}
			return TzLocalization.GetEnumText(Result);
		}

		public void ShowMessage()
		{
			ShowMessage(null);
		}

		public void ShowMessage(IWin32Window owner)
		{
			MessageBox.Show(owner, GetMessage(), TzLocalization.CreateText(500010, "Error"), MessageBoxButtons.OK,
				Result == TzCommandError.OK ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Waits until data arrives on the stream; false when one of the events is set first.
		/// </summary>
		public bool WaitData(NetworkStream stream, WaitHandle breakEvent, WaitHandle resetEvent)
		{
			while (true)
			{
				if (stream.DataAvailable)
					return true;
				if (WaitHandle.WaitAny(new WaitHandle[] { breakEvent, resetEvent }, 10) != WaitHandle.WaitTimeout)
					return stream.DataAvailable;
			}
		}

		/// <summary>
		/// Reads a query from the stream; false (with state and exception set) when it fails.
		/// </summary>
		public bool Read(Stream stream)
		{
			try
			{
				BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
				byte version = reader.ReadByte();
				if (version > QUERY_VERSION)
					throw new InvalidDataException(string.Format("Query version {0} is not supported", version));
				Version = version;
				byte flags = reader.ReadByte();
				UseCompression = (flags & FlagCompressed) != 0;
				Empty = (flags & FlagEmpty) != 0;
				isAsync = (flags & FlagAsync) != 0;
				QueryType = (TzQueryType)reader.ReadByte();
				Cmd = (TzCommand)reader.ReadInt32();
				ID = new Guid(reader.ReadBytes(16));
				Result = (TzCommandError)reader.ReadInt32();
				DS.Clear();
				DS.Tables.Clear();
				if (!Empty)
				{
					byte[] data = ReadBytes(reader, reader.ReadInt32());
					using (Stream xml = UseCompression ? (Stream)new DeflateStream(new MemoryStream(data), CompressionMode.Decompress) : new MemoryStream(data))
						DS.ReadXml(xml, XmlReadMode.ReadSchema);
				}
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
					Attachments.Add(TzQueryAttachment.Read(reader));
				exception = null;
				return true;
			}
			catch (Exception ex)
			{
				state = TzQueryStateEnum.readError;
				exception = ex;
				return false;
			}
		}

		internal static byte[] ReadBytes(BinaryReader reader, long length)
		{
			if (length < 0)
				throw new InvalidDataException("Negative length");
			byte[] data = reader.ReadBytes((int)length);
			if (data.Length != length)
				throw new EndOfStreamException();
			return data;
		}

		/// <summary>
		/// Writes the query to the stream; false (with state and exception set) when it fails.
		/// </summary>
		public bool Send(Stream stream)
		{
			try
			{
				using (MemoryStream buffer = new MemoryStream())
				{
					BinaryWriter writer = new BinaryWriter(buffer, Encoding.UTF8);
					writer.Write(Version);
					writer.Write((byte)((UseCompression ? FlagCompressed : 0) | (Empty ? FlagEmpty : 0) | (isAsync ? FlagAsync : 0)));
					writer.Write((byte)QueryType);
					writer.Write((int)Cmd);
					writer.Write(ID.ToByteArray());
					writer.Write((int)Result);
					if (!Empty)
					{
						using (MemoryStream xml = new MemoryStream())
						{
							if (UseCompression)
								using (DeflateStream zip = new DeflateStream(xml, CompressionMode.Compress, true))
									DS.WriteXml(zip, XmlWriteMode.WriteSchema);
							else
								DS.WriteXml(xml, XmlWriteMode.WriteSchema);
							writer.Write((int)xml.Length);
							writer.Write(xml.GetBuffer(), 0, (int)xml.Length);
						}
					}
					int count = m_attachments == null ? 0 : m_attachments.Count;
					writer.Write(count);
					writer.Flush();
					buffer.WriteTo(stream);
					for (int i = 0; i < count; i++)
						m_attachments[i].Write(stream);
				}
				stream.Flush();
				exception = null;
				return true;
			}
			catch (Exception ex)
			{
				state = TzQueryStateEnum.writeError;
				exception = ex;
				return false;
			}
		}

		public void Dispose()
		{
			if (IsDisposed)
				return;
			IsDisposed = true;
			if (m_attachments != null)
				m_attachments.Dispose();
			if (AutoDisposingDS && m_ds != null)
				m_ds.Dispose();
		}
	}
}
