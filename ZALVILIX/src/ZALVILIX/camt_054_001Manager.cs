using System.Collections.Generic;
using System.Xml;
using ZALVILIX.camt;

namespace ZALVILIX.camt_054_001
{
	public class Notification : BLevelItem
	{
	}
}

namespace ZALVILIX
{
	/// <summary>
	/// Reads a camt.054 debit/credit notification (any version) into its notifications and entries.
	/// </summary>
	public class camt_054_001Manager : camtManager<camt_054_001.Notification>
	{
		public camt_054_001Manager(XmlDocument document)
			: base(document)
		{
		}

		protected override string RootName { get { return "BkToCstmrDbtCdtNtfctn"; } }
		protected override string BLevelName { get { return "Ntfctn"; } }
		protected override string ReportTypeName { get { return "camt.054"; } }

		public List<camt_054_001.Notification> Notifications { get { return BLevelItems; } }
	}
}
