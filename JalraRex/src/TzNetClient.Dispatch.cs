using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using IxtaVik;
using JalraRex.MasterDB;

namespace JalraRex
{
	public sealed partial class TzNetClient
	{
		/// <summary>
		/// The handler of each command, by name. A handler takes the session (TzNetClient or
		/// INetClient) and the query's DataSets (ds_in, ds_out) or some of them: TzNetClient's own
		/// bllX handle command X (or XCommand, a command named bllX by bllX); then the static
		/// handlers bllX or X of the business classes (OnAT, OnPayment, ...) handle command X and,
		/// named with their class (without On, OnMD, Tz and Manager), command ClassX: OnMDPayTerm.bllGet
		/// handles PayTermGet, OnAutomation.bllGetTasks AutomationGetTasks, OnBudget.GetList BudgetGetList.
		/// </summary>
		private static readonly Dictionary<TzCommand, MethodInfo> bllHandlers = FindBllHandlers();

		private static Dictionary<TzCommand, MethodInfo> FindBllHandlers()
		{
			Func<Type, bool> isSession = type => type == typeof(TzNetClient) || type == typeof(INetClient);
			IEnumerable<MethodInfo> handlers = typeof(TzNetClient).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name.StartsWith("bll"))
				.Concat(typeof(TzNetClient).Assembly.GetTypes().Where(t => t.Namespace == typeof(TzNetClient).Namespace)
					.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					.Where(m => m.GetParameters().Any(p => isSession(p.ParameterType))));
			Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
			foreach (MethodInfo m in handlers.Where(m => m.ReturnType == typeof(TzCommandError) && m.GetParameters().All(p => isSession(p.ParameterType) || p.ParameterType == typeof(DataSet))))
			{
				string name = m.Name.StartsWith("bll") ? m.Name.Substring(3) : m.Name;
				foreach (string key in m.IsStatic ? new[] { name, Regex.Replace(m.DeclaringType.Name, "^(On(MD)?|Tz)|Manager$", "") + name } : new[] { name })
					if (!methods.ContainsKey(key))
						methods[key] = m;
			}
			Dictionary<TzCommand, MethodInfo> result = new Dictionary<TzCommand, MethodInfo>();
			foreach (string name in Enum.GetNames(typeof(TzCommand)))
			{
				string key = name.StartsWith("bll") ? name.Substring(3) : name;
				MethodInfo method;
				if (methods.TryGetValue(key, out method) || (key.EndsWith("Command") && methods.TryGetValue(key.Substring(0, key.Length - "Command".Length), out method)))
					result[(TzCommand)Enum.Parse(typeof(TzCommand), name)] = method;
			}
			return result;
		}

		/// <summary>
		/// Runs one queued query: checks the command (login, SSL, rights, client), opens the
		/// session's database work when the command's attribute asks for it, hands the command to
		/// its handler (one a plugin registered, else its bll handler), ends the database work and
		/// sends the answer.
		/// </summary>
		private void ProcessMethod(TzQueryItem queryItem)
		{
			TzQuery readQuery = queryItem.ReadQuery;
			_readQuery = readQuery;
			_sendQuery = CreateQuery(readQuery.Cmd);
			_sendQuery.Copy(readQuery, false);
			cmdInfo = new CmdInfo { cmd = readQuery.Cmd, cmdID = Guid.NewGuid(), login = login, startTime = DateTime.Now };
			commandInfo = TzAttributProvider.GetCommandAttribute(readQuery.Cmd) ?? new TzCommandAttribute { Cmd = readQuery.Cmd };
			TzCommandError result;
			try
			{
				if (sqlHelper == null)
					sqlHelper = new TzSQLHelper(this);
				// A command run again after the verification it waited for (clVerify) failed: timed out or cancelled.
				result = err != TzCommandError.SUCCESS ? err : CheckCommand();
				if (result == TzCommandError.tzNOR)
				{
					bool withSql = commandInfo.IsSqlConnection && isLogined;
					if (withSql)
						result = sqlHelper.InitSQL();
					if (result == TzCommandError.tzNOR)
						result = RunHandler();
				}
			}
			catch (Exception exc)
			{
				TzServer.LogException("TzNetClient.ProcessMethod", exc, true);
				result = TzCommandError.tzServerSysError;
			}
			try
			{
				// The command's database work ends with it, whether the dispatcher or its handler
				// opened it (a client's database chosen or checked): committed when it succeeded,
				// else rolled back, so no failed command leaves its transaction open. A failed
				// command's change of client goes back with it: the session's client (as SetClient
				// saved it) and, where the change reached it, the user's cached current client.
				if (sqlHelper != null)
				{
					result = sqlHelper.DoneSQL(result);
					if (isClientIDChanged && result != TzCommandError.OK)
					{
						UserAccount user = string.IsNullOrEmpty(login) ? null : sqlHelper.UserService.GetUser(login, true);
						if (user != null && user.currClientGUID == clientGUID)
						{
							user.currClientGUID = clientGUID_Save;
							sqlHelper.UserService.ProcessCacheData(user);
						}
						clientID = clientID_Save;
						clientGUID = clientGUID_Save;
					}
					isClientIDChanged = false;
				}
			}
			catch (Exception exc)
			{
				TzServer.LogException("TzNetClient.ProcessMethod", exc, true);
				result = TzCommandError.tzServerSysError;
			}
			// The command waits for the client's answer (a client's pass key): the session's thread runs it again then.
			err = result;
			if (result == TzCommandError.clVerify)
				return;
			cmdInfo.cmdResult = result;
			cmdInfo.endTime = DateTime.Now;
			if (!isSysLogin)
				server2.SendCmdInfoToSysSessions(cmdInfo);
			TzQuery sendQuery = _sendQuery;
			sendQuery.Result = result;
			sendQuery.Empty = sendQuery.DS.Tables.Count == 0;
			_readQuery = null;
			_sendQuery = null;
			SendQuery(sendQuery);
			queryItem.SetResult(sendQuery);
			DisposeQuery(readQuery);
			DisposeQuery(sendQuery);
		}

		private TzCommandError RunHandler()
		{
			MethodInfo method;
			if (dictHandlers.ContainsKey(cmdInfo.cmd) || !bllHandlers.TryGetValue(cmdInfo.cmd, out method))
				return CmdHandler();
			try
			{
				object[] args = method.GetParameters().Select(p => p.ParameterType == typeof(DataSet) ? (p.Name == "ds_in" ? ds_in : ds_out) : (object)this).ToArray();
				return (TzCommandError)method.Invoke(method.IsStatic ? null : this, args);
			}
			catch (TargetInvocationException exc)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exc.InnerException).Throw();
				throw;
			}
		}
	}
}
