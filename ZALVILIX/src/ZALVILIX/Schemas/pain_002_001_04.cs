// pain.002.001.04: the same message classes as pain.002.001.03 in its own XML namespace.
using System.Xml.Serialization;

namespace ZALVILIX.pain_002_001_04
{
	[XmlRoot("Document", Namespace = Namespace, IsNullable = false)]
	public class Document : pain_002_001_03.Message
	{
		public const string Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.002.001.04";
	}
}
