// Stand-in for Microsoft.Office.Interop.Excel, Excel's object model: only the members the add-in uses.
// A plain in-memory workbook model: workbooks of worksheets whose cells hold values, formulas and
// formats. Formulas are kept as text; as Excel's recalculation would, a formula that calls one of the
// add-in's registered worksheet functions on cells has that function's value (Worksheet.ValueOf),
// other formulas are not calculated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ExcelDna.Integration;

namespace Microsoft.Office.Interop.Excel
{
	public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }

	public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152, xlHAlignGeneral = 1 }

	public enum XlAutoFilterOperator { xlAnd = 1, xlOr = 2 }

	public class Application
	{
		public Workbooks Workbooks { get; }
		public bool ScreenUpdating { get; set; } = true;
		public bool EnableEvents { get; set; } = true;
		public Workbook ActiveWorkbook { get { return Workbooks.Count == 0 ? null : Workbooks.Active; } }
		public Sheets Worksheets { get { return ActiveWorkbook == null ? null : ActiveWorkbook.Sheets; } }

		public Application()
		{
			Workbooks = new Workbooks(this);
		}
	}

	public class Workbooks : IEnumerable
	{
		private readonly List<Workbook> items = new List<Workbook>();
		internal Workbook Active;

		internal Workbooks(Application app)
		{
		}

		public int Count { get { return items.Count; } }

		/// <summary>A new workbook with one sheet; it becomes the active one.</summary>
		public Workbook Add(object template = null)
		{
			Workbook wb = new Workbook(this);
			wb.Sheets.Add();
			items.Add(wb);
			Active = wb;
			return wb;
		}

		internal void Remove(Workbook wb)
		{
			items.Remove(wb);
			if (Active == wb)
				Active = items.LastOrDefault();
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	public class Workbook
	{
		private readonly Workbooks owner;
		public Sheets Sheets { get; }

		internal Workbook(Workbooks owner)
		{
			this.owner = owner;
			Sheets = new Sheets(this);
		}

		public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
		{
			owner.Remove(this);
		}
	}

	public class Sheets : IEnumerable
	{
		internal readonly List<Worksheet> Items = new List<Worksheet>();
		private readonly Workbook workbook;
		private int created;

		internal Sheets(Workbook workbook)
		{
			this.workbook = workbook;
		}

		public int Count { get { return Items.Count; } }

		/// <summary>The sheet at a 1-based index or of a name.</summary>
		public object this[object index]
		{
			get { return index is string ? Items.First(s => s.Name == (string)index) : Items[Convert.ToInt32(index) - 1]; }
		}

		/// <summary>A new sheet, put first (before the others, as Excel puts it before the active one).</summary>
		public object Add(object Before = null, object After = null, object Count = null, object Type = null)
		{
			string name;
			do
				name = "Sheet" + ++created;
			while (Items.Any(s => s.Name == name));
			Worksheet sheet = new Worksheet(this, name);
			Items.Insert(0, sheet);
			return sheet;
		}

		public IEnumerator GetEnumerator()
		{
			return Items.ToList().GetEnumerator();
		}
	}

	public class Worksheet
	{
		private readonly Sheets owner;
		private string name;
		internal readonly Dictionary<Tuple<int, int>, Cell> Data = new Dictionary<Tuple<int, int>, Cell>();
		public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;

		internal Worksheet(Sheets owner, string name)
		{
			this.owner = owner;
			this.name = name;
		}

		/// <summary>A sheet's name is unique in its workbook (Excel throws on a taken one).</summary>
		public string Name
		{
			get { return name; }
			set
			{
				if (owner.Items.Any(s => s != this && string.Equals(s.name, value, StringComparison.OrdinalIgnoreCase)))
					throw new ArgumentException("That name is already taken");
				name = value;
			}
		}

		/// <summary>All cells of the sheet.</summary>
		public Range Cells { get { return new Range(this, 1, 1, int.MaxValue, int.MaxValue); } }

		/// <summary>Indexed as Range[cell1, cell2] for the block between two cells.</summary>
		public Range Range { get { return Cells; } }

		/// <summary>The block from A1 to the last cell that holds something.</summary>
		public Range UsedRange
		{
			get
			{
				if (Data.Count == 0)
					return new Range(this, 1, 1, 1, 1);
				return new Range(this, 1, 1, Data.Keys.Max(k => k.Item1), Data.Keys.Max(k => k.Item2));
			}
		}

		/// <summary>The row the auto filter is on (0: none).</summary>
		public int AutoFilterRow { get; internal set; }

		public void Activate()
		{
		}

		public void Calculate()
		{
		}

		public void Delete()
		{
			owner.Items.Remove(this);
		}

		/// <summary>
		/// A cell's value: its formula's as Excel calculates it when the formula calls a registered
		/// worksheet function with cells (A1, Sheet!A1) as its arguments, their values converted to
		/// the function's parameters (#VALUE! when that or the function fails); null for any other formula.
		/// </summary>
		internal object ValueOf(Cell cell)
		{
			Match call = cell.Formula == null ? null : Regex.Match(cell.Formula, @"^=(\w+)\((.*)\)$");
			MethodInfo function = call != null && call.Success ? ExcelDnaUtil.FindFunction(call.Groups[1].Value) : null;
			if (function == null)
				return cell.Formula == null ? cell.Value : null;
			string[] arguments = call.Groups[2].Value.Length == 0 ? new string[0] : call.Groups[2].Value.Split(',');
			ParameterInfo[] parameters = function.GetParameters();
			object[] values = new object[parameters.Length];
			try
			{
				for (int i = 0; i < arguments.Length && i < values.Length; i++)
				{
					Match reference = Regex.Match(arguments[i].Trim(), @"^(?:(\w+)!)?([A-Z]+)(\d+)$");
					if (!reference.Success)
						return null;
					Worksheet sheet = reference.Groups[1].Success ? (Worksheet)owner[reference.Groups[1].Value] : this;
					int column = reference.Groups[2].Value.Aggregate(0, (n, letter) => n * 26 + letter - 'A' + 1);
					object value = sheet.Cells[int.Parse(reference.Groups[3].Value), column].Value2;
					values[i] = value == null ? null : Convert.ChangeType(value, parameters[i].ParameterType);
				}
				return function.Invoke(null, values);
			}
			catch (Exception e) when (e is TargetInvocationException || e is FormatException || e is InvalidCastException)
			{
				return "#VALUE!";
			}
		}

		internal Cell GetCell(int row, int col, bool create)
		{
			Tuple<int, int> key = Tuple.Create(row, col);
			Cell cell;
			if (!Data.TryGetValue(key, out cell) && create)
				Data[key] = cell = new Cell();
			return cell;
		}
	}

	/// <summary>One cell's content and format.</summary>
	public class Cell
	{
		public object Value;
		public string Formula;
		public object NumberFormat = "General";
		public object Bold = false;
		public object InteriorColor;
		public object BorderColor;
		public object HorizontalAlignment;
		public object ColumnWidth;
	}

	/// <summary>A block of cells (rows Row..LastRow, columns Column..LastColumn, 1-based).</summary>
	public class Range : IEnumerable
	{
		public Worksheet Worksheet { get; }
		public int Row { get; }
		public int Column { get; }
		internal readonly int LastRow, LastColumn;

		internal Range(Worksheet sheet, int row, int col, int lastRow, int lastCol)
		{
			Worksheet = sheet;
			Row = row;
			Column = col;
			LastRow = lastRow;
			LastColumn = lastCol;
		}

		/// <summary>
		/// [row, column] is a cell relative to this block (a missing column gives the whole row);
		/// [range1, range2] is the block that spans both.
		/// </summary>
		public Range this[object a, object b]
		{
			get
			{
				Range r1 = a as Range;
				if (r1 != null)
				{
					Range r2 = b as Range ?? r1;
					return new Range(Worksheet, Math.Min(r1.Row, r2.Row), Math.Min(r1.Column, r2.Column), Math.Max(r1.LastRow, r2.LastRow), Math.Max(r1.LastColumn, r2.LastColumn));
				}
				int row = Row + Convert.ToInt32(a) - 1;
				if (b == null || b == Type.Missing)
					return new Range(Worksheet, row, Column, row, LastColumn);
				int col = Column + Convert.ToInt32(b) - 1;
				return new Range(Worksheet, row, col, row, col);
			}
		}

		private IEnumerable<Tuple<int, int>> Keys()
		{
			for (int r = Row; r <= LastRow; r++)
				for (int c = Column; c <= LastColumn; c++)
					yield return Tuple.Create(r, c);
		}

		private bool IsSingle { get { return Row == LastRow && Column == LastColumn; } }

		/// <summary>Sets a format on every cell of the block (the block is small, or its cells exist).</summary>
		private void SetEach(Action<Cell> set)
		{
			if ((long)(LastRow - Row + 1) * (LastColumn - Column + 1) > 100000)
			{
				foreach (KeyValuePair<Tuple<int, int>, Cell> item in Worksheet.Data.Where(d => Contains(d.Key)).ToList())
					set(item.Value);
				return;
			}
			foreach (Tuple<int, int> key in Keys())
				set(Worksheet.GetCell(key.Item1, key.Item2, true));
		}

		private bool Contains(Tuple<int, int> key)
		{
			return key.Item1 >= Row && key.Item1 <= LastRow && key.Item2 >= Column && key.Item2 <= LastColumn;
		}

		private object Get(Func<Cell, object> get)
		{
			if (IsSingle)
			{
				Cell cell = Worksheet.GetCell(Row, Column, false);
				return cell == null ? null : get(cell);
			}
			object[,] values = new object[LastRow - Row + 1, LastColumn - Column + 1];
			foreach (Tuple<int, int> key in Keys())
			{
				Cell cell = Worksheet.GetCell(key.Item1, key.Item2, false);
				values[key.Item1 - Row, key.Item2 - Column] = cell == null ? null : get(cell);
			}
			return values;
		}

		/// <summary>A scalar goes to every cell, a 2-D array cell by cell from the block's top left.</summary>
		private void Set(object value, Action<Cell, object> set)
		{
			Array array = value as Array;
			if (array != null && array.Rank == 2)
			{
				for (int i = 0; i < array.GetLength(0); i++)
					for (int j = 0; j < array.GetLength(1); j++)
						set(Worksheet.GetCell(Row + i, Column + j, true), array.GetValue(i, j));
				return;
			}
			SetEach(cell => set(cell, value));
		}

		private static void SetContent(Cell cell, object value)
		{
			string text = value as string;
			cell.Formula = text != null && text.StartsWith("=") ? text : null;
			cell.Value = cell.Formula != null ? null : value;
		}

		public object get_Value(object RangeValueDataType)
		{
			return Value2;
		}

		public void set_Value(object RangeValueDataType, object value)
		{
			Value2 = value;
		}

		public object Value2
		{
			get { return Get(Worksheet.ValueOf); }
			set { Set(value, SetContent); }
		}

		/// <summary>A cell's formula, or its value as text when it holds no formula.</summary>
		public object Formula
		{
			get { return Get(c => c.Formula ?? (c.Value == null ? string.Empty : Convert.ToString(c.Value))); }
			set { Set(value, SetContent); }
		}

		public object NumberFormat
		{
			get { return Get(c => c.NumberFormat); }
			set { Set(value, (c, v) => c.NumberFormat = v); }
		}

		public object HorizontalAlignment
		{
			get { return Get(c => c.HorizontalAlignment); }
			set { Set(value, (c, v) => c.HorizontalAlignment = v); }
		}

		public object ColumnWidth
		{
			get { return Get(c => c.ColumnWidth); }
			set { Set(value, (c, v) => c.ColumnWidth = v); }
		}

		public Font Font { get { return new Font(this); } }
		public Interior Interior { get { return new Interior(this); } }
		public Borders Borders { get { return new Borders(this); } }

		/// <summary>True while the filter is on the block's first row.</summary>
		public object AutoFilter(object Field, object Criteria1, XlAutoFilterOperator Operator, object Criteria2, object VisibleDropDown)
		{
			Worksheet.AutoFilterRow = Row;
			return true;
		}

		public object Clear()
		{
			foreach (Tuple<int, int> key in Worksheet.Data.Keys.Where(Contains).ToList())
				Worksheet.Data.Remove(key);
			return true;
		}

		internal void Format(Action<Cell> set)
		{
			SetEach(set);
		}

		internal object Read(Func<Cell, object> get)
		{
			return Get(get);
		}

		public IEnumerator GetEnumerator()
		{
			foreach (Tuple<int, int> key in Keys())
				yield return new Range(Worksheet, key.Item1, key.Item2, key.Item1, key.Item2);
		}
	}

	public class Font
	{
		private readonly Range range;
		internal Font(Range range) { this.range = range; }
		public object Bold { get { return range.Read(c => c.Bold); } set { range.Format(c => c.Bold = value); } }
	}

	public class Interior
	{
		private readonly Range range;
		internal Interior(Range range) { this.range = range; }
		public object Color { get { return range.Read(c => c.InteriorColor); } set { range.Format(c => c.InteriorColor = value); } }
	}

	public class Borders
	{
		private readonly Range range;
		internal Borders(Range range) { this.range = range; }
		public object Color { get { return range.Read(c => c.BorderColor); } set { range.Format(c => c.BorderColor = value); } }
	}
}
