// pain.002.001.03.ch.02: the same message classes as pain.002.001.03 in its own XML namespace.
using System.Xml.Serialization;

namespace ZALVILIX.pain_002_001_03_ch_02
{
	[XmlRoot("Document", Namespace = Namespace, IsNullable = false)]
	public class Document : pain_002_001_03.Message
	{
		public const string Namespace = "http://www.six-interbank-clearing.com/de/pain.002.001.03.ch.02.xsd";
	}
}
