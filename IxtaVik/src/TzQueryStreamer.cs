using System.IO;
using TelneZa.Network;

namespace IxtaVik
{
	/// <summary>
	/// Reads and writes TzQuery objects for the TelneZa NetClient, in TzQuery's wire format.
	/// </summary>
	public class TzQueryStreamer : IQueryStreamer<IQuery>
	{
		public void Read(IQuery query, Stream stream)
		{
			TzQuery tzQuery = (TzQuery)query;
			if (!tzQuery.Read(stream))
				throw tzQuery.exception;
		}

		public void Write(IQuery query, Stream stream)
		{
			TzQuery tzQuery = (TzQuery)query;
			if (!tzQuery.Send(stream))
				throw tzQuery.exception;
		}
	}
}
