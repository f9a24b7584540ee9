using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace IxtaVik
{
	/// <summary>
	/// Data of a database job between the agent and the server. Its public fields travel as one row of the
	/// table "DB": the agent writes the request (ClientSend), the server reads it (ServerRead) and answers
	/// with its fields and err (ServerSend), which the agent reads back (ClientRead).
	/// </summary>
	public abstract class TzDBQueryData
	{
		public const string TableName = "DB";

		public string dbID;
		public TzCommandError err;
		public string errMessage;

		protected abstract TzCommand Command { get; }

		public TzQuery ClientSend(string dbID)
		{
			this.dbID = dbID;
			TzQuery query = new TzQuery(this, Command);
			Write(query.DS);
			return query;
		}

		public TzCommandError ClientRead(TzQuery query)
		{
			DataTable table = query.DS.Tables[TableName];
			if (table != null && table.Rows.Count > 0)
				Read(table.Rows[0]);
			ReadTables(query.DS);
			err = query.Result;
			if (err != TzCommandError.None && string.IsNullOrEmpty(errMessage))
				errMessage = query.GetMessage();
			return err;
		}

		public TzCommandError ServerRead(TzQuery query)
		{
			DataTable table = query.DS.Tables[TableName];
			if (table == null || table.Rows.Count == 0)
				return TzCommandError.ERR_INVALID_DATA;
			Read(table.Rows[0]);
			ReadTables(query.DS);
			return TzCommandError.None;
		}

		public void ServerSend(TzQuery query)
		{
			query.Result = err;
			Write(query.DS);
		}

		private void Write(DataSet ds)
		{
			if (ds.Tables.Contains(TableName))
				ds.Tables.Remove(TableName);
			DataTable table = ds.Tables.Add(TableName);
			DataRow row = table.NewRow();
			foreach (FieldInfo f in GetType().GetFields())
			{
				if (f.IsLiteral)
					continue;
				if (f.FieldType == typeof(DataTable))
				{
					// A table field travels as a table of the query under the field's name.
					if (ds.Tables.Contains(f.Name))
						ds.Tables.Remove(f.Name);
					if (f.GetValue(this) is DataTable data)
					{
						DataTable copy = data.Copy();
						copy.TableName = f.Name;
						ds.Tables.Add(copy);
					}
					continue;
				}
				table.Columns.Add(f.Name, Wire(f.FieldType));
				object value = f.GetValue(this);
				row[f.Name] = value == null ? DBNull.Value : Wire(f.FieldType) == typeof(string) && f.FieldType != typeof(string) ? ToXml(value) : value;
			}
			table.Rows.Add(row);
		}

		protected void Read(DataRow row)
		{
			foreach (FieldInfo f in GetType().GetFields())
			{
				if (f.IsLiteral || f.FieldType == typeof(DataTable) || !row.Table.Columns.Contains(f.Name) || row.IsNull(f.Name))
					continue;
				object value = row[f.Name];
				if (f.FieldType.IsEnum)
					value = Enum.ToObject(f.FieldType, value);
				else if (Wire(f.FieldType) == typeof(string) && f.FieldType != typeof(string))
					value = new XmlSerializer(f.FieldType).Deserialize(new StringReader((string)value));
				f.SetValue(this, value);
			}
		}

		private void ReadTables(DataSet ds)
		{
			foreach (FieldInfo f in GetType().GetFields())
				if (f.FieldType == typeof(DataTable))
					f.SetValue(this, ds.Tables[f.Name]);
		}

		/// <summary>The column type of a field: enums as numbers, objects (such as ObbenixDB) as their XML.</summary>
		private static Type Wire(Type type)
		{
			if (type.IsEnum)
				return Enum.GetUnderlyingType(type);
			return type.IsPrimitive || type == typeof(string) ? type : typeof(string);
		}

		private static string ToXml(object value)
		{
			StringWriter writer = new StringWriter();
			new XmlSerializer(value.GetType()).Serialize(writer, value);
			return writer.ToString();
		}
	}

	/// <summary>State of a database that the server reports to the agent (users, clients, size, active).</summary>
	public class SystemDBInfoQueryData : TzDBQueryData
	{
		public int countClients;
		public int countUsers;
		public bool isInactive;
		public long dbSize;

		protected override TzCommand Command => TzCommand.GetSystemDBInfo;

		/// <summary>One item per row of a "DB" table (as GetSettings answers it); none for no table.</summary>
		public static System.Collections.Generic.IEnumerable<SystemDBInfoQueryData> FromTable(DataTable table)
		{
			if (table == null)
				yield break;
			foreach (DataRow row in table.Rows)
			{
				var item = new SystemDBInfoQueryData();
				item.Read(row);
				yield return item;
			}
		}
	}

	/// <summary>Shrinks a database; the answer is its state afterwards.</summary>
	public class ShrinkDBQueryData : SystemDBInfoQueryData
	{
		protected override TzCommand Command => TzCommand.DBShrink;
	}

	/// <summary>Deletes a database, or only unregisters it from the instance.</summary>
	public class DeleteDBQueryData : TzDBQueryData
	{
		public ObbenixDB db;
		public bool unregisterDB;

		protected override TzCommand Command => TzCommand.DBDelete;

		public TzQuery ClientSend(ObbenixDB db)
		{
			this.db = db;
			return ClientSend(db.ID);
		}
	}

	/// <summary>The users of a database.</summary>
	public class DBUsersQueryData : TzDBQueryData
	{
		public DataTable users;

		protected override TzCommand Command => TzCommand.DBUsers;
	}

	/// <summary>The clients of a database.</summary>
	public class DBClientsQueryData : TzDBQueryData
	{
		public DataTable clients;

		protected override TzCommand Command => TzCommand.DBClients;
	}
}
