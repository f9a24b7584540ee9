/*
 * Drives the settings pages of the main form: the tree view picks a page, and handlers behind it
 * load and save server, certificate, REST and database settings through the shared agent object.
 * Tree nodes carry EmptyTag or PanelTag objects whose payload (a log, an instance, a wizard
 * control) tells the handlers what a node stands for. GetInstanceByNode walks up the tree to find
 * which server instance a page belongs to. Selecting a page of another instance is cancelled,
 * remembered in the tree's Tag and replayed on the next Application.Idle once the instance has
 * been switched. The database grid and the dictInfoRows map from database ID to grid row are
 * rebuilt together, and control values are compared against agent.settings to flag unsaved changes
 * before Apply saves them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ServiceProcess;

using IxtaVik;
using PelriDor;
using TelbeNix;
using PelvaTor;
using System.Data;
using System.Drawing;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Security;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Security.Principal;
using RenvaVex;

namespace AlmeDex
{
    public partial class TzFormMain : TzForm
    {
        private void SetCertificate(bool set)
        {
            ICertificateManager certificateManager = new ServerCertificateManager(this, agent, agent.Instance);
            // The thumbprint is passed by ref, so the manager writes the new or cleared value
            // straight into agent.settings.certThumbprint. The SSL-only checkbox is touched only
            // when the manager reports success, and removing the certificate also unticks it, so
            // the form does not keep SSL-only ticked after the certificate is gone.
            if (certificateManager.SetCertificate(set, ref agent.settings.certThumbprint))
            {
                chb_OnlySSL.Enabled = set;
                if (!set) chb_OnlySSL.Checked = false;
            }
        }
        private bool SetSysCertificate(bool set)
        {
            // The user certificate manager is given a fresh account row that holds only the system
            // login name and the SysControl flag. On success the thumbprint lands in
            // agent.settings.sysCertThumbprint through the ref argument, and the manager's result
            // is returned unchanged.
            TzUserAccountDataRow row = new TzUserAccountDataRow();
            row[TzUserAccountFilter.AccountName].Value = agent.settings.sysLogin;
            row[TzUserAccountFrnFilter.SysControl].Value = true;
            ICertificateManager certificateManager = new UserCertificateManager(this, agent, row);
            return certificateManager.SetCertificate(set, ref agent.settings.sysCertThumbprint);
        }
        private bool SetRestCertificate(bool set)
        {
            ICertificateManager certificateManager = new RestServerSertificateManager(this, agent, agent.Instance);
            if (certificateManager.SetCertificate(set, ref agent.settings.restCertThumbprint))
            {
                // The host-REST checkbox is set between Lock and Unlock of lockRestSSL, while the
                // HTTPS checkbox is set after Unlock, so whatever that lock guards covers only the
                // first change.
                lockRestSSL.Lock();
                chb_HostRestApi.Checked = set;
                lockRestSSL.Unlock();
                chb_UseHttps.Checked = set;
                // A successful change in either direction marks the settings as not applied and
                // puts a pending-change marker on the Apply button.
                applyInfoProvider.SetError(btn_Apply, TzLocalization.CreateText(284297, "Rest API settings changed"));
                IsSettingApplied = false;
                // The result is true only when a certificate was installed. A successful removal
                // returns false, just like a failure: set=false with success gives false, and any
                // failure gives false.
                return set;
            }
            return false;
        }
        private void InitXMLWizardControl(Object obj)
        {
            TzXMLWizardControl selectedPanel = obj as TzXMLWizardControl;
            TzXMLWizardSettings settings = TzSettings.LoadSettings<TzXMLWizardSettings>(true);
            // The wizard reuses the agent's current connection (address, login, password, SSL and
            // thumbprint) and always runs as the system login.
            settings.ServerAddress = agent.Settings.ServerAddress;
            settings.LoginName = agent.Settings.LoginName;
            settings.Password = agent.Settings.Password;
            settings.UseSSL = agent.Settings.UseSSL;
            settings.CertThumbprint = agent.Settings.CertThumbprint;
            settings.IsSysLogin = true;
            // Any panel other than xml_Backup is treated as the restore wizard.
            settings.WizardType = selectedPanel == xml_Backup ? TzXMLWizardType.Backup : TzXMLWizardType.Restore;

            selectedPanel.ShowProcessButton = true;
            selectedPanel.Init(settings, agent, this);
            // Start receives two actions: the backup or restore action that matches WizardType,
            // followed by Select.
            selectedPanel.Start(new TzXMLWizardAction[] { settings.WizardType == TzXMLWizardType.Backup ? TzXMLWizardAction.Backup : TzXMLWizardAction.Restore, TzXMLWizardAction.Select });
        }
        private void GetLogs(Object obj)
        {
            FillLogs(FindNode("logs"), logViewer.GetLogInfos());
        }
        /// <summary>
        /// Reconciles the children of the logs node with the given logs by LogName. Existing nodes
        /// are reused, missing ones are added and leftovers are removed. Example: the tree has A
        /// and B and the logs are B and C, so B is reused and retagged, C is added, and A is
        /// removed.
        /// </summary>
        private void FillLogs(TreeNode node_logs, LogInfo[] logs)
        {
            // find existing logs
            Dictionary<string, TreeNode> dict = new Dictionary<string, TreeNode>();
            foreach (TreeNode node in node_logs.Nodes)
            {
                EmptyTag emptyTag = node.Tag as EmptyTag;
                // Children whose tag is not an EmptyTag holding a LogInfo are skipped here, so
                // they are never removed below.
                if (emptyTag != null && emptyTag.obj is LogInfo)
                {
                    dict.Add((emptyTag.obj as LogInfo).LogName, node);
                }
            }

            // add new logs or just change name
            foreach (LogInfo logInfo in logs)
            {
                logInfo.LogViewer = logViewer;
                TreeNode node = null;
                if (dict.ContainsKey(logInfo.LogName))
                {
                    node = dict[logInfo.LogName];
                    // Taking a matched node out of the dictionary means that, once the loop ends,
                    // the dictionary holds only nodes that have no log left.
                    dict.Remove(logInfo.LogName); // do not need anymore
                }
                else
                {
                    node = new TzTreeNode(logInfo.ToString());
                    node_logs.Nodes.Add(node);
                }
                // The tag is replaced on reused nodes as well, so every node ends up pointing at
                // the fresh LogInfo and its view. The node text is set only when the node is
                // created.
                node.Tag = new EmptyTag(logInfo.View, logInfo);
                // Every log node gets the same Name, the viewer's, which is what FindNodes
                // searches by.
                node.Name = logViewer.Name;
            }

            // remove all no needed logs
            foreach (TreeNode node in dict.Values)
                node.Remove();
        }
        private void SetInstance(Object obj)
        {
            // Anything that is not an ObbenixInstance is ignored. Otherwise the call takes the
            // same path as the instances-management page.
            ObbenixInstance Instance = obj as ObbenixInstance;
            if (Instance == null) return;
            instances_management_OnSetInstance(Instance);
        }
        /// <summary>
        /// A single match is returned even if it belongs to another instance. With several matches,
        /// as with the same page under each instance, the node whose ancestor instance is the
        /// agent's current ServerInstance wins. No match, or no match under the current instance,
        /// gives null.
        /// </summary>
        private TreeNode FindNode(String nodeName)
        {
            if (nodeName == null) return null;

            List<TreeNode> list = treeViewPanel.FindNodes(nodeName);
            if (list.Count == 1) return list[0];
            foreach (TreeNode node in list)
            {
                // GetInstanceByNode moves its ref argument up the tree, so a copy is passed to
                // keep the loop variable intact.
                TreeNode currentNode = node;
                ObbenixInstance nodeInstance = GetInstanceByNode(ref currentNode);
                if (nodeInstance != null && nodeInstance.NameIs(agent.ServerInstance)) return node;
            }
            return null;
        }
        /// <summary>
        /// Uses the same lookup rules as FindNode but selects the result. A null name clears the
        /// selection and counts as success. False means nothing matched under the current instance,
        /// and the selection is left as it was.
        /// </summary>
        private bool SelectNode(String nodeName)
        {
            if (nodeName == null)
            {
                treeViewPanel.SelectedNode = null;
                return true;
            }

            List<TreeNode> list = treeViewPanel.FindNodes(nodeName);
            if (list.Count == 1)
            {
                treeViewPanel.SelectedNode = list[0];
                return true;
            }
            foreach (TreeNode node in list)
            {
                TreeNode currentNode = node;
                ObbenixInstance nodeInstance = GetInstanceByNode(ref currentNode);
                if (nodeInstance != null && nodeInstance.NameIs(agent.ServerInstance))
                {
                    treeViewPanel.SelectedNode = node;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Walks up from the node to the nearest ancestor whose tag holds a ObbenixInstance. The
        /// ref parameter is left pointing at that ancestor, or at null when none is found, so
        /// callers pass a copy of their node.
        /// </summary>
        private ObbenixInstance GetInstanceByNode(ref TreeNode node)
        {
            if (node == null) return null;

            do
            {
                EmptyTag emptyTag = node.Tag as EmptyTag;
                if (emptyTag != null && emptyTag.obj is ObbenixInstance) return emptyTag.obj as ObbenixInstance;
                node = node.Parent;
            } while (node != null);

            return null;
        }
        private bool IsExistChanges()
        {
            // Server Port
            if (agent.settings.ip != cb_IP.Text) return true;
            // Ports are compared as text, so a text box holding "0080" against a stored 80 counts
            // as a change.
            if (agent.settings.port.ToString() != tb_Port.Text) return true;
            if (agent.settings.sysLogin != tb_SysLogin.Text) return true;
            if (agent.settings.allowRemoteConnections != chb_AgentRemoteConnections.Checked) return true;
            // For the three certificate checkboxes, the stored value is whether a thumbprint
            // exists. When "no thumbprint" equals "box ticked", the two disagree. Example: no
            // thumbprint (true) with the box ticked (true) gives true == true, so a change is
            // reported.
            if (string.IsNullOrEmpty(agent.settings.certThumbprint) == chb_UseSSLServer.Checked) return true;
            if (agent.settings.onlySSL != chb_OnlySSL.Checked) return true;
            if (string.IsNullOrEmpty(agent.settings.sysCertThumbprint) == chb_SAUseSSL.Checked) return true;
            if (agent.settings.hostRestApi != chb_HostRestApi.Checked) return true;
            if (agent.settings.hostWebApp != chb_HostWebApp.Checked) return true;
            if (string.IsNullOrEmpty(agent.settings.restCertThumbprint) == chb_UseHttps.Checked) return true;
            if (agent.settings.restAddress != cb_RestAddress.Text) return true;
            if (agent.settings.restApiPort.ToString() != tb_RestAPIPort.Text) return true;

            return false;
        }
        private bool Apply()
        {
            // Captured before saving, so the refresh check below reflects whether changes were
            // pending before this call.
            bool IsJustApplied = !IsSettingApplied;
            TreeNode node = treeViewPanel.SelectedNode;
            // A copy of the selected node is passed because the ref argument is moved. The
            // instance is null when the selection has no instance ancestor, and that null is
            // handed on to SaveServerSettings.
            ObbenixInstance instance = GetInstanceByNode(ref node);
            bool result = SaveServerSettings(instance);
            // The restore page's list is refreshed only when there were pending changes, the save
            // succeeded and that page is the one showing.
            if (IsJustApplied && result && treeViewPanel.SelectedPanel == db_Restore)
            {
                db_Restore.btn_Refresh.PerformClick();
            }
            return result;
        }
        private void ShrinkDB(ObbenixDB db, ShrinkDBQueryData data)
        {
            // The shrink request is built for db.ID and sent without waiting. Its outcome is
            // handled in ShrinkDBCallback.
            using (TzQuery query = data.ClientSend(db.ID))
            {
                agent.SendQueryAsync(null, query, ShrinkDBCallback);
            }
        }

        private void DeleteDB(ObbenixDB db, DeleteDBQueryData data)
        {
            // Unlike shrink, the delete request is built from the whole database object. Its
            // outcome is handled in DeleteDBCallback.
            using (TzQuery query = data.ClientSend(db))
            {
                agent.SendQueryAsync(null, query, DeleteDBCallback);
            }
        }
        void SelectDBRow(String dbID)
        {
            // An unknown ID leaves the grid selection unchanged.
            if (dictInfoRows.ContainsKey(dbID)) gridDB.SelectedRow = dictInfoRows[dbID];
        }
        private void Migrate(List<Guid> clientGUIDs = null, ObbenixDB migrateDB = null)
        {
            using (TzQuery zQuery = new TzQuery())
            {
                zQuery.Cmd = TzCommand.SetClientDatabase;
                using (TzQuery returnQuery = agent.ProcessQuery(zQuery))
                {
                    // Any error from the SetClientDatabase request ends the migration silently,
                    // with no dialog.
                    if (returnQuery.Result != TzCommandError.NO_ERROR) return;

                    ObbenixDB db = null;
                    TzRow row = gridDB.SelectedRow;
                    if (row != null) db = row.Tag as ObbenixDB;

                    using (TzFormDBClientMigration form = new TzFormDBClientMigration())
                    {
                        // The dialog receives the server's dataset, the database selected in the
                        // grid (possibly null), and the optional client GUIDs and target database.
                        form.ShowDialog(this, agent, returnQuery.DS, db, clientGUIDs, migrateDB);
                        // Settings are reloaded from the server after the dialog closes.
                        // Reselecting by ID keeps the same database highlighted if the reload
                        // replaced the rows.
                        agent.GetServerSettings();
                        if (db != null) SelectDBRow(db.ID);
                    }
                }
            }
        }
        private void FillDBSettings()
        {
            // The database node is retagged with a fresh PanelTag bound to GetDBInfo on every
            // rebuild.
            var pt = new PanelTag(obbenix_database, GetDBInfo, false);
            GetTreeNode("obbenix_database").Tag = pt;

            gridDB.BeginUpdate();
            // ID ends up holding the last database whose info reported an error, and that row is
            // selected once the grid is rebuilt. Example: if the second and fourth databases fail,
            // the fourth is selected.
            String ID = null;
            try
            {
                gridDB.Rows.Clear();
                dictInfoRows.Clear();
                int index = 1;
                List<TzRow> rows = new List<TzRow>();
                foreach (var db in agent.settings.dbSettings.Databases)
                {
                    TzRow row = gridDB.NewRow();
                    // The map and the grid are filled in step. Two databases with the same ID
                    // would make Add throw, and the finally block still ends the grid update.
                    dictInfoRows.Add(db.ID, row);
                    row.Tag = db;
                    row["num"].Value = index;
                    row["database"].Value = db.Database;
                    // IsInvalid colours the name red first. Cached server info below may then
                    // override that colour.
                    row["database"].ForeColor = db.IsInvalid ? Color.Red : Color.Black;
                    row["instance"].Value = db.Instance;
                    row["active"].Value = !db.IsInactive;
                    row["countUsers"].Value = null;
                    row["countClients"].Value = null;
                    row["dbSize"].Value = null;
                    row["state"].ForeColor = Color.Black;
                    row["state"].Value = null;

                    // When no cached info exists, the counts, size and state cells stay empty.
                    // When info exists, the counts are copied into the database object even if the
                    // info reports an error.
                    SystemDBInfoQueryData data = agent.FindDBInfo(db.ID);
                    if (data != null)
                    {
                        db.CountUsers = data.countUsers;
                        db.CountClients = data.countClients;
                        if (data.err == TzCommandError.NO_ERROR)
                        {
                            row["database"].ForeColor = Color.Black;
                            row["countUsers"].Value = data.countUsers;
                            row["countClients"].Value = data.countClients;
                            row["dbSize"].Value = data.dbSize;
                            row["state"].ForeColor = Color.Black;
                            row["state"].Value = "OK";
                        }
                        else
                        {
                            ID = data.dbID;
                            row["database"].ForeColor = Color.Red;
                            row["state"].ForeColor = Color.Red;
                            row["state"].Value = data.errMessage;
                        }
                    }
                    gridDBSetEditable(row);
                    rows.Add(row);
                    index++;
                }
                // All rows are added in one AddRange inside BeginUpdate, so the grid redraws once.
                gridDB.Rows.AddRange(rows);
            }
            finally
            {
                gridDB.EndUpdate();
                // Selection happens after EndUpdate, so the grid is fully populated when the error
                // row is chosen.
                if (ID != null) SelectDBRow(ID);
            }
        }
        private string GetWebUrl()
        {
            string ipAddress = cb_RestAddress.Text;
            if (ipAddress == "*") ipAddress = agent.ServerIP;
            return string.Format("{0}://{1}:{2}/", chb_UseHttps.Checked ? "https" : "http", ipAddress, tb_RestAPIPort.Text);
        }
        private void BackupClick()
        {
            // The page is given the agent and the current database settings before its server list
            // is filled. The restore handler below follows the same order.
            db_Backup.FillData(agent, agent.settings.dbSettings);
            db_Backup.FillServers();
        }
        private void RestoreClick()
        {
            db_Restore.FillData(agent, agent.settings.dbSettings);
            db_Restore.FillServers();
        }
        private void NewDB(ObbenixDB _db)
        {
            // A database whose ID is already in the grid is rejected with a warning and nothing is
            // saved.
            if (dictInfoRows.ContainsKey(_db.ID))
            {
                MessageBox.Show(this, String.Format("Database {0} allready registered", _db), "Register DB", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            ShrinkDBQueryData shrinkQuery = new ShrinkDBQueryData();
            gridDB.BeginUpdate();
            try
            {
                TzRow row = gridDB.NewRow();
                row.Tag = _db;
                // The new row is marked " * " and most of its cells are locked until the settings
                // are saved and the grid is rebuilt.
                row["num"].Value = " * ";
                row["num"].Editable = false;
                row["database"].Value = _db.Database;
                row["instance"].Value = _db.Instance;
                row["instance"].Editable = false;
                row["active"].Value = !_db.IsInactive;
                row["active"].Editable = true;
                row["state"].Editable = false;
                row["dbSize"].Editable = false;

                gridDB.Rows.Add(row);
                // Each new database is tagged with a fresh ShrinkDBQueryData.
                _db.Tag = shrinkQuery;
                dictInfoRows.Add(_db.ID, row);
            }
            finally
            {
                gridDB.EndUpdate();
            }

            // The database is added to the stored settings first, and Apply then saves them.
            agent.settings.dbSettings.AddDB(_db, true);
            if (Apply())
            {
                SelectDBRow(_db.ID);
                // The database is read back from dbSettings by ID, so the client count checked
                // below comes from the stored settings rather than the object that was passed in.
                _db = agent.settings.dbSettings.GetDB(_db.ID);
                // Migration is offered only when the new database has no clients and at least one
                // other database exists. Example: with Databases.Count equal to 1, no prompt is
                // shown.
                if ((_db.CountClients == 0) && (agent.settings.dbSettings.Databases.Count > 1)
                    && MessageBox.Show(this, "Do you want to migrate clients into a new database", "Import clients", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    Migrate(null, _db);
                }
            }
        }
        private void RefreshDB(ObbenixDB _db, ObbenixDB currDB)
        {
            // _db holds the edited values and currDB the registered database. If the ID changed
            // and the new ID is already taken, the edit is refused. Otherwise the old ID's map
            // entry is dropped.
            if (!TzIxtaVikHelper.EqualNoCase(currDB.ID, _db.ID))
            {
                if (dictInfoRows.ContainsKey(_db.ID))
                {
                    MessageBox.Show(this, String.Format("Database {0} allready registered", _db), "DB Properties", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                dictInfoRows.Remove(currDB.ID);
            }
            gridDB.BeginUpdate();
            try
            {
                // The selected row is taken to be currDB's row, and its statistics are cleared
                // until fresh info arrives.
                TzRow row = gridDB.SelectedRow;
                if (row != null)
                {
                    row.Tag = _db;
                    row["num"].Value = "*";
                    row["database"].Value = _db.Database;
                    row["instance"].Value = _db.Instance;
                    row["database"].ForeColor = Color.Black;
                    row["countUsers"].Value = null;
                    row["countClients"].Value = null;
                    row["dbSize"].Value = null;
                    row["state"].ForeColor = Color.Black;
                    row["state"].Value = null;
                    row["active"].Value = !_db.IsInactive;
                }
            }
            finally
            {
                gridDB.EndUpdate();
            }
            // If CheckDB fails, the grid already shows the edited values but the stored settings
            // are left untouched. currDB takes the edited values and is saved only after the check
            // passes.
            if (agent.CheckDB(this, _db, out _, true) != TzCommandError.NO_ERROR) return;
            currDB.Import(_db);
            Apply();
        }
        private void RefreshDatabases()
        {
            // The selected database is remembered before the reload so the same ID can be
            // reselected afterwards.
            var oldDb = (gridDB.SelectedRow == null) ? null : gridDB.SelectedRow.Tag as ObbenixDB;
            agent.GetServerSettings();
            if (oldDb != null) SelectDBRow(oldDb.ID);
        }
        private void NewInstance(String instanceName)
        {
            ObbenixInstance instance = ObbenixInstance.FindInstance(instanceName);
            if (instance != null)
            {
                MessageBox.Show(this, String.Format("OBBENIX ServerAgant {0} allready exists", instance), "New OBBENIX ServerAgant", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

        }
        private async void btn_State_Click(object sender, EventArgs e)
        {
            await agent.GetServerState();
        }
        private async void btn_Start_Click(object sender, EventArgs e)
        {
            // Both buttons use SetServerState with false as the first argument. The second
            // argument is true for Start and false for Stop.
            await agent.SetServerState(false, true);
        }
        private async void btn_Stop_Click(object sender, EventArgs e)
        {
            await agent.SetServerState(false, false);
        }
        private async void ll_UpdateObbenix_Clicked(object sender, EventArgs e)
        {
            await agent.CheckForUpdates(this, true);
        }
        private void instances_management_OnRemoveInstance(ObbenixInstance instance)
        {
            // Removing an instance calls DeleteSLP with that instance's serverAddress.
            agent.AgentSettings.DeleteSLP(instance.serverAddress);
        }
        private void instances_management_OnSetInstance(ObbenixInstance instance)
        {
            // The form switches only when the chosen instance differs from the current one.
            if (!instance.NameIs(agent.ServerInstance)) SetInstance(instance.Name);
        }
        private void instances_management_OnStopInstance(ObbenixInstance instance)
        {
            // This only matters when the current instance is stopped. A replacement is chosen
            // among the other running items that have IsInstance set. The last-used instance is
            // preferred, otherwise the last running one in list order. Example: with B and C
            // running and lastServerInstance B, B is chosen; with neither last-used, C is chosen.
            // If none is running, no switch happens.
            if (instance.NameIs(agent.ServerInstance))
            {
                ObbenixInstance newInstance = null;
                ObbenixInstance runInstance = null;
                foreach (ObbenixInstance item in agent.obbenixInstances)
                {
                    if (item == instance) continue;
                    if (!item.IsInstance || !item.IsRunning) continue;
                    if (item.NameIs(agent.lastServerInstance)) newInstance = item;
                    runInstance = item;
                }
                instance = (newInstance != null) ? newInstance : runInstance;
                if (instance != null) agent.UseInstanceSettings(instance);
            }
        }
        private void treeViewPanel_BeforeSelectedChanged(object sender, TreeViewCancelEventArgs e)
        {

            TreeNode node = treeViewPanel.SelectedNode;
            if (node != null)
            {
                // Before leaving an XML wizard page, its wizard settings are saved.
                if (node.Name == "xml_Backup" || node.Name == "xml_Restore")
                {
                    ((node.Tag as EmptyTag).obj as TzXMLWizardControl).Settings.Save(false);
                }
            }

            node = e.Node;
            // Changes are checked before the instance lookup, so the prompt and the flag below
            // both use this one result.
            bool existChanges = IsExistChanges();
            ObbenixInstance nodeInstance = GetInstanceByNode(ref node);
            // When the target page belongs to another instance, the user may save the current
            // instance's changes. The selection is then cancelled, and the page name and instance
            // name are stored in the tree's Tag. The switch and reselection run in the Idle
            // handler instead of inside this event.
            if (nodeInstance != null && !nodeInstance.NameIs(agent.ServerInstance))
            {
                if (existChanges)
                {
                    TreeNode selectedNode = treeViewPanel.SelectedNode;
                    ObbenixInstance selectedInstance = GetInstanceByNode(ref selectedNode);
                    if (MessageBox.Show(this, TzLocalization.CreateToolTipText(284275, "Server settings has been changed. Do you want to save changes?"), TzLocalization.CreateText(284275, "Save server settings"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        SaveServerSettings(selectedInstance);
                    }
                }
                treeViewPanel.Tag = new Tuple<String, String>(e.Node.Name, nodeInstance.Name);
                e.Cancel = true;
                Application.Idle += treeViewPanel_BeforeSelectedChanged_Application_Idle;
                return;
            }
            // The non-short-circuit & is harmless here because existChanges is already computed.
            // The unsaved marker is set only while lockControls is unlocked.
            if (lockControls.Unlocked & existChanges)
            {
                applyInfoProvider.SetError(btn_Apply, TzLocalization.CreateText(284293, "Server settings changed"));
                IsSettingApplied = false;
            }
        }
        private void treeViewPanel_BeforeSelectedChanged_Application_Idle(object sender, EventArgs e)
        {
            // The handler unsubscribes first, so it runs once for each deferred switch.
            Application.Idle -= treeViewPanel_BeforeSelectedChanged_Application_Idle;
            if (treeViewPanel.Tag != null)
            {
                Tuple<String, String> pair = treeViewPanel.Tag as Tuple<String, String>;
                treeViewPanel.Tag = null;

                String instanceName = pair.Item2;
                if (SetInstance(instanceName))
                {
                    // After the switch, FindNode prefers the node under the new current instance.
                    // If nothing matches, the result is null and the selection is cleared.
                    treeViewPanel.SelectedNode = FindNode(pair.Item1);
                }
            }
        }
        private void treeViewPanel_AfterSelectedChanged(object sender, TreeViewEventArgs e)
        {
            if (e.Node == null) return;
            // Only the automation and database pages reload data on selection. HelpProcessing runs
            // for every non-null node.
            switch (e.Node.Name)
            {
                case "automation":
                    automationControl.GetData();
                    break;
                case "obbenix_database":
                    RefreshDatabases();
                    break;
            }
            HelpProcessing();
        }
        private void tsi_Server_Click(object sender, EventArgs e)
        {
            // The certificate is shown only when an agent exists and its connection uses SSL.
            if (agent != null)
                if (agent.IsSSL)
                    TzTypesSettings.ShowCertificate(agent.ServerCertThumbprint);
        }
        private void btn_Connect_Click(object sender, EventArgs e)
        {
            agent.LoginServer(false);
        }
        private void btn_Disconnect_Click(object sender, EventArgs e)
        {
            agent.LogoutServer(false);
        }
        private void btn_Apply_Click(object sender, System.EventArgs e)
        {
            Apply();
        }
        private void btn_Save_Click(object sender, System.EventArgs e)
        {
            bool result = Apply();
            // A failed Apply leaves DialogResult at None, so a modal dialog stays open. A
            // non-modal form closes either way.
            DialogResult = result ? DialogResult.OK : DialogResult.None;
            if (!Modal) Close();
        }
        private void btn_Cancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            // For a modal dialog, setting DialogResult is what closes it. A non-modal form is
            // closed explicitly.
            if (!Modal) Close();
        }
        private void btn_ExecuteQuery_Click(object sender, System.EventArgs e)
        {
            // The grid is cleared first, so a failed query leaves it empty.
            dataGrid.DataSource = null;
            using (TzQuery Query = new TzQuery(this, TzCommand.ExecuteResultQuery))
            {
                // The SQL text travels as one row in a "Settings" table on the request's dataset.
                DataTable table = Query.DS.Tables.Add("Settings");
                table.Columns.Add("sqlQuery", typeof(string));
                DataRow row = table.NewRow();
                row["sqlQuery"] = rtb_SqlQuery.Text;
                table.Rows.Add(row);
                using (TzQuery returnQuery = agent.ProcessQuery(Query))
                {
                    if (returnQuery.Result == TzCommandError.NO_ERROR && returnQuery.DS.Tables.Contains("ResultTable"))
                    {
                        // A copy is bound so the grid does not keep a table that belongs to the
                        // returned query's dataset, which is disposed when the using block ends.
                        DataTable resultTable = returnQuery.DS.Tables["ResultTable"].Copy();
                        dataGrid.DataSource = resultTable;
                    }
                }
            }
        }
        private void btn_ChangeSysPassword_Click(object sender, EventArgs e)
        {
            ChangeSysPassword();
        }
        private void btn_SysOK_Click(object sender, EventArgs e)
        {
            using (TzQuery Query = new TzQuery(TzCommand.ChangeSysLoginPass))
            {
                DataTable table = Query.DS.Tables.Add("SystemLogin");
                table.Columns.Add("password", typeof(String));
                table.Columns.Add("newPassword", typeof(String));
                table.Columns.Add("verifyPassword", typeof(String));
                table.Columns.Add("installCode", typeof(String));
                DataRow row = table.NewRow();
                // The three password fields are trimmed before sending, and the license install
                // code goes along with them.
                row["password"] = tb_SysPassword.Text.Trim();
                row["newPassword"] = tb_NewSysPassword.Text.Trim();
                row["verifyPassword"] = tb_VerifyNewSysPassword.Text.Trim();
                row["installCode"] = TzLicenseManager.LicenseInstance.NativeInstallCode;
                table.Rows.Add(row);

                using (TzQuery returnQuery = agent.ProcessQuery(Query, false))
                {
                    if (returnQuery.Result == TzCommandError.NO_ERROR)
                    {
                        DataTable returnTable = returnQuery.DS.Tables["Info"];
                        // On success, the new passkey from the first Info row replaces the agent's
                        // passkey and is saved with the login entry before the panel hides.
                        agent.PassKey = (String)returnTable.Rows[0]["passkey"];
                        agent.AgentSettings.AddSLP(agent.ServerAddress, agent.LoginName, agent.PassKey, agent.CertThumbprint, true, agent.UseSSL, true, true);
                        agent.AgentSettings.Save(false);
                        btn_ChangeSysPassword.Focus();
                        panelSysPassword.Visible = false;
                        return;
                    }
                    // For the two known password errors, focus moves to the field to correct
                    // before the message is shown in the panel.
                    switch (returnQuery.Result)
                    {
                        case TzCommandError.InvalidSysPassword:
                            tb_SysPassword.Focus();
                            break;
                        case TzCommandError.SysPasswordMismatch:
                            tb_NewSysPassword.Focus();
                            break;
                    }
                    returnQuery.ShowMessage(panelSysPassword);
                }
            }
        }
        private void btn_SysCancel_Click(object sender, EventArgs e)
        {
            btn_ChangeSysPassword.Focus();
            panelSysPassword.Visible = false;
        }
        private void dataGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Grid data errors are swallowed, so a bad cell value raises no exception.
            e.ThrowException = false;
        }
    }
}
