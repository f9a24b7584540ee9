/*
 * Two serializer attributes turn key properties into single strings and back. A public key is
 * stored as the XML that EbicsPubKey writes; any other key is stored as KeyProvider XML encoded as
 * UTF-8 and then Base64.
 */
using System;
using System.Text;
using System.Xml;
using LanviRa.EBICS.Keys;

namespace LanviRa.EBICS
{
    public class EbicsPubKeyCustomSerializer : CustomSerializerAttribute
    {
        public override string Serialize(object value)
        {
            // A null key becomes an empty string, and Deserialize turns a blank string back into
            // null.
            if (value == null) return string.Empty;
            EbicsPubKey pubKey = value as EbicsPubKey;

            XmlDocument xmlDocument = new XmlDocument();
            // The XML is always written in the H004 form, whatever version the settings hold, and
            // includes X.509 data when the key wraps a certificate.
            var xmlElement = pubKey.GeratePublicKeyXML(xmlDocument, EbicsVersion.H004, true);
            xmlDocument.AppendChild(xmlElement);
            return xmlDocument.InnerXml;
        }

        public override object Deserialize(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            EbicsPubKey pubKey = new EbicsPubKey();

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(value);
            pubKey.ParsePublicKeyXML(xmlDocument.DocumentElement);
            return pubKey;
        }
    }

    public class EbicsKeyCustomSerializer : CustomSerializerAttribute
    {
        public override string Serialize(object value)
        {
            if (value == null) return string.Empty;
            IKey key = value as IKey;
            KeyProvider provider = new KeyProvider();
            string xml = provider.KeyToXml(key);
            // Base64 turns the XML into a single string with no markup or line breaks.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));
        }

        public override object Deserialize(string value)
        {
            string xmlStr = Encoding.UTF8.GetString(Convert.FromBase64String(value));
            KeyProvider provider = new KeyProvider();
            return provider.KeyFromXml(xmlStr);
        }
    }

}
