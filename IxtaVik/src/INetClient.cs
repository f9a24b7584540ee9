using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace IxtaVik
{
	/// <summary>
	/// Handles one registered command of a session; returns the command's result.
	/// </summary>
	public delegate TzCommandError CmdEventHandler();

	/// <summary>
	/// A client session on the server as the command handlers see it (JalraRex.TzNetClient).
	/// </summary>
	public interface INetClient : IDBInfo
	{
		Guid ID { get; }
		int UserID { get; }
		bool IsSysLogin { get; }
		int ClientID { get; }
		string ClientName { get; }
		int FiscalYearID { get; }
		int PreviousFiscalYearID { get; }
		int VatPeriodID { get; }
		int RepLanguageID { get; set; }
		bool useDMSViewer { get; }
		/// <summary>The DataSet of the query being processed.</summary>
		DataSet ds_in { get; }
		/// <summary>The DataSet of the answer.</summary>
		DataSet ds_out { get; }
		TzQuery readQuery { get; }
		TzQuery sendQuery { get; }
		SqlTransaction SQLTransaction { get; }
		IErrorManager ErrorManager { get; }
		/// <summary>The command being processed and the one before it.</summary>
		TzCommand Cmd { get; }
		TzCommand PrevCmd { get; }
		SaR SAR { get; }
		string NetInfo { get; }
		string AppID { get; set; }
		string CertThumbprint { get; }
		DateTime LoginTime { get; }
		bool IsLogined { get; set; }
		/// <summary>The session is working on a command.</summary>
		bool IsProcessing { get; }
		bool IsAutoSetContraAccount { get; set; }

		/// <summary>Stops the command the session is working on; false when it did not stop.</summary>
		bool Abort();
		TzCommandError AddErrorMessage(string msg, string description = null);
		/// <summary>Sends the session's client list again (after a change by TZ_CI).</summary>
		void SendGlobalClients(INetClient TZ_CI);
		/// <summary>The table of the query's DataSet for a table.</summary>
		DataTable GetDataTableIn(TzTable tableEnum);
		bool Access();
		bool Access(TzAccessArea area);
		bool Access(TzAccessMethod method);
		bool Access(TzAccessArea area, TzAccessMethod method);
		bool Access(TzReportType reportType, TzAccessMethod method);
		void AddOutTable(DataTable dt, DataSet ds = null, bool checkExist = true);
		void AddOutTable(TzDataTable dt, DataSet ds = null, bool checkExist = true);
		void AddOutTable(TzDataTable dt);
		void AddOutTable(DataTable dt, string tableName);
		void AddOutTable(TzDataTable dt, string tableName);
		void RegisterCmd(TzCommand cmd, CmdEventHandler handler);
		TzQuery CreateQuery();
		TzQuery CreateQuery(TzCommand cmd);
		bool SendQuery(TzQuery query);
		bool SendMessage(string message, TzCommandError err = TzCommandError.OK);
		void DropUser(string message, bool force = false);
		TzCommandError SetClient(Guid clientGUID_New, string clientName = null, bool askPassword = true, bool force = false);
		string GetLocalizationString(int stringID, string text);
		bool ConfirmImport();
		TzCommandError UpdateLastTimeStamp();
		void Close();
	}

	/// <summary>
	/// Sends queries and waits for (or calls back with) their answers: the client managers and,
	/// inside the server, a session.
	/// </summary>
	public interface IQueryManager
	{
		string BackupPath { get; set; }
		string LoginName { get; }
		string ServerAddress { get; }
		string ServerInstance { get; }
		string ClientName { get; }

		event QueryEventHandler SystemQueryProcessed;

		TzQuery ProcessQuery(TzQuery readQuery);
		TzQuery ProcessQuery(TzQuery readQuery, bool withEvents, NullEventHandler handler = null);
		TzCommandError Query(TzQuery sendQuery);
		void SendQueryAsync(ISynchronizeInvoke context, TzQuery readQuery, Action<TzQuery> callback, bool unregister, bool withDelay, bool withInvoke);
	}

	/// <summary>
	/// The user and database of a session, for the data managers.
	/// </summary>
	public interface IDBInfo
	{
		int UserID { get; }
		string Login { get; }
		string DBID { get; }
		IEnumerable<TzDataRow> UserClients { get; }
		IEnumerable<TzDataRow> Users { get; }
		/// <summary>The connection and transaction TzDBManager's commands run on.</summary>
		SqlConnection SQLConnection { get; }
		SqlTransaction SQLTransaction { get; }
		/// <summary>The result of a command (ex null) or its SQL error, as the session's error.</summary>
		TzCommandError CheckState(SqlCommand sqlCmd, SqlException ex);
	}

	/// <summary>
	/// Administers the server instances (the server session and the AlmeDex agent).
	/// </summary>
	public interface IObbenixInstanceManager
	{
		string Instance { get; }
		string SqlInstance { get; set; }
		string DataBase { get; set; }
		string SqlLogin { get; set; }
		string SqlPassword { get; set; }
		bool SqlSSPI { get; set; }

		List<ObbenixInstance> GetInstances();
		/// <summary>The name the server accepts for a new instance, or null with msg set.</summary>
		string CheckInstanceName(string instanceName, out string msg);
		void NewInstance(ObbenixInstance instance, out string msg);
		bool RemoveInstance(string instanceName, bool removeDB, bool removeFiles, out string msg);
		bool StartInstance(string instanceName, out string msg);
		bool StopInstance(string instanceName, out string msg);
		bool EditInstance(string name, ref string aliasName, bool autoStart, out string msg);
	}

	/// <summary>
	/// Database administration (backup, restore, create) of an instance.
	/// </summary>
	public interface IDBInterface
	{
	}

	/// <summary>
	/// Gives the database information of a session.
	/// </summary>
	public interface IDBInfoProvider
	{
	}

	/// <summary>
	/// Reports the errors of a session.
	/// </summary>
	public interface IErrorManager
	{
	}
}
