// Stand-in for the Kendox InfoShare web service proxy (WebServiceTestForm.KXWebService, a SOAP client),
// which no package registry serves: only the members the suite's DMS code calls. There is no Kendox
// server here, so logging on fails as an unreachable server does.
using System;
using System.Net;

namespace WebServiceTestForm.KXWebService
{
	public class KXWebService40 : IDisposable
	{
		public string Url { get; set; }
		public int Timeout { get; set; }

		public string Logon(string serverName, int port, string client, string login, string password, string language, string fallbackLanguage)
		{
			throw new WebException("No Kendox web service can be reached at " + Url + " (stand-in client).", WebExceptionStatus.ConnectFailure);
		}

		private static Exception NotLoggedOn() { return new InvalidOperationException("Not logged on."); }

		public string SaveFile(string userGuid, byte[] fileContent, string fileName, string mimeType, SDocument document, string[] categories, string protectionDomain, string a, string b, string c, string language, string fallbackLanguage, string infoStoreGuid, out string messageText) { throw NotLoggedOn(); }
		public byte[] GetDocumentFile(string userGuid, string language, string fallbackLanguage, string documentID, string version, SAnnotationSpecifier annotations, AccessTypesEnum accessType, out SDocument document) { throw NotLoggedOn(); }
		public bool Delete(string userGuid, string documentID, string reason) { throw NotLoggedOn(); }
		public void UpdateDocumentProperties(string userGuid, string language, string fallbackLanguage, string documentID, string infoStoreGuid, SDocumentPropertyUpdate[] updates, string[] categories, string protectionDomain, string a, string b) { throw NotLoggedOn(); }
		public SDocument[] Search(string userGuid, string language, string fallbackLanguage, string searchLanguage, SSearchCondition[] conditions, SInfoStore[] infoStores, string[] columns, string fulltext, FulltextWordRelations fulltextRelation, int maxResults, bool a, ref string cursorPosition, out bool isMoreResults) { throw NotLoggedOn(); }
		public SProtectionDomain[] GetAllProtectionDomains(string userGuid, bool a, string language, string fallbackLanguage) { throw NotLoggedOn(); }
		public SPropertyTypeExt[] GetPropertyTypes(string userGuid, string language, string fallbackLanguage, PropertyTypeEditEnum edit) { throw NotLoggedOn(); }
		public SInfoStore[] GetAllInfoStores(string userGuid, string language, string fallbackLanguage, bool a) { throw NotLoggedOn(); }

		public void Dispose() { }
	}

	public class SDocument
	{
		public string documentID;
		public string fileName;
		public string name;
		public string originalFileName;
		public SDocumentProperty[] documentProperties;
	}

	public class SDocumentProperty
	{
		public string name;
		public string typeID;
		public string[] propertyValues;
	}

	public enum UpdateActions { ADD, REPLACE, REMOVE }

	public class SDocumentPropertyUpdate
	{
		public string propertyTypeName;
		public string[] propertyValues;
		public UpdateActions updateAction;
	}

	public enum Relations { EQ, OR }

	public class SSearchCondition
	{
		public string propertyTypeName;
		public Relations relation;
		public string operation;
		public string[] propertyValueArray;
	}

	public class SInfoStore
	{
		public string guid;
		public string name;
	}

	public class SProtectionDomain
	{
		public string name;
	}

	public enum FulltextWordRelations { AND, OR }

	public enum AccessTypesEnum { WINDOWS_PUBLIC }

	public enum PropertyTypeEditEnum { REGULAR }

	public enum PropertyValueFormatterExt { NONE, STRING, DECIMAL, DATE, DATETIME, TIMESTAMP }

	public class SPropertyTypeExt
	{
		public string name;
		public string typeID;
		public bool isActive;
		public bool isSearchable;
		public bool isObsolete;
		public bool isSystemProperty;
		public PropertyValueFormatterExt editFormatter;
	}

	public class SAnnotationSpecifier
	{
		public bool Areas;
		public bool CoveringAreas;
		public bool Overlays;
		public bool Stamps;
		public bool StickyNotes;
		public bool Texts;
	}
}
