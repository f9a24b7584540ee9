using System.Data;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// A client's named settings (the REST server's settings routes), each a name and its text, in
	/// the client's rows of the ClientSettings table: ClientSettingsGet answers them (table
	/// ClientSettings: name, value), ClientSettingsSave stores one, replacing the value of its name.
	/// </summary>
	internal static class OnClientSettings
	{
		internal static TzCommandError bllGet(TzNetClient TZ_CI)
		{
			TzDBManager dbm = new TzDBManager(TZ_CI, false);
			dbm.CommandText = "SELECT [Name] AS [name], [Value] AS [value] FROM [ClientSettings] WHERE [ClientFID] = @client ORDER BY [Name]";
			dbm.CommandParameters.AddWithValue("@client", TZ_CI.ClientID);
			DataTable settings;
			TzCommandError err = dbm.dbFill("ClientSettings", out settings);
			if (err == TzCommandError.OK)
				TZ_CI.AddOutTable(settings);
			return err;
		}

		internal static TzCommandError bllSave(TzNetClient TZ_CI)
		{
			TzCommandError err = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "ClientSettings", 1, "name", "System.String", 255, 1, "value", "System.String", -1);
			if (err != TzCommandError.OK)
				return err;
			DataRow setting = TZ_CI.ds_in.Tables["ClientSettings"].Rows[0];
			TzDBManager dbm = new TzDBManager(TZ_CI, false);
			dbm.CommandText = "DELETE FROM [ClientSettings] WHERE [ClientFID] = @client AND [Name] = @name; INSERT INTO [ClientSettings] ([ClientFID], [Name], [Value]) VALUES (@client, @name, @value)";
			dbm.CommandParameters.AddWithValue("@client", TZ_CI.ClientID);
			dbm.CommandParameters.AddWithValue("@name", setting["name"]);
			dbm.CommandParameters.AddWithValue("@value", setting["value"]);
			return dbm.dbExec();
		}
	}
}
