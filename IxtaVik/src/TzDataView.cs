using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace IxtaVik
{
	/// <summary>
	/// One column of a data view: the filter field it shows (TzItem) with its select, order and
	/// criteria settings, read from the attributes of the view enum member and changed by the user.
	/// </summary>
	public class TzDataViewItem
	{
		public TzDataViewItem(Enum field)
		{
			Field = field;
			TzItemAttribute item = TzAttributProvider.GetAttribute<TzItemAttribute>(field);
			Item = item == null ? null : item.Field;
			ResetSelect();
			ResetOrder();
			ResetCriteria();
		}

		/// <summary>The member of the view enum (stored as itemFID).</summary>
		public Enum Field { get; private set; }

		/// <summary>The filter field the column shows, or null.</summary>
		public Enum Item { get; private set; }

		public TzSelectFieldAttribute SelectField { get; private set; }

		public TzOrderFieldAttribute OrderField { get; private set; }

		public TzCriteriaFieldAttribute CriteriaField { get; private set; }

		internal int ItemFID { get { return Convert.ToInt32(Field); } }

		internal void ResetSelect()
		{
			SelectField = TzAttributProvider.GetAttribute<TzSelectFieldAttribute>(Field);
			if (SelectField == null) return;
			SelectField.IsVisible = SelectField.Selected && SelectField.Position >= 0 || SelectField.Fixed;
			SelectField.FieldOrder = SelectField.Position;
			SelectField.DataRow = NewRow(TzTable.SelectField, TzSelectFieldFilter.ItemFID);
		}

		internal void ResetOrder()
		{
			OrderField = TzAttributProvider.GetAttribute<TzOrderFieldAttribute>(Field);
			if (OrderField == null) return;
			OrderField.IsASC = OrderField.Ascending;
			OrderField.IsOrdered = OrderField.Ordered;
			OrderField.DataRow = NewRow(TzTable.OrderField, TzOrderFieldFilter.ItemFID);
		}

		internal void ResetCriteria()
		{
			CriteriaField = TzAttributProvider.GetAttribute<TzCriteriaFieldAttribute>(Field);
			if (CriteriaField == null) return;
			CriteriaField.DataRow = NewRow(TzTable.CriteriaField, TzCriteriaFieldFilter.ItemFID);
		}

		private TzDataRow NewRow(TzTable table, Enum itemFID)
		{
			TzDataRow row = new TzDataRow(table);
			row[itemFID].Value = ItemFID;
			return row;
		}

		/// <summary>The user's choice (select/order/criteria row) into the row stored for it.</summary>
		internal void UpdateRows()
		{
			if (SelectField != null)
			{
				SelectField.DataRow[TzSelectFieldFilter.IsVisible].Value = SelectField.IsVisible;
				SelectField.DataRow[TzSelectFieldFilter.FieldOrder].Value = SelectField.FieldOrder;
			}
			if (OrderField != null)
			{
				OrderField.DataRow[TzOrderFieldFilter.IsASC].Value = OrderField.IsASC;
				OrderField.DataRow[TzOrderFieldFilter.IsOrdered].Value = OrderField.IsOrdered;
			}
			if (CriteriaField != null)
			{
				CriteriaField.DataRow[TzCriteriaFieldFilter.SingleValue].Value = ToText(CriteriaField.SingleValue);
				CriteriaField.DataRow[TzCriteriaFieldFilter.FirstValue].Value = ToText(CriteriaField.FirstValue);
				CriteriaField.DataRow[TzCriteriaFieldFilter.LastValue].Value = ToText(CriteriaField.LastValue);
			}
		}

		internal static object ToText(object value)
		{
			if (value == null) return DBNull.Value;
			if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
			return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		internal bool HasCriteria
		{
			get
			{
				return Item != null && CriteriaField != null && CriteriaField.Enabled
					&& (CriteriaField.SingleValue != null || CriteriaField.FirstValue != null || CriteriaField.LastValue != null);
			}
		}
	}

	/// <summary>
	/// A data view: a named select over the table of its view enum's columns, with the columns the
	/// user shows (select fields), the order (order fields) and the filter (criteria fields). The
	/// server keeps it per session, stores it per user and client, fills a TzDBManager from it and
	/// sends it with the data to the client.
	/// </summary>
	public class TzDataView : IEnumerable<TzDataViewItem>
	{
		private readonly List<TzDataViewItem> items = new List<TzDataViewItem>();
		private readonly List<TzDataViewItem> orderSequence = new List<TzDataViewItem>();
		private int startIndex, itemsCount;
		private Enum immediateField;

		/// <summary>A view of that type with its columns' default settings.</summary>
		public TzDataView(TzDataViewEnum dataViewEnum)
		{
			DataViewEnum = dataViewEnum;
			TzDataViewTypeAttribute type = TzAttributProvider.GetAttribute<TzDataViewTypeAttribute>(dataViewEnum);
			Type viewEnumType = type == null ? null : type.ViewType;
			if (viewEnumType != null)
				foreach (Enum field in TzAttributProvider.GetEnums(viewEnumType))
					items.Add(new TzDataViewItem(field));
			foreach (TzDataViewItem item in items)
			{
				TzSetupTableAttribute setup = item.Item == null ? null : TzAttributProvider.GetSetupTable(item.Item.GetType());
				if (setup != null && !setup.Foreign)
				{
					Table = setup.Table;
					break;
				}
			}
			ResetView();
			ResetOder();
			ViewsTable = new TzDataTable(TzTable.DataView);
			SelectedItems = new DataTable("SelectedItems");
			SelectedItems.Columns.Add("itemNum", typeof(int));
			LastEntriesTable = new DataTable("LastEntries");
			ReportsTable = new DataTable("DataViewReports");
			ReportTypes = new TzReportType[0];
			RowsCount = -1;
			ReportBodyFID = -1;
			Mode = TzDataViewMode.Data;
		}

		#region Properties

		public TzDataViewEnum DataViewEnum { get; private set; }
		public TzTable Table { get; private set; }
		public Guid ID { get; set; }
		public Guid DefaultID { get; set; }
		public TzDataViewState State { get; set; }
		public TzDataViewMode Mode { get; set; }
		public TzDVActionEnum Action { get; set; }
		public string Name { get; set; }
		public string Comment { get; set; }
		public bool Default { get; set; }
		public int UserFID { get; set; }
		public int ClientFID { get; set; }
		public int TopValue { get; set; }
		public bool UseImmediate { get; set; }
		public bool WithSchema { get; set; }
		public bool Hold { get; set; }
		public bool TempFilter { get; set; }
		public int RowsCount { get; set; }
		public int ReportBodyFID { get; set; }
		public TzReportType[] ReportTypes { get; set; }
		public bool VirtualModeOn { get; set; }
		public bool IsNotVirtualrequest { get; set; }

		/// <summary>The stored views of this type for the user (rows of TzTable.DataView).</summary>
		public TzDataTable ViewsTable { get; private set; }
		public DataTable ReportsTable { get; private set; }
		/// <summary>Rows the client marked (column itemNum: the row's number in the shown range).</summary>
		public DataTable SelectedItems { get; private set; }
		public DataTable LastEntriesTable { get; private set; }

		public bool TopSelectionMode { get { return TopValue > 0; } }
		public bool IsLastEntriesMode { get { return LastEntriesTable.Rows.Count > 0; } }

		/// <summary>The field whose criterion is applied when the work table is filled (UseImmediate).</summary>
		public Enum ImmediateCriteriaField { get { return UseImmediate ? immediateField : null; } }

		/// <summary>The column of a view enum member, or null.</summary>
		public TzDataViewItem this[Enum field]
		{
			get { return items.FirstOrDefault(i => i.Field.Equals(field)); }
		}

		private TzDataViewItem ByFID(int itemFID)
		{
			return items.FirstOrDefault(i => i.ItemFID == itemFID);
		}

		public IEnumerator<TzDataViewItem> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		#endregion

		#region Reset

		public void ResetView()
		{
			ID = Guid.Empty;
			State = TzDataViewState.Default;
			Name = string.Empty;
			Comment = string.Empty;
			TopValue = 0;
			Default = false;
			UseImmediate = false;
			RowsCount = -1;
		}

		public void ResetItems()
		{
			ResetSelect();
			ResetOder();
			ResetCriteria();
		}

		public void ResetSelect()
		{
			items.ForEach(i => i.ResetSelect());
		}

		public void ResetOder()
		{
			items.ForEach(i => i.ResetOrder());
			orderSequence.Clear();
			orderSequence.AddRange(items.Where(i => i.OrderField != null && i.OrderField.IsOrdered));
		}

		public void ResetCriteria()
		{
			items.ForEach(i => i.ResetCriteria());
		}

		#endregion

		#region From the client and the database

		private static bool Has(DataTable dt, string column)
		{
			return dt != null && dt.Rows.Count > 0 && dt.Columns.Contains(column) && dt.Rows[0][column] != DBNull.Value;
		}

		/// <summary>
		/// The view header from a DataView row (client or database), the request details from
		/// DataViewInfo, and the last entries and marked rows; true when the header changed.
		/// </summary>
		public bool RefreshDataView(DataTable dataView, DataTable info, DataTable lastEntries, DataTable selectedItems)
		{
			bool changed = false;
			if (dataView != null && dataView.Rows.Count > 0)
			{
				DataRow row = dataView.Rows[0];
				if (Has(dataView, "dataViewID")) ID = (Guid)row["dataViewID"];
				if (Has(dataView, "name")) { changed |= Name != (string)row["name"]; Name = (string)row["name"]; }
				if (Has(dataView, "topValue")) { changed |= TopValue != Convert.ToInt32(row["topValue"]); TopValue = Convert.ToInt32(row["topValue"]); }
				if (Has(dataView, "comment")) { changed |= Comment != (string)row["comment"]; Comment = (string)row["comment"]; }
				if (Has(dataView, "isDefault")) { changed |= Default != (bool)row["isDefault"]; Default = (bool)row["isDefault"]; }
				if (Has(dataView, "state")) { changed |= State != (TzDataViewState)Convert.ToInt32(row["state"]); State = (TzDataViewState)Convert.ToInt32(row["state"]); }
				if (Has(dataView, "useImmediate")) { changed |= UseImmediate != (bool)row["useImmediate"]; UseImmediate = (bool)row["useImmediate"]; }
			}
			if (info != null && info.Rows.Count > 0)
			{
				DataRow row = info.Rows[0];
				if (Has(info, "action")) Action = (TzDVActionEnum)Convert.ToInt32(row["action"]);
				if (Has(info, "mode")) Mode = (TzDataViewMode)Convert.ToInt32(row["mode"]);
				if (Has(info, "defaultID")) DefaultID = (Guid)row["defaultID"];
				if (Has(info, "withSchema")) WithSchema = (bool)row["withSchema"];
				if (Has(info, "hold")) Hold = (bool)row["hold"];
				if (Has(info, "tempFilter")) TempFilter = (bool)row["tempFilter"];
				if (Has(info, "virtualMode")) VirtualModeOn = (bool)row["virtualMode"];
				if (Has(info, "notVirtual")) IsNotVirtualrequest = (bool)row["notVirtual"];
				if (Has(info, "startIndex")) startIndex = Convert.ToInt32(row["startIndex"]);
				if (Has(info, "itemsCount")) itemsCount = Convert.ToInt32(row["itemsCount"]);
				if (Has(info, "immediateItemFID"))
				{
					TzDataViewItem item = ByFID(Convert.ToInt32(row["immediateItemFID"]));
					immediateField = item == null ? null : item.Item;
				}
			}
			LastEntriesTable = lastEntries == null ? new DataTable("LastEntries") : lastEntries.Copy();
			SelectedItems.Rows.Clear();
			if (selectedItems != null && selectedItems.Columns.Contains("itemNum"))
				foreach (DataRow row in selectedItems.Rows)
					SelectedItems.Rows.Add(row["itemNum"]);
			return changed;
		}

		/// <summary>The stored select, order and criteria rows of the view (each may be null).</summary>
		public void RefreshFromTables(DataTable selectField, DataTable orderField, DataTable criteriaField)
		{
			if (selectField != null && selectField.Rows.Count > 0) RefreshSelectFiled(selectField);
			if (orderField != null) RefreshOrderFiled(orderField);
			if (criteriaField != null) RefreshCriteriaFiled(criteriaField);
		}

		/// <summary>Shown columns and their places (itemFID, isVisible, fieldOrder); true when changed.</summary>
		public bool RefreshSelectFiled(DataTable selectField)
		{
			bool changed = false;
			foreach (DataRow row in selectField.Rows)
			{
				TzDataViewItem item = ByFID(Convert.ToInt32(row["itemFID"]));
				if (item == null || item.SelectField == null) continue;
				bool visible = (bool)row["isVisible"] || item.SelectField.Fixed;
				int order = Convert.ToInt32(row["fieldOrder"]);
				changed |= item.SelectField.IsVisible != visible || item.SelectField.FieldOrder != order;
				item.SelectField.IsVisible = visible;
				item.SelectField.FieldOrder = order;
			}
			return changed;
		}

		/// <summary>The order columns in the rows' order (itemFID, isASC, isOrdered); true when changed.</summary>
		public bool RefreshOrderFiled(DataTable orderField)
		{
			List<TzDataViewItem> before = new List<TzDataViewItem>(orderSequence);
			bool changed = false;
			orderSequence.Clear();
			foreach (TzDataViewItem item in items.Where(i => i.OrderField != null))
				item.OrderField.IsOrdered = false;
			foreach (DataRow row in orderField.Rows)
			{
				TzDataViewItem item = ByFID(Convert.ToInt32(row["itemFID"]));
				if (item == null || item.OrderField == null) continue;
				changed |= item.OrderField.IsASC != (bool)row["isASC"];
				item.OrderField.IsASC = (bool)row["isASC"];
				item.OrderField.IsOrdered = (bool)row["isOrdered"];
				if (item.OrderField.IsOrdered) orderSequence.Add(item);
			}
			return changed || !before.SequenceEqual(orderSequence);
		}

		/// <summary>
		/// The filter values (itemFID, singleValue, firstValue, lastValue as text; empty: none);
		/// columns without a row are not filtered. True when a value changed.
		/// </summary>
		public bool RefreshCriteriaFiled(DataTable criteriaField)
		{
			bool changed = false;
			HashSet<TzDataViewItem> given = new HashSet<TzDataViewItem>();
			foreach (DataRow row in criteriaField.Rows)
			{
				TzDataViewItem item = ByFID(Convert.ToInt32(row["itemFID"]));
				if (item == null || item.CriteriaField == null) continue;
				given.Add(item);
				changed |= Set(item, "SingleValue", row["singleValue"]);
				changed |= Set(item, "FirstValue", row["firstValue"]);
				changed |= Set(item, "LastValue", row["lastValue"]);
			}
			foreach (TzDataViewItem item in items.Where(i => i.CriteriaField != null && !given.Contains(i)))
				changed |= Set(item, "SingleValue", null) | Set(item, "FirstValue", null) | Set(item, "LastValue", null);
			return changed;
		}

		/// <summary>
		/// A criteria value from its text: typed as the column (what does not parse, such as a date
		/// placeholder, stays text until SetCriteriaField); true when it changed.
		/// </summary>
		private static bool Set(TzDataViewItem item, string property, object value)
		{
			object typed = value == null || value == DBNull.Value || (string)value == string.Empty ? null : value;
			if (typed != null && item.Item != null)
			{
				try
				{
					typed = Parse(item.Item, typed, null);
				}
				catch (FormatException)
				{
				}
			}
			var prop = typeof(TzCriteriaFieldAttribute).GetProperty(property);
			object old = prop.GetValue(item.CriteriaField, null);
			prop.SetValue(item.CriteriaField, typed, null);
			return !Equals(old, typed);
		}

		public void SetViewsTable(DataTable views)
		{
			ViewsTable = new TzDataTable(TzTable.DataView, views);
		}

		public void SetReportsTable(DataTable reports)
		{
			ReportsTable = reports;
		}

		/// <summary>The range of rows the client asks for (0-based first and last+1).</summary>
		public void GetSelectIndexes(out int min, out int max)
		{
			min = startIndex;
			max = startIndex + itemsCount;
		}

		#endregion

		#region Into the select

		public void SetSelectField(TzFilter selFlt, TzFilter frnFlt)
		{
			SetSelectField(selFlt, frnFlt, false);
		}

		/// <summary>
		/// The columns of the view become the select (own columns in selFlt, looked-up ones in
		/// frnFlt) in their shown order; with onlyVisible only the shown and fixed ones.
		/// </summary>
		public void SetSelectField(TzFilter selFlt, TzFilter frnFlt, bool onlyVisible)
		{
			TzTableInfo info = TzTableProvider.Instance[Table];
			selFlt.Clear();
			frnFlt.Clear();
			foreach (TzDataViewItem item in items.Where(i => i.Item != null && i.SelectField != null && (!onlyVisible || i.SelectField.IsVisible))
				.OrderBy(i => i.SelectField.FieldOrder < 0 ? int.MaxValue : i.SelectField.FieldOrder))
			{
				if (info != null && item.Item.GetType() == info.FilterType)
					selFlt.Add(item.Item);
				else
					frnFlt.Add(item.Item);
			}
		}

		/// <summary>
		/// The filter of the view as conditions: a single value compares equal (a text criterion
		/// with Like matches a part), first and last values bound a range. Date placeholders are
		/// read against the period from start to end. A value that does not parse throws
		/// FormatException.
		/// </summary>
		public void SetCriteriaField(TzCriteria criteria, DateTime start, DateTime end)
		{
			TzDateTimeJockerManager jokers = new TzDateTimeJockerManager(start, end);
			foreach (TzDataViewItem item in items.Where(i => i.HasCriteria))
			{
				TzCriteriaFieldAttribute c = item.CriteriaField;
				TzTextCriteriaAttribute text = c as TzTextCriteriaAttribute;
				if (c.SingleValue != null)
				{
					if (text != null && text.Like)
						criteria.Add(item.Item, TzSQLOperator.Like, "%" + c.SingleValue + "%", true);
					else
						criteria.Add(item.Item, TzSQLOperator.Equal, Parse(item.Item, c.SingleValue, jokers), true);
				}
				if (c.FirstValue != null)
					criteria.Add(item.Item, TzSQLOperator.GreaterEqual, Parse(item.Item, c.FirstValue, jokers), true);
				if (c.LastValue != null)
					criteria.Add(item.Item, TzSQLOperator.LessEqual, Parse(item.Item, c.LastValue, jokers), true);
			}
		}

		private static object Parse(Enum field, object value, TzDateTimeJockerManager jokers)
		{
			string s = value as string;
			if (s == null) return value;
			Type type = TzField.Get(field).Type;
			System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
			DateTime date;
			if (type == typeof(DateTime))
				return jokers != null && jokers.GetDate(s, out date) ? date : DateTime.Parse(s, inv);
			if (type == typeof(Guid))
				return new Guid(s);
			if (type == typeof(bool))
				return s == "1" || bool.Parse(s);
			return Convert.ChangeType(s, type, inv);
		}

		/// <summary>The order columns in the user's order, each followed by its tie-breakers.</summary>
		public void SetOrderField(TzOrder order)
		{
			foreach (TzDataViewItem item in orderSequence.Where(i => i.Item != null))
			{
				SortOrder sort = item.OrderField.IsASC ? SortOrder.Ascending : SortOrder.Descending;
				order.Add(item.Item, sort);
				foreach (Enum then in item.OrderField.Then)
				{
					TzDataViewItem next = this[then];
					if (next != null && next.Item != null)
						order.Add(next.Item, sort);
				}
			}
		}

		#endregion

		#region To the client and the database

		/// <summary>The header row of the view as stored in TzTable.DataView.</summary>
		public TzDataRow GetDataRow()
		{
			TzDataRow row = CreateRow(State);
			row[TzDataViewFilter.ID].Value = ID;
			row[TzDataViewFilter.Name].Value = Name ?? string.Empty;
			row[TzDataViewFilter.Comment].Value = Comment ?? string.Empty;
			row[TzDataViewFilter.TopValue].Value = TopValue;
			row[TzDataViewFilter.IsDefault].Value = Default;
			row[TzDataViewFilter.UseImmediate].Value = UseImmediate;
			row[TzDataViewFilter.DataViewEnumFID].Value = (int)DataViewEnum;
			row[TzDataViewFilter.UserFID].Value = UserFID;
			row[TzDataViewFilter.ClientFID].Value = ClientFID;
			foreach (TzDataViewItem item in items)
				item.UpdateRows();
			return row;
		}

		/// <summary>A row of the views list for a built-in view (Default, Main, Static).</summary>
		public static TzDataRow CreateRow(TzDataViewState state)
		{
			TzDataRow row = new TzDataRow(TzTable.DataView);
			row[TzDataViewFilter.State].Value = (int)state;
			row[TzDataViewFilter.Name].Value = state.ToString();
			return row;
		}

		/// <summary>
		/// The view for the client: its header (DataView), columns (SelectField, OrderField,
		/// CriteriaField), the stored views (DataViewList), the reports and the row count
		/// (DataViewInfo).
		/// </summary>
		public void PrepareDataSet(DataSet ds)
		{
			Replace(ds, Export(GetDataRow(), "DataView"));
			DataTable select = new DataTable("SelectField");
			select.Columns.Add("itemFID", typeof(int));
			select.Columns.Add("isVisible", typeof(bool));
			select.Columns.Add("fieldOrder", typeof(int));
			select.Columns.Add("isFixed", typeof(bool));
			DataTable order = new DataTable("OrderField");
			order.Columns.Add("itemFID", typeof(int));
			order.Columns.Add("isASC", typeof(bool));
			order.Columns.Add("isOrdered", typeof(bool));
			DataTable crit = new DataTable("CriteriaField");
			crit.Columns.Add("itemFID", typeof(int));
			crit.Columns.Add("singleValue", typeof(string));
			crit.Columns.Add("firstValue", typeof(string));
			crit.Columns.Add("lastValue", typeof(string));
			foreach (TzDataViewItem item in items)
			{
				if (item.SelectField != null)
					select.Rows.Add(item.ItemFID, item.SelectField.IsVisible, item.SelectField.FieldOrder, item.SelectField.Fixed);
				if (item.OrderField != null)
					order.Rows.Add(item.ItemFID, item.OrderField.IsASC, item.OrderField.IsOrdered);
				if (item.CriteriaField != null)
					crit.Rows.Add(item.ItemFID, TzDataViewItem.ToText(item.CriteriaField.SingleValue), TzDataViewItem.ToText(item.CriteriaField.FirstValue), TzDataViewItem.ToText(item.CriteriaField.LastValue));
			}
			Replace(ds, select);
			Replace(ds, order);
			Replace(ds, crit);
			DataTable views = CreateRow(State).Row.Table.Clone();
			views.TableName = "DataViewList";
			foreach (TzDataRow view in ViewsTable.Rows)
			{
				DataRow row = views.NewRow();
				foreach (DataColumn column in views.Columns)
					if (view.Row.Table.Columns.Contains(column.ColumnName))
						row[column.ColumnName] = view.Row[column.ColumnName];
				views.Rows.Add(row);
			}
			Replace(ds, views);
			DataTable reports = ReportsTable.Copy();
			reports.TableName = "DataViewReports";
			Replace(ds, reports);
			MergeInfo(ds);
		}

		/// <summary>The row count and mode of the view into the DataViewInfo table of ds.</summary>
		public void MergeInfo(DataSet ds)
		{
			DataTable info = new DataTable("DataViewInfo");
			info.Columns.Add("rowsCount", typeof(int));
			info.Columns.Add("mode", typeof(int));
			info.Columns.Add("reportBodyFID", typeof(int));
			info.Rows.Add(RowsCount, (int)Mode, ReportBodyFID);
			Replace(ds, info);
		}

		private static DataTable Export(TzDataRow row, string name)
		{
			DataTable dt = row.Row.Table.Clone();
			dt.TableName = name;
			dt.ImportRow(row.Row);
			return dt;
		}

		private static void Replace(DataSet ds, DataTable dt)
		{
			if (ds.Tables.Contains(dt.TableName))
				ds.Tables.Remove(dt.TableName);
			ds.Tables.Add(dt);
		}

		#endregion
	}
}
