// Stand-in for the SharePoint client object model (Microsoft.SharePoint.Client), which no package registry
// serves: only the members the suite's DMS code calls. There is no SharePoint site here, so sending the
// queued requests (ExecuteQuery, File.OpenBinaryDirect) fails as an unreachable site does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Security;

namespace Microsoft.SharePoint.Client
{
	public class ClientContext : IDisposable
	{
		public ClientContext(string webFullUrl)
		{
			Url = webFullUrl;
			Web = new Web();
		}

		public string Url { get; }
		public ICredentials Credentials { get; set; }
		public Web Web { get; }

		public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) { }

		public void ExecuteQuery()
		{
			throw new WebException("No SharePoint site can be reached at " + Url + " (stand-in client).", WebExceptionStatus.ConnectFailure);
		}

		public void Dispose() { }
	}

	public class SharePointOnlineCredentials : ICredentials
	{
		private readonly NetworkCredential credential;

		public SharePointOnlineCredentials(string username, SecureString password)
		{
			credential = new NetworkCredential(username, password);
		}

		public NetworkCredential GetCredential(Uri uri, string authType) { return credential; }
	}

	public class Web
	{
		public ListCollection Lists { get; } = new ListCollection();
	}

	public class ListCollection : IEnumerable<List>
	{
		private readonly List<List> lists = new List<List>();
		public List GetByTitle(string title) { return new List { Title = title }; }
		public IEnumerator<List> GetEnumerator() { return lists.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return lists.GetEnumerator(); }
	}

	public enum BaseType { GenericList = 0, DocumentLibrary = 1 }

	public class List
	{
		public string Title { get; set; }
		public bool Hidden { get; set; }
		public BaseType BaseType { get; set; }
		public FieldCollection Fields { get; } = new FieldCollection();
		public Folder RootFolder { get; } = new Folder();
		public ListItem GetItemById(int id) { return new ListItem { Id = id }; }
		public ListItemCollection GetItems(CamlQuery query) { return new ListItemCollection(); }
	}

	public class CamlQuery
	{
		public string ViewXml { get; set; }
	}

	public class ListItemCollection : IEnumerable<ListItem>
	{
		private readonly List<ListItem> items = new List<ListItem>();
		public IEnumerator<ListItem> GetEnumerator() { return items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
	}

	public class ListItem
	{
		public int Id { get; set; }
		public Dictionary<string, object> FieldValues { get; } = new Dictionary<string, object>();
		public File File { get; set; }

		public object this[string fieldName]
		{
			get { return FieldValues.TryGetValue(fieldName, out object value) ? value : null; }
			set { FieldValues[fieldName] = value; }
		}

		public void Update() { }
		public void DeleteObject() { }
	}

	public class Folder
	{
		public FileCollection Files { get; } = new FileCollection();
	}

	public class FileCollection
	{
		public File Add(FileCreationInformation parameters) { return new File(); }
	}

	public class FileCreationInformation
	{
		public byte[] Content { get; set; }
		public bool Overwrite { get; set; }
		public string Url { get; set; }
	}

	public class File
	{
		public ListItem ListItemAllFields { get; } = new ListItem();

		public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
		{
			context.ExecuteQuery();
			return null;
		}
	}

	public class FileInformation
	{
		public Stream Stream { get; set; }
	}

	public enum FieldType { Invalid, Integer, Text, Note, DateTime, Counter, Choice, Lookup, Boolean, Number, Currency, URL, Computed, User }

	public class Field
	{
		public FieldType FieldTypeKind { get; set; }
		public string Title { get; set; }
		public string InternalName { get; set; }
		public bool Hidden { get; set; }
		public bool ReadOnlyField { get; set; }
	}

	public class FieldCollection : IEnumerable<Field>
	{
		private readonly List<Field> fields = new List<Field>();
		public IEnumerator<Field> GetEnumerator() { return fields.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return fields.GetEnumerator(); }
	}
}
