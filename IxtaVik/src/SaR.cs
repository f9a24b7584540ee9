using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxtaVik
{
	/// <summary>
	/// The right of a user group on one access area or report type.
	/// </summary>
	public class TzSarInfo
	{
		public TzAccessArea area;
		public TzReportType report;
		public string areaName;
		public TzSarKind kind = TzSarKind.Client;
		public TzAccessMethod access;

		/// <summary>The group of areas (a node of the rights tree) the area belongs to.</summary>
		public TzGroupAccessArea GroupAccessArea = TzGroupAccessArea.AdministrationClientReport;
		/// <summary>The group of report types the report type belongs to.</summary>
		public TzReportGroup ReportGroup = TzReportGroup.All;
		/// <summary>The licensed module the area belongs to.</summary>
		public TzAccessModule module = TzAccessModule.Administration;

		public string groupAreaName { get { return TzLocalization.GetEnumText(ReportGroup); } }
		public string moduleName { get { return TzLocalization.GetEnumText(module); } }
		/// <summary>The group has any right on the area.</summary>
		public bool Accessed { get { return access != TzAccessMethod.None; } }
		/// <summary>A simple right is all or nothing (no separate read, add, change and delete).</summary>
		public bool IsSimple { get; set; }

		public bool Access(TzAccessMethod method)
		{
			return (access & method) == method;
		}
	}

	/// <summary>
	/// A group of access areas: a node of the rights tree.
	/// </summary>
	public class TzSarGroup
	{
		public TzGroupAccessArea GroupArea;
		public string Name;
		/// <summary>The image of the node in the rights tree's image list.</summary>
		public int ImageIndex;
	}

	/// <summary>
	/// The access rights of a user group: one TzSarInfo per access area and per report type,
	/// stored in the database as text ("A:area=access;..." and "R:report=access;...").
	/// </summary>
	public class SaR : IEnumerable<TzSarInfo>
	{
		private readonly Dictionary<TzAccessArea, TzSarInfo> items = new Dictionary<TzAccessArea, TzSarInfo>();
		private readonly Dictionary<TzReportType, TzSarInfo> reportItems = new Dictionary<TzReportType, TzSarInfo>();
		private readonly Dictionary<TzGroupAccessArea, TzSarGroup> groups = new Dictionary<TzGroupAccessArea, TzSarGroup>();
		public int userGroupID = -1;

		public SaR()
		{
			foreach (TzGroupAccessArea group in Enum.GetValues(typeof(TzGroupAccessArea)))
				groups[group] = new TzSarGroup { GroupArea = group, Name = TzLocalization.GetEnumText(group) };
			foreach (TzAccessArea area in Enum.GetValues(typeof(TzAccessArea)).Cast<TzAccessArea>().Distinct())
				items[area] = CreateInfo(area);
			foreach (TzReportType report in Enum.GetValues(typeof(TzReportType)).Cast<TzReportType>().Distinct())
				reportItems[report] = new TzSarInfo { report = report, areaName = report.ToString(), IsSimple = true };
		}

		/// <summary>
		/// No right on the area, with the kind, group and module of its TzSar attribute (without
		/// one, a client area).
		/// </summary>
		public static TzSarInfo CreateInfo(TzAccessArea area)
		{
			TzSarAttribute attr = TzAttributProvider.GetAttribute<TzSarAttribute>(area) ?? new TzSarAttribute(TzSarKind.Client);
			return new TzSarInfo { area = area, areaName = area.ToString(), kind = attr.Kind, GroupAccessArea = attr.Group, module = attr.Module };
		}

		public SaR(string sar) : this()
		{
			StringToSar(sar);
		}

		public TzSarInfo this[TzAccessArea area] { get { return items[area]; } }
		public TzSarInfo this[TzReportType report] { get { return reportItems[report]; } }
		public TzSarGroup this[TzGroupAccessArea group] { get { return groups[group]; } }
		public IEnumerable<TzSarInfo> Items { get { return items.Values; } }
		public IEnumerable<TzSarInfo> ReportItems { get { return reportItems.Values; } }

		public bool Access(TzAccessArea area, TzAccessMethod method)
		{
			TzSarInfo info;
			return items.TryGetValue(area, out info) && info.Access(method);
		}

		/// <summary>
		/// The module is in the installation's licence (a forced demo licence has no module).
		/// </summary>
		public bool IsModuleLicensed(TzAccessModule module)
		{
			return module != TzAccessModule.Undefined && !TzLicenseManager.LicenseInstance.IsForcedDemo;
		}

		public SaR SetAdminRights()
		{
			SetAll(TzAccessMethod.Full, TzAccessMethod.Full);
			return this;
		}

		/// <summary>Everything but the administration areas.</summary>
		public void SetPowerUserRights()
		{
			SetAll(TzAccessMethod.Full, TzAccessMethod.none);
		}

		/// <summary>Read only, no administration.</summary>
		public void SetGuestRights()
		{
			SetAll(TzAccessMethod.Select, TzAccessMethod.none);
		}

		private void SetAll(TzAccessMethod client, TzAccessMethod administration)
		{
			foreach (TzSarInfo info in items.Values)
				info.access = info.kind == TzSarKind.Administration ? administration : client;
			foreach (TzSarInfo info in reportItems.Values)
				info.access = client;
		}

		public string SarToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (TzSarInfo info in items.Values)
				sb.AppendFormat("A:{0}={1};", info.area, (int)info.access);
			foreach (TzSarInfo info in reportItems.Values)
				sb.AppendFormat("R:{0}={1};", info.report, (int)info.access);
			return sb.ToString();
		}

		/// <summary>Reads the rights of the text; false when a part of it is not "A:area=n" or "R:report=n".</summary>
		public bool StringToSar(string sar)
		{
			bool valid = true;
			foreach (string part in (sar ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = part.Length < 2 ? new string[0] : part.Substring(2).Split('=');
				int access;
				if (kv.Length != 2 || !int.TryParse(kv[1], out access) || !(part.StartsWith("A:") || part.StartsWith("R:")))
				{
					valid = false;
					continue;
				}
				TzAccessArea area;
				TzReportType report;
				if (part.StartsWith("A:") && Enum.TryParse(kv[0], out area) && items.ContainsKey(area))
					items[area].access = (TzAccessMethod)access;
				else if (part.StartsWith("R:") && Enum.TryParse(kv[0], out report) && reportItems.ContainsKey(report))
					reportItems[report].access = (TzAccessMethod)access;
			}
			return valid;
		}

		public IEnumerator<TzSarInfo> GetEnumerator()
		{
			return items.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
