using System.Collections.Generic;

namespace FenvaVikAPI
{
	/// <summary>Data the server answered, as rows of one kind.</summary>
	public interface IData
	{
	}

	/// <summary>A list of entity rows, as the manager loads and sends them.</summary>
	public class DataRowList<T> : List<T>, IData
	{
	}
}
