using System;
using System.IO;
using System.Xml;
using IxtaVik.Encryption;

namespace IxtaVik
{
	/// <summary>
	/// Encrypts an XML file in place with a key text (the client's backup owner): the file becomes
	/// an XML document EncryptedData holding the password encryption (EncryptionProvider) of the
	/// whole file as base64.
	/// </summary>
	public static class TzXMLEncryptor
	{
		private const string RootName = "EncryptedData";

		public static void Encrypt(string filePath, string key)
		{
			byte[] data = new EncryptionProvider().Encrypt(key, File.ReadAllBytes(filePath));
			using (XmlWriter writer = XmlWriter.Create(filePath))
			{
				writer.WriteStartElement(RootName);
				writer.WriteBase64(data, 0, data.Length);
				writer.WriteEndElement();
			}
		}

		/// <summary>A wrong key throws (CryptographicException).</summary>
		public static void Decrypt(string filePath, string key)
		{
			XmlDocument document = new XmlDocument { XmlResolver = null };
			document.Load(filePath);
			byte[] data = new EncryptionProvider().Decrypt(key, Convert.FromBase64String(document.DocumentElement.InnerText));
			File.WriteAllBytes(filePath, data);
		}

		/// <summary>The file was written by Encrypt (its root element is EncryptedData).</summary>
		public static bool IsEncrypted(string filePath)
		{
			try
			{
				using (XmlReader reader = XmlReader.Create(filePath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
					return reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == RootName;
			}
			catch (XmlException)
			{
				return false;
			}
		}
	}
}
