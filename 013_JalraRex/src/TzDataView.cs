using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// The data view a session works in (TzNetClient.CurrentView).
	/// </summary>
	public class TzDataView
	{
		public TzDataViewEnum DataViewEnum { get; set; }
	}
}
