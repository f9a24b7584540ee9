/*
 * Holds receivables reports whose GetDataMember reports success without loading any data member.
 */
using TelbeNix;
using IxtaVik;

namespace JalraRex
{
	internal abstract class TzReceivablesBaseReport : TzReportBase
	{
		#region Constructor
		internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
		{
			return base.CreateFilter(TZ_CI);
		}

		internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
		{
			return TzCommandError.None;
		}

		#endregion
	}
}
