// Stand-in for the DocuWare Platform .NET client (DocuWare.Platform.ServerClient, DocuWare.Services.Http),
// which no package registry serves: only the members the suite's DMS code calls. There is no DocuWare
// server here, so logging in (ServiceConnection.Create*) fails as an unreachable server does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace DocuWare.Services.Http
{
	public class DeserializedHttpResponse<T>
	{
		public HttpContentHeaders ContentHeaders { get; set; }
		public T Content { get; set; }
	}
}

namespace DocuWare.Services.Http.Client
{
	public interface IFileUploadInfo
	{
		string ContentType { get; }
		string Name { get; }
		long Length { get; }
		DateTime LastWriteTimeUtc { get; }
		Stream CreateStream();
	}

	public class ContentTypeMapping
	{
		public static readonly ContentTypeMapping Default = new ContentTypeMapping();

		public string GetContentTypeFromFileExtension(string extension)
		{
			switch ((extension ?? "").TrimStart('.').ToLowerInvariant())
			{
				case "pdf": return "application/pdf";
				case "xml": return "application/xml";
				case "txt": return "text/plain";
				case "png": return "image/png";
				case "jpg":
				case "jpeg": return "image/jpeg";
				case "tif":
				case "tiff": return "image/tiff";
				case "zip": return "application/zip";
				default: return "application/octet-stream";
			}
		}
	}
}

namespace DocuWare.Platform.ServerClient
{
	using DocuWare.Services.Http;
	using DocuWare.Services.Http.Client;

	public class ServiceConnection
	{
		private ServiceConnection() { }

		public List<Organization> Organizations { get; } = new List<Organization>();

		public static ServiceConnection Create(Uri uri, string user, string password, string organization, string licenseType, HttpMessageHandler httpClientHandler, ProductInfoHeaderValue userAgent)
		{
			throw Unreachable(uri);
		}

		public static ServiceConnection CreateWithWindowsAuthentication(Uri uri, string user, string password, string organization, string licenseType, string serviceConnectionTransportData, HttpMessageHandler httpClientHandler, ProductInfoHeaderValue userAgent)
		{
			throw Unreachable(uri);
		}

		private static HttpRequestException Unreachable(Uri uri)
		{
			return new HttpRequestException("No DocuWare server can be reached at " + uri + " (stand-in client).");
		}

		public void Disconnect() { }

		public Task<Document> GetFromDocumentForDocumentAsync(int documentId, string fileCabinetId)
		{
			throw new InvalidOperationException("The connection is closed.");
		}
	}

	public class Organization
	{
		public string Name { get; set; }
		public FileCabinets GetFileCabinetsFromFilecabinetsRelation() { return new FileCabinets(); }
	}

	public class FileCabinets
	{
		public List<FileCabinet> FileCabinet { get; set; } = new List<FileCabinet>();
	}

	public enum FileCabinetFieldScope { User, System }

	public enum DWFieldType { Text, Numeric, Decimal, Date, DateTime, Keywords, Memo }

	public class FileCabinetField
	{
		public string DisplayName { get; set; }
		public string DBFieldName { get; set; }
		public FileCabinetFieldScope Scope { get; set; }
		public DWFieldType DWFieldType { get; set; }
	}

	public class FileCabinet
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public bool IsBasket { get; set; }
		public List<FileCabinetField> Fields { get; set; } = new List<FileCabinetField>();

		public FileCabinet GetFileCabinetFromSelfRelation() { return this; }
		public Document UploadDocument(IFileUploadInfo file) { return UploadDocument(new Document(), file); }
		public Document UploadDocument(Document document, IFileUploadInfo file) { throw new InvalidOperationException("The connection is closed."); }
		public DialogInfos GetDialogInfosFromSearchesRelation() { return new DialogInfos(); }
	}

	public class DialogInfos
	{
		public List<DialogInfo> Dialog { get; set; } = new List<DialogInfo>();
	}

	public class DialogInfo
	{
		public Dialog GetDialogFromSelfRelation() { return new Dialog(); }
	}

	public class Dialog
	{
		public DialogQuery Query { get; set; } = new DialogQuery();
	}

	public class DialogQuery
	{
		public DocumentsQueryResult PostToDialogExpressionRelationForDocumentsQueryResult(DialogExpression expression)
		{
			throw new InvalidOperationException("The connection is closed.");
		}
	}

	public enum DialogExpressionOperation { And, Or }

	public class DialogExpression
	{
		public List<DialogExpressionCondition> Condition { get; set; }
		public DialogExpressionOperation Operation { get; set; }
	}

	public class DialogExpressionCondition
	{
		public string DBName { get; set; }
		public List<string> Value { get; set; }
	}

	public class DocumentsQueryResult
	{
		public List<Document> Items { get; set; } = new List<Document>();
	}

	public class ResultListQuery { }

	public class DocumentIndexField
	{
		public string FieldName { get; set; }
		public object Item { get; set; }
		public bool IsNull { get { return Item == null; } }

		public static DocumentIndexField Create(string fieldName, string value) { return new DocumentIndexField { FieldName = fieldName, Item = value }; }
		public static DocumentIndexField Create(string fieldName, DateTime value) { return new DocumentIndexField { FieldName = fieldName, Item = value }; }
		public static DocumentIndexField Create(string fieldName, decimal value) { return new DocumentIndexField { FieldName = fieldName, Item = value }; }
		public static DocumentIndexField CreateDate(string fieldName, DateTime value) { return new DocumentIndexField { FieldName = fieldName, Item = value }; }
	}

	public class DocumentIndexFields
	{
		public List<DocumentIndexField> Field { get; set; } = new List<DocumentIndexField>();
	}

	public enum FileDownloadType { Auto, PDF, Zip }

	public class FileDownload
	{
		public FileDownloadType TargetFileType { get; set; }
		public bool KeepAnnotations { get; set; }
		public bool DirectDownload { get; set; }
	}

	public class Document
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public DateTime LastModified { get; set; }
		public List<DocumentIndexField> Fields { get; set; } = new List<DocumentIndexField>();
		public Uri FileDownloadRelationLink { get; set; }

		public Document GetDocumentFromSelfRelation() { throw new InvalidOperationException("The connection is closed."); }
		public Task<DeserializedHttpResponse<Stream>> PostToFileDownloadRelationForStreamAsync(FileDownload download) { throw new InvalidOperationException("The connection is closed."); }
		public void DeleteSelfRelation() { throw new InvalidOperationException("The connection is closed."); }
		public DocumentIndexFields PutToFieldsRelationForDocumentIndexFields(DocumentIndexFields fields) { throw new InvalidOperationException("The connection is closed."); }
	}
}
