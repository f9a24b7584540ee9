using System;
using System.Data;
using System.Reflection;

namespace TelneZa.Mapper
{
	/// <summary>
	/// The name a class or property has in a query's DataSet (table or column name).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
	public class MapAttribute : Attribute
	{
		public string Name { get; private set; }

		public MapAttribute(string name)
		{
			Name = name;
		}
	}

	/// <summary>
	/// Turns model objects into DataSet tables: the table is named by the class's Map attribute
	/// (else the class name), one column per public property (named by its Map attribute).
	/// </summary>
	public static class DataTableMapper
	{
		private static string MapName(MemberInfo member, string name)
		{
			MapAttribute map = (MapAttribute)Attribute.GetCustomAttribute(member, typeof(MapAttribute));
			return map == null ? name : map.Name;
		}

		public static DataTable MapEntity(object entity)
		{
			Type type = entity.GetType();
			DataTable table = new DataTable(MapName(type, type.Name));
			PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
			object[] values = new object[properties.Length];
			for (int i = 0; i < properties.Length; i++)
			{
				Type columnType = Nullable.GetUnderlyingType(properties[i].PropertyType) ?? properties[i].PropertyType;
				table.Columns.Add(MapName(properties[i], properties[i].Name), columnType);
				values[i] = properties[i].GetValue(entity, null) ?? DBNull.Value;
			}
			table.Rows.Add(values);
			return table;
		}
	}
}
