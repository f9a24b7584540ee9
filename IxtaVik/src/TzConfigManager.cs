using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace IxtaVik
{
	/// <summary>
	/// Carries settings objects between client and server: as a one-row table whose columns are
	/// the object's public fields and properties, or as their XML text (stored bodies). Instance
	/// holds a program's own configuration tables, kept in an XML file.
	/// </summary>
	public class TzConfigManager
	{
		public static readonly TzConfigManager Instance = new TzConfigManager();

		private TzConfigManager()
		{
		}

		/// <summary>The configuration tables of the program.</summary>
		public DataSet Config { get; } = new DataSet("Config");

		public void LoadXmlFile(string path)
		{
			Config.Clear();
			if (File.Exists(path))
				Config.ReadXml(path, XmlReadMode.ReadSchema);
		}

		public void SaveXmlFile(string path)
		{
			Config.WriteXml(path, XmlWriteMode.WriteSchema);
		}

		public static DataTable Serialize(object config, string tableName)
		{
			DataTable table = new DataTable(tableName);
			DataRow row = table.NewRow();
			foreach (MemberInfo member in Members(config.GetType()))
			{
				Type type = MemberType(member);
				table.Columns.Add(member.Name, Nullable.GetUnderlyingType(type) ?? type);
				row[member.Name] = GetValue(member, config) ?? DBNull.Value;
			}
			table.Rows.Add(row);
			return table;
		}

		/// <summary>Fills config from the first row of the table (columns it lacks stay as they are).</summary>
		public static void Deserialize(object config, DataTable table)
		{
			if (table == null || table.Rows.Count == 0)
				return;
			DataRow row = table.Rows[0];
			foreach (MemberInfo member in Members(config.GetType()))
				if (table.Columns.Contains(member.Name) && !row.IsNull(member.Name))
					SetValue(member, config, row[member.Name]);
		}

		/// <summary>The XML text of config (what Deserialize(config, xml) reads).</summary>
		public static string Serialize(object config)
		{
			using (StringWriter writer = new StringWriter())
			{
				new XmlSerializer(config.GetType()).Serialize(writer, config);
				return writer.ToString();
			}
		}

		/// <summary>Fills config from its XML text (an empty text leaves it as it is).</summary>
		public static void Deserialize(object config, string xml)
		{
			if (string.IsNullOrEmpty(xml))
				return;
			object read;
			using (StringReader reader = new StringReader(xml))
				read = new XmlSerializer(config.GetType()).Deserialize(reader);
			foreach (MemberInfo member in Members(config.GetType()))
				SetValue(member, config, GetValue(member, read));
		}

		private static MemberInfo[] Members(Type type)
		{
			return Array.FindAll(type.GetMembers(BindingFlags.Public | BindingFlags.Instance), m =>
				m is FieldInfo || (m is PropertyInfo && ((PropertyInfo)m).CanRead && ((PropertyInfo)m).CanWrite && ((PropertyInfo)m).GetIndexParameters().Length == 0));
		}

		private static Type MemberType(MemberInfo member)
		{
			return member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
		}

		private static object GetValue(MemberInfo member, object obj)
		{
			return member is FieldInfo ? ((FieldInfo)member).GetValue(obj) : ((PropertyInfo)member).GetValue(obj, null);
		}

		private static void SetValue(MemberInfo member, object obj, object value)
		{
			Type type = MemberType(member);
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			if (value != null && !type.IsInstanceOfType(value))
				value = target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target);
			if (member is FieldInfo)
				((FieldInfo)member).SetValue(obj, value);
			else
				((PropertyInfo)member).SetValue(obj, value, null);
		}
	}

	/// <summary>
	/// The numbering of new localization tree items: after prevFID under parentFID, numbers from
	/// startNum to stopNum (sizeGroup of them).
	/// </summary>
	public class TzLocalizationTreeItemWizardConfig
	{
		public int parentFID;
		public int prevFID;
		public int startNum;
		public int stopNum;
		public int sizeGroup;
	}
}
