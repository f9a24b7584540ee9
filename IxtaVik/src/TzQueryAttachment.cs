using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IxtaVik
{
	/// <summary>
	/// A file sent with a query. The sender names a file on its disk; the receiver gets the bytes
	/// in a temporary file (removable: deleted when its query is disposed).
	/// </summary>
	public class TzQueryAttachment : IDisposable
	{
		public string name { get; private set; }
		public string filePath { get; private set; }
		/// <summary>Read the file while another process writes it (e.g. a log in use).</summary>
		public bool shareRead { get; private set; }
		/// <summary>Position in the file from which its bytes are sent.</summary>
		public long offset { get; private set; }
		/// <summary>Delete the file when the query is disposed.</summary>
		public bool removable { get; set; }

		public TzQueryAttachment(string name, string filePath, bool shareRead, long offset = 0)
		{
			this.name = name;
			this.filePath = filePath;
			this.shareRead = shareRead;
			this.offset = offset;
		}

		internal void Write(Stream stream)
		{
			using (FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read, shareRead ? FileShare.ReadWrite | FileShare.Delete : FileShare.Read))
			{
				long start = Math.Min(offset, file.Length);
				long length = file.Length - start;
				file.Position = start;
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				writer.Write(name ?? string.Empty);
				writer.Write(length);
				writer.Flush();
				CopyBytes(file, stream, length);
			}
		}

		internal static TzQueryAttachment Read(BinaryReader reader)
		{
			string name = reader.ReadString();
			long length = reader.ReadInt64();
			if (length < 0)
				throw new InvalidDataException("Negative attachment length");
			string path = TzTypesSettings.GetTempFileName(false);
			using (FileStream file = File.Create(path))
				CopyBytes(reader.BaseStream, file, length);
			return new TzQueryAttachment(name, path, false) { removable = true };
		}

		private static void CopyBytes(Stream source, Stream target, long length)
		{
			byte[] buffer = new byte[81920];
			while (length > 0)
			{
				int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
				if (read <= 0)
					throw new EndOfStreamException();
				target.Write(buffer, 0, read);
				length -= read;
			}
		}

		public void Dispose()
		{
			if (removable)
				TzUtils.DeleteFile(filePath, false);
		}
	}

	/// <summary>
	/// The attachments of a query, found by name.
	/// </summary>
	public class TzQueryAttachments : List<TzQueryAttachment>, IDisposable
	{
		/// <summary>The attachment of that name (ignoring case), or null.</summary>
		public TzQueryAttachment this[string name]
		{
			get { return Find(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase)); }
		}

		public void Dispose()
		{
			foreach (TzQueryAttachment attachment in this)
				attachment.Dispose();
			Clear();
		}
	}
}
