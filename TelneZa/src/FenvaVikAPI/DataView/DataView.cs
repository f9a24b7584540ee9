using System.Collections.Generic;

namespace FenvaVikAPI.DataView
{
	public enum FilterOperation
	{
		Equals,
		NotEquals,
		GreaterThan,
		GreaterThanOrEquals,
		LessThan,
		LessThanOrEquals
	}

	public class SelectField
	{
		public string Name { get; set; }
		public string Type { get; set; }
	}

	public class OrderField
	{
		public string Name { get; set; }
		public bool IsAscending { get; set; }
	}

	public class FilterField
	{
		public string Name { get; set; }
		public object Value { get; set; }
		public FilterOperation Operation { get; set; }
	}

	/// <summary>
	/// A page of a server list of T rows: which columns, which filters, which order, and from where.
	/// </summary>
	public abstract class DataViewManager<T>
	{
		public List<SelectField> SelectFields { get; set; } = new List<SelectField>();
		public List<FilterField> FilterFields { get; set; } = new List<FilterField>();
		public List<OrderField> OrderFields { get; set; } = new List<OrderField>();
		public int StartIndex { get; set; }
		public int TopValue { get; set; }
		public int ItemsCount { get; set; }
	}

	public class PostingsDataViewManagerBase<T> : DataViewManager<T>
	{
	}

	public class PostingsDataViewManager : PostingsDataViewManagerBase<IxtaVik.TzDataRow>
	{
	}

	public class ReceivablesDataViewManagerBase<T> : DataViewManager<T>
	{
	}

	public class PayablesDataViewManagerBase<T> : DataViewManager<T>
	{
	}
}
