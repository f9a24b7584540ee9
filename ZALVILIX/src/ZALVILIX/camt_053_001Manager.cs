using System.Collections.Generic;
using System.Xml;
using ZALVILIX.camt;

namespace ZALVILIX.camt_053_001
{
	public class Statement : BLevelItem
	{
	}
}

namespace ZALVILIX
{
	/// <summary>
	/// Reads a camt.053 bank statement (any version) into its statements and entries.
	/// </summary>
	public class camt_053_001Manager : camtManager<camt_053_001.Statement>
	{
		public camt_053_001Manager(XmlDocument document)
			: base(document)
		{
		}

		protected override string RootName { get { return "BkToCstmrStmt"; } }
		protected override string BLevelName { get { return "Stmt"; } }
		protected override string ReportTypeName { get { return "camt.053"; } }

		public List<camt_053_001.Statement> Statements { get { return BLevelItems; } }
	}
}
