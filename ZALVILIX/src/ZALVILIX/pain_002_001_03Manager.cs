using System.Numerics;
using ZALVILIX.pain_002_001_03;

namespace ZALVILIX
{
	/// <summary>
	/// Verwaltung von Zahlungsverkehrsformaten vom Typ pain.002.001.03
	/// </summary>
	public class pain_002_001_03Manager 
		: pain_002_001Manager
	{
		/// <summary>
		/// Erzeugt einen neuen Manager für Zahlungsverkehrsformate pain.002.001.03
		/// </summary>
		/// <param name="document">Das zu verwaltende XML Dokument.</param>
		public pain_002_001_03Manager(Document document)
			:base(document)
		{
		}
	}
}
