/*
 * Schedules and runs stored automation tasks. Start loads the task list from file, then a
 * background loop wakes every minute, or when signalled, and starts due tasks on pool threads,
 * with up to ACTIVE_ACTION_COUNT running at once. Three locks guard the shared state: SyncRoot
 * guards the task list, dictTaskThreadsObj guards the map of running tasks, and
 * automationClientsObj guards the subscriber list. When a server is present, each run logs on
 * through an internal net client, executes the task's action, then records the outcome, saves the
 * file, pushes the task list to subscribers and wakes the loop.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using IxtaVik;
using TelbeNix;

#endregion

namespace RenvaVex
{
	public class AutomationManager
	{
		/// <summary>
		/// Cap on concurrent runs, compared in ThreadMethod against the number of tasks flagged
		/// IsExecuting; being static, it is shared by every instance.
		/// </summary>
		public static int ACTIVE_ACTION_COUNT = 2;
		/// <summary>
		/// The loop's idle wait: 60000 ms.
		/// </summary>
		private int Period { get { return (int)TimeSpan.FromMinutes(1).TotalMilliseconds; } }

		/// <summary>
		/// Stays null for the parameterless constructors. Execute then skips logon and passes a
		/// null client to the action, errors are rethrown instead of logged, and no subscriber
		/// receives updates.
		/// </summary>
		private JalraRex.TzServer server;

		public List<AutomationTask> Tasks { get { return _tasks; } }
		private string filePath = TzTypesSettings.TasksPath;
		private List<AutomationTask> _tasks = new List<AutomationTask>();
		private object SyncRoot = new object();

		public AutomationManager() : this(true) { }
		public AutomationManager(bool withLog) { this.withLog = withLog; }
		public AutomationManager(JalraRex.TzServer server) : this(true) { this.server = server; }

		public void Subscribe(INetClient TZ_CI, bool clientMode)
		{
			lock (automationClientsObj)
			{
				// SingleOrDefault would throw on two entries with one ID; Subscribe replaces any
				// existing entry, so at most one is kept per ID and a resubscribe updates its
				// clientMode.
				var clientObj = automationClients.Where(t => t.NetClient.ID == TZ_CI.ID).SingleOrDefault();
				if (clientObj != null) automationClients.Remove(clientObj);
				automationClients.Add(new TaskSubscriber(TZ_CI, clientMode));
			}
		}
		public void Unsubscribe(INetClient TZ_CI)
		{
			lock (automationClientsObj)
			{
				var clientObj = automationClients.Where(t => t.NetClient.ID == TZ_CI.ID).SingleOrDefault();
				if (clientObj != null) automationClients.Remove(clientObj);
			}
		}

		public void Start()
		{
			// The file is loaded before the loop starts; a missing file leaves the current list
			// untouched.
			LoadFromFile(filePath);
			workThread = new Thread(ThreadMethod);
			workThread.IsBackground = true;
			workThread.Name = "AutomationManagerThread";
			workThread.SetApartmentState(ApartmentState.STA);
			workThread.Start();
		}

		public void Stop()
		{
			// Clearing the flag and setting the event wakes the loop from WaitOne so it can leave
			// the while; Abort ends it if it is still alive.
			isRunning = false;
			if (syncEvent != null)
				syncEvent.Set();

			if (workThread != null && workThread.IsAlive)
				workThread.Abort();
		}

		public string SaveToXML(string clientName = null, ActionType[] actionFilter = null)
		{
			lock (SyncRoot)
			{
				// The name match ignores case, and actionFilter only takes effect when a client
				// name is given; otherwise every task is saved.
				if (!string.IsNullOrWhiteSpace(clientName))
				{
					if (actionFilter != null && actionFilter.Length > 0)
						return AutomationHelper.SaveTasks(this.Tasks.Where(t => StringComparer.OrdinalIgnoreCase.Compare(t.ClientName, clientName) == 0 && actionFilter.Contains(t.Settings.ActionType)).ToList());
					else
						return AutomationHelper.SaveTasks(this.Tasks.Where(t => StringComparer.OrdinalIgnoreCase.Compare(t.ClientName, clientName) == 0).ToList());
				}
				else
					return AutomationHelper.SaveTasks(this.Tasks);
			}
		}
		public void LoadFromXML(string tasks)
		{
			lock (SyncRoot)
			{
				// The list is cleared first, so if LoadTasks throws the list is left empty.
				this._tasks.Clear();
				this._tasks.AddRange(AutomationHelper.LoadTasks(tasks));
			}
		}

		public string SaveToFile()
		{
			return SaveToFile(filePath);
		}
		public string SaveToFile(string filePath)
		{
			// SaveToXML takes SyncRoot again; Monitor locks are reentrant on one thread, as they
			// are when EditTask calls this while holding the lock.
			lock (SyncRoot)
			{
				string fileTasks = SaveToXML();

				File.WriteAllText(filePath, fileTasks, Encoding.UTF8);
				return fileTasks;
			}
		}
		public bool LoadFromFile(string filePath)
		{
			if (File.Exists(filePath))
			{
				lock (SyncRoot)
				{
					string fileTasks = File.ReadAllText(filePath);
					this._tasks.Clear();
					// A file that cannot be parsed leaves the list empty and still returns true; its
					// error is logged and the file is kept as <file>.bak, since the next save
					// overwrites it. Only a missing file returns false.
					try { this._tasks.AddRange(AutomationHelper.LoadTasks(fileTasks)); }
					catch (Exception ex)
					{
						File.Copy(filePath, filePath + ".bak", true);
						JalraRex.TzServer.LogException("AutomationManager.LoadFromFile", ex, true);
						return true;
					}
					finally
					{
						// Runs whether or not parsing failed, so tasks saved mid-run become
						// pending again; otherwise GetPendingTasks would skip them forever.
						foreach (var task in this.Tasks)
							task.IsExecuting = false;
					}
					return true;
				}
			}
			else
				return false;
		}

		public void EditTask(AutomationTask newTask)
		{
			lock (SyncRoot)
			{
				// An empty ID marks a new task and gets a fresh Guid. A known ID replaces the
				// stored task, and an unknown ID is simply added.
				if (newTask.ID == Guid.Empty)
					newTask.ID = Guid.NewGuid();
				else
				{
					var oldTask = Tasks.Where(t => t.ID == newTask.ID).SingleOrDefault();
					if (oldTask != null)
						Tasks.Remove(oldTask);
				}
				Tasks.Add(newTask);
				SaveToFile();
			}
			// Subscribers are notified after the lock is released.
			SendTasks();
		}
		public void DeleteTasks(List<AutomationTask> tasks)
		{
			lock (SyncRoot)
			{
				foreach (var task in tasks)
				{
					var oldTask = Tasks.Where(t => t.ID == task.ID).SingleOrDefault();
					if (oldTask != null)
						Tasks.Remove(oldTask);
				}
				SaveToFile();
			}
			SendTasks();
		}

		public List<AutomationTask> GetPendingTasks()
		{
			List<AutomationTask> tasksList = null;
			lock (SyncRoot)
			{
				// Due tasks, earliest first.
				tasksList = Tasks.Where(t => t.ExecutionDate <= DateTime.Now && !t.IsExecuting).OrderBy(t => t.ExecutionDate).ToList();
			}
			lock (dictTaskThreadsObj)
				tasksList = tasksList.Where(t => !this.dictTasks.ContainsKey(t.ID)).ToList();
			return tasksList;
		}
		public List<AutomationTask> GetExecutingTasks()
		{
			lock (SyncRoot)
				return Tasks.Where(t => t.IsExecuting).OrderBy(t => t.ExecutionDate).ToList();
		}

		public void ExecuteAsync(AutomationTask task)
		{
			lock (dictTaskThreadsObj)
				if (!dictTasks.ContainsKey(task.ID))
					this.dictTasks.Add(task.ID, null);

			ThreadPool.QueueUserWorkItem(state =>
				{
					if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
						Thread.CurrentThread.Name = "AutomationQueueUserWorkItemThread";
					this.Execute(task);
				});
		}
		/// <summary>
		/// Called directly with a server present and no queued entry, the action is not run: the
		/// check after logon returns, and finally still records the run.
		/// </summary>
		public void Execute(AutomationTask task)
		{
			JalraRex.TzNetClient TZ_CI = null;
			DateTime startDate = DateTime.Now;
			string fileSettings = null;
			IAutomationAction action;
			try
			{
				if (task.Settings == null)
					throw new ArgumentNullException("Action is not assigned");

				action = GetAction(task);

				// Set before SendTasks so subscribers see the task as running.
				task.IsExecuting = true;
				task.IsLastSuccessfull = false;
				SendTasks();

				if (this.server != null)
				{
					TZ_CI = (JalraRex.TzNetClient)this.server.CreateNetClient(null, false);
					if (TZ_CI == null)
						throw new ArgumentNullException("TZ_CI is null");

					TZ_CI.isInternal = true;
					using (var query = TZ_CI.CreateQuery(TzCommand.Logon))
					{
						query.QueryType = TzQueryType.Server;
						var dtLogin = query.DS.Tables.Add("Settings");
						dtLogin.NewRow();
						dtLogin.Columns.Add("clientName", typeof(string));
						dtLogin.Columns.Add("fiscalYearName", typeof(string));
						dtLogin.Rows.Add(new object[] { task.ClientName, string.IsNullOrWhiteSpace(task.FiscalYearName) ? string.Empty : task.FiscalYearName });
						using (var result = ((IQueryManager)TZ_CI).ProcessQuery(query, false, null))
							if (result.Result != TzCommandError.NoError)
							{
								task.IsLastSuccessfull = false;
								task.LastError = TzLocalization.GetEnumText(result.Result);
								// Leaving here still runs finally, which logs, saves and
								// broadcasts the logon error.
								return;
							}
					}

					lock (dictTaskThreadsObj)
					{
						if (!dictTasks.ContainsKey(task.ID))
							return;
						// Gives Abort access to this thread and client.
						dictTasks[task.ID] = new TaskData(Thread.CurrentThread, TZ_CI);
					}
				}
				action.Execute(this, task.Settings, TZ_CI, out fileSettings);

				task.IsLastSuccessfull = true;
				task.LastError = "";
			}
			catch (ThreadAbortException)
			{
				// Raised by Abort. The runtime rethrows it after this block, but finally still
				// records the run.
				task.IsLastSuccessfull = false;
				task.LastError = "Canceled";
			}
			catch (Exception ex)
			{
				task.IsLastSuccessfull = false;
				task.LastError = GetExceptionMessage(ex);
				// Without a server, the exception reaches the caller after finally has run.
				if (server != null)
					JalraRex.TzServer.LogException("AutomationManager.Execute", ex, false);
				else
					throw;
			}
			finally
			{
				if (TZ_CI != null)
					TZ_CI.Close();
				// Removing the entry lets the task be picked up again once it is due. Setting the
				// event lets the loop fill the freed slot without waiting out the minute.
				lock (dictTaskThreadsObj)
					if (dictTasks.ContainsKey(task.ID))
						dictTasks.Remove(task.ID);
				task.IsExecuting = false;
				task.LastExecution = DateTime.Now;
				LogTask(task, startDate, fileSettings);
				SaveToFile();
				SendTasks();
				if (syncEvent != null)
					syncEvent.Set();
			}
		}
		/// <summary>
		/// Only runs whose entry has been filled in can be stopped; a null placeholder does
		/// nothing. A query in progress is aborted through the client; otherwise the worker thread
		/// is aborted.
		/// </summary>
		public void Abort(AutomationTask task)
		{
			TaskData taskData = null;
			lock (dictTaskThreadsObj)
				if (dictTasks.ContainsKey(task.ID))
					taskData = dictTasks[task.ID];

			if (taskData != null)
			{
				if (taskData.TZ_CI.IsProcessing)
					taskData.TZ_CI.Abort();
				else if (taskData.thread.IsAlive)
					taskData.thread.Abort();
			}
		}

		public IAutomationAction GetAction(AutomationTask task)
		{
			if (task.Settings == null)
				throw new ArgumentNullException("Action is not assigned");

			return GetActionFromSettings(task);
		}
		public IAutomationAction GetActionFromSettings(AutomationTask task)
		{
			var action = AutomationHelper.GetActionFromSettings(task);
			// The as cast yields null for an object that is not an IAutomationAction; Execute then
			// fails when it calls it, and that failure is recorded like any other error.
			return action as IAutomationAction;
		}


		private object dictTaskThreadsObj = new object();
		private Dictionary<Guid, TaskData> dictTasks = new Dictionary<Guid, TaskData>();
		public class TaskData
		{
			public readonly Thread thread;
			public readonly INetClient TZ_CI;
			public TaskData(Thread thread, INetClient TZ_CI)
			{
				this.thread = thread;
				this.TZ_CI = TZ_CI;
			}
		}

		private AutoResetEvent syncEvent = new AutoResetEvent(false);
		private volatile bool isRunning;
		private Thread workThread;
		private void ThreadMethod()
		{
			isRunning = true;
			while (isRunning)
			{
				try
				{
					int executingTaskCount = GetExecutingTasks().Count;
					if (executingTaskCount < ACTIVE_ACTION_COUNT)
					{
						var pendingTasks = GetPendingTasks();
						// Example: with the cap at 2 and one task executing, i = 1, so at most the
						// earliest pending task is dispatched.
						for (int i = ACTIVE_ACTION_COUNT - executingTaskCount, j = 0; j < i && j < pendingTasks.Count; j++)
							ExecuteAsync(pendingTasks[j]);
					}
					syncEvent.WaitOne(Period);
				}
				catch (ThreadAbortException) { } // Ignore
				catch (Exception ex)
				{
					// With a server, the error is logged and the loop continues; without one, it
					// escapes and ends the thread.
					if (server != null)
						JalraRex.TzServer.LogException("AutomationManager.ThreadMethod", ex, true);
					else
						throw;
				}
			}
		}

		private object automationClientsObj = new object();
		private List<TaskSubscriber> automationClients = new List<TaskSubscriber>();
		private class TaskSubscriber
		{
			public readonly INetClient NetClient;
			public readonly bool ClientMode;
			public TaskSubscriber(INetClient netClient, bool clientMode)
			{
				this.NetClient = netClient;
				this.ClientMode = clientMode;
			}
		}
		private List<TaskSubscriber> GetTaskSubscribers()
		{
			lock (automationClientsObj)
			{
				if (server == null || automationClients.Count == 0)
					return new List<TaskSubscriber>();

				var aliveClients = server.GetAllClients();
				// Only subscribers whose client the server still lists get updates; stale entries
				// stay in the list but are filtered out here.
				return automationClients.Where(ts => aliveClients.Contains(ts.NetClient)).ToList();
			}
		}
		private void SendTasks()
		{
			foreach (var client in GetTaskSubscribers())
				using (var query = client.NetClient.CreateQuery(TzCommand.AutomationGetTasks))
				{
					query.QueryType = TzQueryType.Server;

					var dtLogin = query.DS.Tables.Add("Settings");
					dtLogin.Columns.Add("clientMode", typeof(bool));
					var row = dtLogin.NewRow();
					row["clientMode"] = client.ClientMode;
					dtLogin.Rows.Add(row);

					// The task list is built locally and sent only when building it succeeded.
					query.Result = JalraRex.OnAutomation.GetTasks(client.NetClient, query.DS, client.ClientMode);
					if (query.Result == TzCommandError.NoError)
						client.NetClient.SendQuery(query);
				}
		}
		public void SendMessage(string message)
		{
			foreach (var client in GetTaskSubscribers())
				client.NetClient.SendMessage(message, TzCommandError.NoError);
		}

		private string GetExceptionMessage(Exception ex)
		{
			// Example: message "A" with inner exception "B" gives "A", a newline, then "B"; deeper
			// inner exceptions follow the same way.
			return ex.Message + (ex.InnerException == null ? string.Empty : Environment.NewLine + GetExceptionMessage(ex.InnerException));
		}

		bool withLog = true;
		/// <summary>
		/// Skipped when the manager was built with withLog false; FinishDate reads LastExecution,
		/// which Execute sets just before calling this.
		/// </summary>
		private void LogTask(AutomationTask task, DateTime startDate, string fileSettings)
		{
			if (!withLog)
				return;

			var logEntry = new AutomationLogEntry()
			{
				StartDate = startDate,
				FinishDate = task.LastExecution,
				IsSuccessful = task.IsLastSuccessfull,
				ErrorMessage = task.LastError,
				TaskName = task.Name,
				ClientName = task.ClientName,
				FileSettings = fileSettings == null ? null : Settings.Deserialize<IDMSReportFileSettings>(fileSettings),
			};
			// File settings are deserialized only when the action produced them.
			var logManager = new AutomationLogManager();
			logManager.SaveLogEntry(logEntry);
		}
	}
}
