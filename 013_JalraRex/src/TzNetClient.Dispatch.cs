using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxtaVik;

namespace JalraRex
{
	public sealed partial class TzNetClient
	{
		/// <summary>
		/// The bll handler of each command, by name: command X (or XCommand) is handled by bllX, a
		/// command named bllX by bllX; TzNetClient's own handlers first, then the static
		/// bllX(TzNetClient) handlers of the business classes (OnAT, OnPayment, ...).
		/// </summary>
		private static readonly Dictionary<TzCommand, MethodInfo> bllHandlers = FindBllHandlers();

		private static Dictionary<TzCommand, MethodInfo> FindBllHandlers()
		{
			Dictionary<string, MethodInfo> methods = typeof(TzNetClient)
				.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(m => m.Name.StartsWith("bll") && m.ReturnType == typeof(TzCommandError) && m.GetParameters().Length == 0)
				.Concat(typeof(TzNetClient).Assembly.GetTypes().Where(t => t.Namespace == typeof(TzNetClient).Namespace)
					.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					.Where(m => m.Name.StartsWith("bll") && m.ReturnType == typeof(TzCommandError)
						&& m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(TzNetClient)))
				.GroupBy(m => m.Name).ToDictionary(g => g.Key, g => g.First());
			Dictionary<TzCommand, MethodInfo> result = new Dictionary<TzCommand, MethodInfo>();
			foreach (string name in Enum.GetNames(typeof(TzCommand)))
			{
				string stem = name.EndsWith("Command") ? name.Substring(0, name.Length - "Command".Length) : name;
				MethodInfo method;
				if (methods.TryGetValue(name.StartsWith("bll") ? name : "bll" + name, out method) || methods.TryGetValue("bll" + stem, out method))
					result[(TzCommand)Enum.Parse(typeof(TzCommand), name)] = method;
			}
			return result;
		}

		/// <summary>
		/// Runs one queued query: checks the command (login, SSL, rights, client), opens the
		/// session's database work when the command's attribute asks for it, hands the command to
		/// its handler (one a plugin registered, else its bll handler) and sends the answer.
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
				result = CheckCommand();
				if (result == TzCommandError.tzNOR)
				{
					bool withSql = commandInfo.IsSqlConnection && isLogined;
					if (withSql)
						result = sqlHelper.InitSQL();
					if (result == TzCommandError.tzNOR)
						result = RunHandler();
					if (withSql)
						result = sqlHelper.DoneSQL(result);
				}
			}
			catch (Exception exc)
			{
				TzServer.LogException("TzNetClient.ProcessMethod", exc, true);
				result = TzCommandError.tzServerSysError;
			}
			cmdInfo.cmdResult = result;
			cmdInfo.endTime = DateTime.Now;
			if (!isSysLogin)
				server2.SendCmdInfoToSysSessions(cmdInfo);
			err = result;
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
				return (TzCommandError)(method.IsStatic ? method.Invoke(null, new object[] { this }) : method.Invoke(this, null));
			}
			catch (TargetInvocationException exc)
			{
				throw exc.InnerException;
			}
		}
	}
}
