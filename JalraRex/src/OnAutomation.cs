/*
 * Static command handlers for automation tasks. Most of them read a client request from ds_in,
 * check it with SQLTransaction.CheckOnInputValues, test access rights and hand the work to the
 * AutomationManager of the running TzServer. Tasks travel as serialized strings in a one-row
 * "Tasks" table. A Boolean "clientMode" in a "Settings" table picks the aaAutomationTasks or
 * aaAutomation access area, and when listing it limits the result to Client actions. bllGetTasks
 * subscribes the caller to the manager and bllEnd unsubscribes it; results go back as tables added
 * to ds_out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Security;
using System.Security.Principal;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.AccessControl;
using IxtaVik;
using ZenveRa;


using RenvaVex;
using TelbeNix;

using LanviRa;



using System.Net.Http;

using System.Net.Http.Headers;
using Microsoft.SharePoint.Client;

using System.IO.Compression;

namespace JalraRex
{
    public static class OnAutomation 
     {
        #region Properties
        /// <summary>
        /// Looked up on every access from the current TzServer singleton; returns null when no
        /// server instance exists.
        /// </summary>
        internal static AutomationManager Manager
        {
            get
            {
                if (TzServer.Instance != null)
                    return TzServer.Instance.AutomationManager;
                else
                    return null;
            }
        }
        #endregion

        #region blCommands



        /// <summary>
        /// Checks the Boolean clientMode, requires the list right in the matching area, subscribes
        /// the caller with that mode, then fills ds_out through GetTasks. Any failed check returns
        /// its error before the subscription happens.
        /// </summary>
        internal static TzCommandError bllGetTasks(TzNetClient TZ_CI)
        {
            TzCommandError result = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Settings", 1, "clientMode", "System.Boolean");
            if (result != TzCommandError.OK)
                return result;
            // The cast only succeeds because the check above has confirmed a Boolean clientMode
            // column.
            bool clientMode = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["clientMode"];
            if (clientMode)
            {
                if (!TZ_CI.Access(TzAccessArea.aaAutomationTasks, TzAccessMethod.amList))
                    return TzCommandError.ErrorInsufficientAccessRights;
            }
            else
            {
                if (!TZ_CI.Access(TzAccessArea.aaAutomation, TzAccessMethod.amList))
                    return TzCommandError.ErrorInsufficientAccessRights;
            }
            Manager.Subscribe(TZ_CI, clientMode);
            result = GetTasks(TZ_CI, TZ_CI.ds_out, clientMode);
            return result;
        }


        /// <summary>
        /// Only the ID of the deserialized task is used. The task that actually runs is the
        /// manager's own instance with that ID, so other contents sent by the client have no
        /// effect. An unknown ID does nothing and still returns OK.
        /// </summary>
        internal static TzCommandError bllExecuteTask(INetClient TZ_CI)
        {
            TzCommandError result = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Tasks", 1, "task", "System.String", -1);
            if (result != TzCommandError.OK)
                return result;
            DataTable dt = TZ_CI.ds_in.Tables["Tasks"];
            AutomationTask taskToExecute = AutomationTask.Deserialize(dt.Rows[0]["task"].ToString());
            // SingleOrDefault gives null when no task has the ID and throws
            // InvalidOperationException if two tasks share it.
            AutomationTask task = Manager.Tasks.SingleOrDefault(t => t.ID == taskToExecute.ID);
            if (task != null)
                Manager.ExecuteAsync(task);
            return result;
        }

        /// <summary>
        /// Works like bllExecuteTask: it matches the deserialized task by ID against the manager's
        /// tasks and aborts that instance, doing nothing for an unknown ID.
        /// </summary>
        internal static TzCommandError bllAbortTask(INetClient TZ_CI)
        {
            TzCommandError result = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Tasks", 1, "task", "System.String", -1);
            if (result != TzCommandError.OK)
                return result;
            DataTable dt = TZ_CI.ds_in.Tables["Tasks"];
            AutomationTask taskToExecute = AutomationTask.Deserialize(dt.Rows[0]["task"].ToString());
            AutomationTask task = Manager.Tasks.SingleOrDefault(t => t.ID == taskToExecute.ID);
            if (task != null)
                Manager.Abort(task);
            return result;
        }

        /// <summary>
        /// The "tasks" column holds one serialized list parsed by AutomationHelper.LoadTasks, not a
        /// single task. Both input tables are validated before the delete right is checked in the
        /// area that clientMode selects.
        /// </summary>
        internal static TzCommandError bllDeleteTasks(INetClient TZ_CI)
        {
            TzCommandError result = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Tasks", 1, "tasks", "System.String", -1);
            if (result != TzCommandError.OK)
                return result;
            result = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Settings", 1, "clientMode", "System.Boolean");
            if (result != TzCommandError.OK)
                return result;

            bool clientMode = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["clientMode"];
            if (clientMode)
            {
                if (!TZ_CI.Access(TzAccessArea.aaAutomationTasks, TzAccessMethod.amDelete))
                    return TzCommandError.ErrorInsufficientAccessRights;
            }
            else
            {
                if (!TZ_CI.Access(TzAccessArea.aaAutomation, TzAccessMethod.amDelete))
                    return TzCommandError.ErrorInsufficientAccessRights;
            }
            DataTable dt = TZ_CI.ds_in.Tables["Tasks"];
            List<AutomationTask> tasks = AutomationHelper.LoadTasks(dt.Rows[0]["tasks"].ToString());
            Manager.DeleteTasks(tasks);
            return result;
        }

        /// <summary>
        /// Insert and update share this command. The required right follows from the task's ID.
        /// </summary>
        internal static TzCommandError bllSaveTask(INetClient TZ_CI)
        {
            TzCommandError result = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Tasks", 1, "task", "System.String", -1);
            if (result != TzCommandError.OK)
                return result;
            result = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Settings", 1, "clientMode", "System.Boolean");
            if (result != TzCommandError.OK)
                return result;

            bool clientMode = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["clientMode"];

            DataTable dt = TZ_CI.ds_in.Tables["Tasks"];
            AutomationTask task  = AutomationTask.Deserialize(dt.Rows[0]["task"].ToString());

            if (clientMode)
            {
                // Guid.Empty marks a new task and needs amInsert; any other ID is an existing task
                // and needs amUpdate. For example, a task with ID Guid.Empty in client mode needs
                // aaAutomationTasks/amInsert.
                if (task.ID == Guid.Empty && !TZ_CI.Access(TzAccessArea.aaAutomationTasks, TzAccessMethod.amInsert))
                    return TzCommandError.ErrorInsufficientAccessRights;
                if (task.ID != Guid.Empty && !TZ_CI.Access(TzAccessArea.aaAutomationTasks, TzAccessMethod.amUpdate))
                    return TzCommandError.ErrorInsufficientAccessRights;
            }
            else
            {
                if (task.ID == Guid.Empty && !TZ_CI.Access(TzAccessArea.aaAutomation, TzAccessMethod.amInsert))
                    return TzCommandError.ErrorInsufficientAccessRights;
                if (task.ID != Guid.Empty && !TZ_CI.Access(TzAccessArea.aaAutomation, TzAccessMethod.amUpdate))
                    return TzCommandError.ErrorInsufficientAccessRights;
            }

            Manager.EditTask(task);
            return result;
        }

        /// <summary>
        /// Ends the subscription made by bllGetTasks and always reports OK.
        /// </summary>
        internal static TzCommandError bllEnd(INetClient TZ_CI)
        {
            Manager.Unsubscribe(TZ_CI);
            return TzCommandError.OK;
        }

        /// <summary>
        /// Builds three output tables: the database IDs, the clients visible to the login and all
        /// fiscal years of those clients. A non-system login sees only the clients assigned to it
        /// through its user-client entries.
        /// </summary>
        internal static TzCommandError GetAutomationData(TzNetClient TZ_CI)
        {

            List<TzDataRow> clients = TZ_CI.sqlHelper.ClientCache.Clients;

            if (!TZ_CI.IsSysLogin)
            {
                // userclients lesen
                IEnumerable<Guid> gids = TZ_CI.sqlHelper.UserClientCache.FindUserClients(TZ_CI.Login, Guid.Empty).Select(uc => uc[TzUserClientFrnFilter.guidid].GuidValue);
                // A HashSet turns the per-client membership test below into a constant-time lookup
                // instead of a scan of all assignments.
                HashSet<Guid> hashGuids = new HashSet<Guid>(gids);
                clients = clients.Where(c => hashGuids.Contains(c[TzClientFilter.guidid].GuidValue)).ToList();
            }
            // Sorted by trimmed name with the culture-sensitive string.CompareTo, so clients come
            // out alphabetically.
            clients.Sort((x, y) => x[TzClientFilter.name].StringTrimValue.CompareTo(y[TzClientFilter.name].StringTrimValue));
        
            TzDataTable dtClients = TzDataTable.FromList(clients, "Client");

            TzDataTable dtFiscalyears = new TzDataTable(TzTable.vfiscalyears);

            foreach (TzDataRow row in clients)
            {
               // Fiscal years come from each client's cached data and are appended in the same
               // sorted client order.
               ClientDataCache data = TZ_CI.sqlHelper.ClientCache.GetData(row[TzClientFilter.guidid].GuidValue);
               dtFiscalyears.Rows.AddRows(data.FiscalYears); 
            }

            

            DataTable dtDataBases = new DataTable("DataBase");
            dtDataBases.Columns.Add("dbID");
            foreach (ObbenixDB db in TZ_CI.InstanceSettings.GetDatabases(true))
            {
                dtDataBases.Rows.Add(db.ID);
            }

            // The database table is added first, ahead of the client and fiscal-year tables.
            TZ_CI.AddOutTable(dtDataBases, null, true);

            TZ_CI.AddOutTable(dtClients);
            TZ_CI.AddOutTable(dtFiscalyears);

           


            return TzCommandError.OK;

        }


        /// <summary>
        /// Returns one "LogEntries" row per log entry of the caller's client, each entry serialized
        /// to a string with Settings.Serialize.
        /// </summary>
        internal static TzCommandError bllGetLog(INetClient TZ_CI)
        {

          
                DataTable dt = TZ_CI.ds_out.Tables.Add("LogEntries");
                dt.Columns.Add("logEntry", typeof(string));

                AutomationLogManager logManager = new AutomationLogManager();

                List<AutomationLogEntry> entries = logManager.GetLogs(TZ_CI.ClientName);

                foreach(AutomationLogEntry entry in entries)
                {
                    dt.Rows.Add(Settings.Serialize(entry));
                }

            
            return TzCommandError.OK;
        }


        /// <summary>
        /// Writes all tasks of the caller's client as one serialized string into a one-row "Tasks"
        /// table of ds. In client mode only ActionType.Client tasks pass the filter; otherwise null
        /// is passed as the filter. Always returns OK.
        /// </summary>
        internal static TzCommandError GetTasks(INetClient TZ_CI, DataSet ds, bool clientMode)
        {

            
            
            ActionType[] actionFilter = null;
            if (clientMode)
                actionFilter = new ActionType[] { ActionType.Client };

            TzCommandError error = TzCommandError.OK;

            DataTable tasksDt = new DataTable("Tasks");
            tasksDt.Columns.Add("tasks", typeof(string));
                
            tasksDt.Rows.Add(Manager.SaveToXML(TZ_CI.ClientName, actionFilter));
            ds.Tables.Add(tasksDt);

                

            return error;
        }





        /// <summary>
        /// Runs a single action directly from serialized settings. It needs the list right in
        /// either of the two automation areas, resolves the action through AutomationHelper and
        /// returns the error code from its OnExecute.
        /// </summary>
        internal static TzCommandError bllExecuteAction(TzNetClient TZ_CI)
        {
            if (!TZ_CI.Access(TzAccessArea.aaAutomation, TzAccessMethod.amList) && !TZ_CI.Access(TzAccessArea.aaAutomationTasks, TzAccessMethod.amList))
                return TzCommandError.ErrorInsufficientAccessRights;

            TzCommandError error = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Settings", 1, "settings", "System.String", -1);

            if (error != TzCommandError.OK)
                return error;

            IActionSettings settings = Settings.Deserialize((string)TZ_CI.ds_in.Tables["Settings"].Rows[0]["settings"]) as IActionSettings;
         
            
            IAutomationAction action = AutomationHelper.GetActionFromSettings(settings) as IAutomationAction;
      
                return (action as DatabaseJobAction).OnExecute(TZ_CI, settings);


        }

        #endregion
    }
}
