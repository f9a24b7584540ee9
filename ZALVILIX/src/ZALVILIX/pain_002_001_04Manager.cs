using System.Numerics;
using ZALVILIX.pain_002_001_04;

namespace ZALVILIX
{
	/// <summary>
	/// Verwaltung von Zahlungsverkehrsformaten vom Typ pain.002.001.04
	/// </summary>
	public class pain_002_001_04Manager 
		: pain_002_001Manager
	{
		/// <summary>
		/// Erzeugt einen neuen Manager für Zahlungsverkehrsformate pain.002.001.04
		/// </summary>
		/// <param name="document">Das zu verwaltende XML Dokument.</param>
		public pain_002_001_04Manager(Document document)
			:base(document)
		{
		}
	}
}
