using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxtaVik
{
	/// <summary>
	/// The ORDER BY part of a select built by TzDBManager: fields in order, each ascending unless
	/// said otherwise.
	/// </summary>
	public class TzOrder
	{
		private readonly List<KeyValuePair<Enum, SortOrder>> items = new List<KeyValuePair<Enum, SortOrder>>();

		public TzOrder()
		{
		}

		public TzOrder(Enum field, SortOrder sortOrder = SortOrder.Ascending)
		{
			Add(field, sortOrder);
		}

		public IList<KeyValuePair<Enum, SortOrder>> Items { get { return items; } }

		public int Count { get { return items.Count; } }

		public void Add(Enum field, SortOrder sortOrder = SortOrder.Ascending)
		{
			items.Add(new KeyValuePair<Enum, SortOrder>(field, sortOrder));
		}

		public void Reset()
		{
			items.Clear();
		}
	}
}
