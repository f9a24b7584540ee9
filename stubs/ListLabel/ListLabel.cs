// Stand-in for combit List & Label 21 (combit.ListLabel21), the report engine, which no package registry
// serves: only the members the suite's report code calls. It does not read the designer's layout (project
// file): it prints the bound data as plain pages (the variables, then the rows of the data member, or of
// every table without one) and exports them as CSV, XML, HTML or text; other targets, the designer and
// the project object model (Dom) are refused with a ListLabelException.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;

namespace combit.ListLabel21
{
	public enum LlLanguage { Default }
	public enum LlOption { ConvertCRLF, Units, NoFileVersionUpgradeWarning }
	[Flags]
	public enum LlProject { Label = 1, List = 2, Reset = 0x4000 }
	public enum LlPrintMode { PreviewControl }
	public enum LlBoxType { None, StandardAbort }
	public enum LlAutoMasterMode { None, AsFields, AsVariables }
	public enum LlUnits { TenthsMillimeter, Twips, Hundredths_1000Inch, Millimeter, Inch }
	public enum LlZoomPredefined { PageWidth, HeightWidthWithThumbnails }
	public enum LlZoomMode { Percent }
	public enum LlButtonState { Default, Hidden }

	public class ListLabelException : Exception
	{
		public ListLabelException(string message) : base(message) { }
	}

	public class LL_User_Aborted_Exception : ListLabelException
	{
		public LL_User_Aborted_Exception() : base("The print job was aborted.") { }
	}

	public class DrawPageEventArgs : EventArgs
	{
		public DrawPageEventArgs(bool isBeforePaint) { IsBeforePaint = isBeforePaint; }
		public bool IsBeforePaint { get; private set; }
	}

	public class AutoDefineNewPageEventArgs : EventArgs { }

	public class ExpressionErrorEventArgs : EventArgs
	{
		public ExpressionErrorEventArgs(string errorText) { ErrorText = errorText; }
		public string ErrorText { get; private set; }
	}

	public class DrawDesignerObjectEventArgs : EventArgs
	{
		public DrawDesignerObjectEventArgs(Graphics graphics, Rectangle clipRectangle)
		{
			Graphics = graphics;
			ClipRectangle = clipRectangle;
		}
		public Graphics Graphics { get; private set; }
		public Rectangle ClipRectangle { get; private set; }
	}

	public delegate void DrawPageHandler(object sender, DrawPageEventArgs e);
	public delegate void AutoDefineNewPageHandler(object sender, AutoDefineNewPageEventArgs e);
	public delegate void DefinePrintOptionsHandler(object sender, EventArgs e);
	public delegate void ExpressionErrorHandler(object sender, ExpressionErrorEventArgs e);

	/// <summary>An object type of the designer drawn by the application (the stand-in's pages draw none).</summary>
	public class DesignerObject
	{
		public Icon Icon { get; set; }
		public string Description { get; set; }
		public LlUnits UnitSystem { get; set; }

		protected virtual void OnDrawDesignerObject(DrawDesignerObjectEventArgs e) { }
	}

	/// <summary>Variables by name, in the order they were first added; adding a name again replaces its value.</summary>
	public class VariableCollection
	{
		private readonly List<string> names = new List<string>();
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void Add(string name, object value)
		{
			if (!values.ContainsKey(name))
				names.Add(name);
			values[name] = value;
		}

		public void Clear()
		{
			names.Clear();
			values.Clear();
		}

		internal IEnumerable<KeyValuePair<string, string>> Items
		{
			get
			{
				foreach (string name in names)
					yield return new KeyValuePair<string, string>(name, ReportPage.Text(values[name]));
			}
		}
	}

	public class ProjectParameter
	{
		public string Value { get; set; }
	}

	public class ProjectParameterCollection
	{
		private readonly Dictionary<string, ProjectParameter> parameters = new Dictionary<string, ProjectParameter>();

		public ProjectParameter this[string name]
		{
			get
			{
				ProjectParameter parameter;
				if (!parameters.TryGetValue(name, out parameter))
					parameters[name] = parameter = new ProjectParameter();
				return parameter;
			}
		}
	}

	public class ListLabelCore
	{
		private readonly Dictionary<LlOption, int> options = new Dictionary<LlOption, int>();
		private volatile bool abort;

		public bool IsPrinting { get; internal set; }

		public void LlSetOption(LlOption option, int value)
		{
			options[option] = value;
		}

		public void LlPrintAbort()
		{
			abort = true;
		}

		internal void Start()
		{
			abort = false;
			IsPrinting = true;
		}

		internal void CheckAbort()
		{
			if (abort)
				throw new LL_User_Aborted_Exception();
		}
	}

	public class ExportConfiguration
	{
		public ExportConfiguration(LlExportTarget exportTarget, string exportFile, string projectFile)
		{
			ExportTarget = exportTarget;
			ExportFile = exportFile;
			ProjectFile = projectFile;
		}

		public LlExportTarget ExportTarget { get; private set; }
		public string ExportFile { get; private set; }
		public string ProjectFile { get; private set; }
		public bool ShowResult { get; set; }
		public LlBoxType BoxType { get; set; }
		public LlProject ProjectType { get; set; }
	}

