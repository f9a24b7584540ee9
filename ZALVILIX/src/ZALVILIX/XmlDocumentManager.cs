using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ZALVILIX
{
	/// <summary>
	/// Base of every bank file manager: holds the document the manager reads or writes.
	/// </summary>
	public abstract class DocumentManager
	{
		protected DocumentManager(object document)
		{
			Document = document;
		}

		/// <summary>
		/// The managed document; dynamic, so the version-neutral managers reach the members of
		/// whichever schema version they were given.
		/// </summary>
		public dynamic Document { get; private set; }

		public virtual string GetID
		{
			get { return GetType().Name; }
		}

		public abstract string Serialize();
	}

	/// <summary>
	/// Base of the ISO 20022 XML managers. A document is either an XmlDocument (camt) or an
	/// instance of the XmlSerializer classes of its schema (pain).
	/// </summary>
	public abstract class XmlDocumentManager : DocumentManager
	{
		// Root namespace (or its start) -> manager; the manager's one-argument document
		// constructor says which document class the XML is read into.
		private static readonly Dictionary<string, Type> _managers = new Dictionary<string, Type>
		{
			{ pain_001_001_03.Document.Namespace, typeof(pain_001_001_03Manager) },
			{ pain_001_001_04.Document.Namespace, typeof(pain_001_001_04Manager) },
			{ pain_001_001_03_ch_02.Document.Namespace, typeof(pain_001_001_03_ch_02Manager) },
			{ pain_002_001_03.Document.Namespace, typeof(pain_002_001_03Manager) },
			{ pain_002_001_04.Document.Namespace, typeof(pain_002_001_04Manager) },
			{ pain_002_001_03_ch_02.Document.Namespace, typeof(pain_002_001_03_ch_02Manager) },
			{ pain_008_001_02_ch_01.Document.Namespace, typeof(pain_008_001_02_ch_01Manager) },
			{ pain_008_001_02_ch_02.Document.Namespace, typeof(pain_008_001_02_ch_02Manager) },
			{ pain_008_001_02_ch_03.Document.Namespace, typeof(pain_008_001_02_ch_03Manager) },
			{ pain_008_001_02_chsdd_02.Document.Namespace, typeof(pain_008_001_02_chsdd_02Manager) },
			{ "urn:iso:std:iso:20022:tech:xsd:camt.053.001.", typeof(camt_053_001Manager) },
			{ "urn:iso:std:iso:20022:tech:xsd:camt.054.001.", typeof(camt_054_001Manager) },
		};

		protected XmlDocumentManager(object document)
			: base(document)
		{
		}

		/// <summary>
		/// Creates the manager for an XML text by its root namespace. Text that is no XML, of no
		/// known format or not of its format's schema gives null.
		/// </summary>
		public static DocumentManager CreateXmlDocumentManger(string xml)
		{
			XmlDocument xmlDocument = new XmlDocument();
			try
			{
				xmlDocument.LoadXml(xml);
			}
			catch (XmlException)
			{
				return null;
			}
			string ns = xmlDocument.DocumentElement.NamespaceURI;
			Type managerType = _managers.Where(m => ns.StartsWith(m.Key, StringComparison.Ordinal)).Select(m => m.Value).FirstOrDefault();
			if (managerType == null)
				return null;
			ConstructorInfo constructor = managerType.GetConstructors().First(c => c.GetParameters().Length == 1 && !typeof(IParty).IsAssignableFrom(c.GetParameters()[0].ParameterType));
			Type documentType = constructor.GetParameters()[0].ParameterType;
			object document;
			try
			{
				document = documentType.IsInstanceOfType(xmlDocument) ? xmlDocument : GetSerializer(documentType).Deserialize(new XmlNodeReader(xmlDocument));
			}
			catch (InvalidOperationException)
			{
				// XML its schema does not take (e.g. an unknown status code), as the serializer reports it.
				return null;
			}
			return (DocumentManager)constructor.Invoke(new[] { document });
		}

		/// <summary>
		/// Writes the document as UTF-8 XML. The schema classes create all their nested objects, so
		/// elements left without text, attributes or children are dropped from the output.
		/// </summary>
		public override string Serialize()
		{
			XmlDocument xmlDocument = Document as XmlDocument;
			if (xmlDocument != null)
				return xmlDocument.OuterXml;

			XDocument xml = new XDocument();
			using (XmlWriter writer = xml.CreateWriter())
				GetSerializer(((object)Document).GetType()).Serialize(writer, (object)Document);
			xml.Root.Attributes().Where(a => a.Name.Namespace == XNamespace.Xmlns).Remove();
			foreach (XElement element in xml.Descendants().Reverse().ToList())
			{
				if (!element.HasElements && !element.HasAttributes && element.Value.Length == 0 && element.Parent != null)
					element.Remove();
			}
			xml.Declaration = new XDeclaration("1.0", "utf-8", null);
			using (MemoryStream stream = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
					xml.Save(writer);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		/// <summary>
		/// The message classes leave the XML namespace to their Document: it is given to the
		/// serializer as the namespace of every element.
		/// </summary>
		private static XmlSerializer GetSerializer(Type documentType)
		{
			return new XmlSerializer(documentType, documentType.GetCustomAttribute<XmlRootAttribute>().Namespace);
		}

		/// <summary>
		/// A new message id: "MSG", the time stamp and 16 hex digits (33 of the allowed 35
		/// characters).
		/// </summary>
		protected string GetMessageID()
		{
			return "MSG" + DateTime.Now.ToString("yyyyMMddHHmmss") + Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
		}

		/// <summary>
		/// A new item of the element type of a schema list; the caller adds it to the list.
		/// </summary>
		protected dynamic CreateListPropertyObject(object list)
		{
			return Activator.CreateInstance(list.GetType().GetGenericArguments()[0]);
		}

		/// <summary>
		/// Converts a model code into the schema enum that target is of, matching the XML names
		/// (XmlEnum or member name) without case. A null value leaves target as it is.
		/// </summary>
		protected dynamic GetEnumValue(object target, object value)
		{
			if (value == null)
				return target;
			string name = GetXmlName(value.GetType().GetField(value.ToString()));
			foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (string.Equals(GetXmlName(field), name, StringComparison.OrdinalIgnoreCase))
					return field.GetValue(null);
			}
			throw new ArgumentException(string.Format("{0} has no code {1}", target.GetType().Name, name));
		}

		/// <summary>
		/// The XML code of a model enum value (its XmlEnum name, else its member name).
		/// </summary>
		protected static string GetXmlName(object value)
		{
			return GetXmlName(value.GetType().GetField(value.ToString()));
		}

		private static string GetXmlName(FieldInfo field)
		{
			XmlEnumAttribute xmlEnum = field.GetCustomAttribute<XmlEnumAttribute>();
			return xmlEnum != null ? xmlEnum.Name : field.Name;
		}
	}
}
