/*
 * Lets an EBICS item build its own XML element in a given document for a chosen protocol version.
 */
using System.Xml;

namespace LanviRa.EBICS
{
    public interface IEbicsXmlItem
    {
        XmlElement GenerateXMl(XmlDocument xmlDocument, EbicsVersion version);
    }
}