	public class ListLabel : Component
	{
		private DataSet dataSource;
		private string dataMember;

		public ListLabel()
		{
			Core = new ListLabelCore();
			Variables = new VariableCollection();
			ProjectParameters = new ProjectParameterCollection();
			DesignerObjects = new Collection<DesignerObject>();
		}

		public LlLanguage Language { get; set; }
		public string LicensingInfo { get; set; }
		public bool NoNoTableCheck { get; set; }
		public bool AutoShowSelectFile { get; set; }
		public LlAutoMasterMode AutoMasterMode { get; set; }
		public ListLabelCore Core { get; private set; }
		public VariableCollection Variables { get; private set; }
		public ProjectParameterCollection ProjectParameters { get; private set; }
		public Collection<DesignerObject> DesignerObjects { get; private set; }
		public ListLabelPreviewControl PreviewControl { get; set; }
		public string LastProjectFile { get; private set; }

		public event DrawPageHandler DrawPage;
		public event AutoDefineNewPageHandler AutoDefineNewPage;
		public event DefinePrintOptionsHandler DefinePrintOptions;
		public event ExpressionErrorHandler ExpressionError;

		public void SetDataBinding(object dataSource)
		{
			SetDataBinding(dataSource, null);
		}

		public void SetDataBinding(object dataSource, string dataMember)
		{
			this.dataSource = dataSource as DataSet;
			if (this.dataSource == null && dataSource is DataTable)
				this.dataSource = ((DataTable)dataSource).DataSet;
			this.dataMember = dataMember;
		}

		protected virtual void OnDrawPage(DrawPageEventArgs e)
		{
			if (DrawPage != null)
				DrawPage(this, e);
		}

		/// <summary>Prints the project with the bound data: into PreviewControl and the preview file (project file with ".ll").</summary>
		public void Print(string dataMember, LlProject projectType, string projectFile, bool showFileSelect, LlPrintMode printMode,
			LlBoxType boxType, IntPtr windowHandle, string printDialogTitle, bool showPrintOptions, string tempPath)
		{
			if (DefinePrintOptions != null)
				DefinePrintOptions(this, EventArgs.Empty);
			List<ReportPage> pages = Render(projectFile);
			LastProjectFile = projectFile;
			ReportPage.Save(pages, Path.ChangeExtension(projectFile, "ll"));
			if (PreviewControl != null)
				PreviewControl.ShowPages(pages);
		}

		/// <summary>Prints the project into the export file in the target's format.</summary>
		public void Export(ExportConfiguration configuration)
		{
			string format = PreviewFile.FormatOf(configuration.ExportTarget);
			List<ReportPage> pages = Render(configuration.ProjectFile);
			LastProjectFile = configuration.ProjectFile;
			ReportPage.Write(pages, configuration.ExportFile, format);
		}

		public void Design(string dataMember, IntPtr windowHandle, string title, LlProject projectType, string projectFile, bool showFileSelect)
		{
			throw new ListLabelException("The report designer is not part of this stand-in.");
		}

		private List<ReportPage> Render(string projectFile)
		{
			if (string.IsNullOrEmpty(projectFile) || !File.Exists(projectFile))
				throw new ListLabelException("Project file not found: " + projectFile);
			List<DataTable> tables = new List<DataTable>();
			if (dataSource != null)
			{
				if (!string.IsNullOrEmpty(dataMember) && dataSource.Tables.Contains(dataMember))
					tables.Add(dataSource.Tables[dataMember]);
				else
				{
					if (!string.IsNullOrEmpty(dataMember) && ExpressionError != null)
						ExpressionError(this, new ExpressionErrorEventArgs("Unknown data member '" + dataMember + "': every table is printed."));
					foreach (DataTable table in dataSource.Tables)
						tables.Add(table);
				}
			}
			List<ReportPage> pages = new List<ReportPage>();
			Core.Start();
			try
			{
				int tableIndex = 0, rowIndex = 0;
				Action skipPrinted = () =>
				{
					while (tableIndex < tables.Count && rowIndex >= tables[tableIndex].Rows.Count)
					{
						tableIndex++;
						rowIndex = 0;
					}
				};
				skipPrinted();
				do
				{
					Core.CheckAbort();
					if (AutoDefineNewPage != null)
						AutoDefineNewPage(this, new AutoDefineNewPageEventArgs());
					ReportPage page = new ReportPage();
					page.Variables.AddRange(Variables.Items);
					// A page holds rows of one table only.
					while (tableIndex < tables.Count && page.Rows.Count < ReportPage.RowsPerPage)
					{
						DataTable table = tables[tableIndex];
						if (page.Columns == null)
							page.SetTable(table);
						else if (page.Table != table.TableName)
							break;
						page.AddRow(table.Rows[rowIndex++]);
						skipPrinted();
					}
					OnDrawPage(new DrawPageEventArgs(true));
					pages.Add(page);
					OnDrawPage(new DrawPageEventArgs(false));
				}
				while (tableIndex < tables.Count);
			}
			finally
			{
				Core.IsPrinting = false;
			}
			return pages;
		}
	}
}
