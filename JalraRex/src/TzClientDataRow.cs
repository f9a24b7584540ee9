using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// The row of the session's client (Client table); empty while no client is chosen.
	/// </summary>
	public class TzClientDataRow : TzDataRow
	{
		public TzClientDataRow() : base(TzTable.Client)
		{
		}
	}
}
