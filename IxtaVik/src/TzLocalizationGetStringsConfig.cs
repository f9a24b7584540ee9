using System;

namespace IxtaVik
{
	/// <summary>The filters of the localization strings a client asks for (table Settings, one column each).</summary>
	public class TzLocalizationGetStringsConfig
	{
		/// <summary>Only the texts still to translate (empty, or as in the original language).</summary>
		public bool localizeFilter;
		/// <summary>Only the texts edited since dateCreation.</summary>
		public bool dateFilter;
		public DateTime dateCreation = DateTime.Today;
	}
}
