/*
 * Builds and refreshes the administration tree and the settings, database-grid and status controls
 * from the state held by `agent`. `FillObbenixInstances` and `FillData` move themselves onto the
 * UI thread, take their own lock and rebuild their part of the form. `FillDBInfo`, `GetDBInfo` and
 * the shrink and delete callbacks all write the same count, size and state cells of `gridDB`,
 * finding rows either through `dictInfoRows` by database ID or through each row's `ObbenixDB` tag.
 * Tree nodes carry `EmptyTag` objects that bind them to handlers such as `SetInstance`, the
 * `Refresh*` methods and the backup and restore actions. `SetInstance` switches the agent to
 * another server instance, starting it first if needed and logging back into the previous one when
 * the user gives up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using PelvaTor;
using TelbeNix;
using PelriDor;
using IxtaVik;
namespace AlmeDex
{
    public partial class TzFormMain : TzForm
    {
        /// <summary>
        /// Syncs the instance nodes under `node_fenvavik_administration` with
        /// `agent.obbenixInstances`. Instance nodes that already exist are kept as they are, a full
        /// subtree is built for each new instance, and instance nodes that no longer have a
        /// matching entry are removed at the end.
        /// </summary>
        internal void FillObbenixInstances()
        {
            // When called from another thread, the call is re-run synchronously on the UI thread
            // through `Invoke`, and this call returns without doing the work itself.
            if (InvokeRequired)
            {
                Invoke(new NullEventHandler(FillObbenixInstances));
                return;
            }

            // `lockInstances` is released in the `finally` block, so an exception while building
            // nodes does not leave it held.
            lockInstances.Lock();
            try
            {
                // Starts as the full set of existing instance nodes. Every node that is matched
                // below is taken out of this list, so only stale nodes remain for the removal loop
                // at the end.
                var prevInstances = treeViewPanel.FindNodes("instance_");

                if (agent != null)
                {
                    foreach (ObbenixInstance obbenixInstance in agent.obbenixInstances)
                    {
                        // Entries whose `IsInstance` is false get no tree node. If they had one
                        // before, it stays in `prevInstances` and is removed.
                        if (obbenixInstance.IsInstance)
                        {
                            TreeNode node_instance = treeViewPanel.FindNode($"instance_{obbenixInstance.Name}");
                            // The dictionary is new and empty for each instance and nothing in
                            // this method adds to it. Every `GetTreeNode` call below therefore
                            // takes the branch that creates a new node with the given name and
                            // text.
                            var dictMainNodes = new Dictionary<string, TreeNode>();

                            if (node_instance != null)
                            {
                                // An existing node is left untouched: its children, expansion and
                                // logs are not rebuilt. Taking it out of `prevInstances` only
                                // keeps it from being removed.
                                prevInstances.Remove(node_instance);
                            }
                            else
                            {
                                // Only a newly seen instance reaches this branch. Its node name is
                                // "instance_" plus the instance name, which is the key that
                                // `FindNode` looks up on later calls and in `GetTreeNode(string)`.
                                node_instance = GetTreeNode(dictMainNodes, $"instance_{obbenixInstance.Name}", TzLocalization.CreateText(284256, "Instance {0}", obbenixInstance));
                                node_instance.Tag = new EmptyTag(SetInstance, obbenixInstance);

                                var node_pg = GetTreeNode(dictMainNodes, "fenvavik", TzLocalization.CreateText(284119, "Obbenix Server"));
                                var node_network = GetTreeNode(dictMainNodes, "network_settings", TzLocalization.CreateText(284258, "Network Settings"));
                                var node_system = GetTreeNode(dictMainNodes, "system_login", TzLocalization.CreateText(284259, "System User"));

                                var node_backup_xml = GetTreeNode(dictMainNodes, "xml_Backup", TzLocalization.CreateText(284260, "XML Backup"));
                                node_backup_xml.Tag = new EmptyTag(InitXMLWizardControl, xml_Backup);
                                var node_restore_xml = GetTreeNode(dictMainNodes, "xml_Restore", TzLocalization.CreateText(284261, "XML Restore"));
                                node_restore_xml.Tag = new EmptyTag(InitXMLWizardControl, xml_Restore);
                                var node_xml = GetTreeNode(dictMainNodes, "xml_utilities", TzLocalization.CreateText(284262, "XML Backup / XML Restore"));
                                // The parent XML node is given the same wizard target as the
                                // Backup child, so selecting the parent opens the backup wizard.
                                node_xml.Tag = new EmptyTag(InitXMLWizardControl, xml_Backup);
                                // Since the node was just created it has no children yet, so both
                                // XML children are added here. The same pattern applies to the
                                // database node further down.
                                if (node_xml.Nodes.Count == 0)
                                {
                                    node_xml.Nodes.AddRange(new TreeNode[] { node_backup_xml, node_restore_xml });
                                }


                                var node_license = GetTreeNode(dictMainNodes, "license", TzLocalization.CreateText(284349, "Server License"));
                                node_license.Tag = new EmptyTag(licenseControl.ShowLicenseInfo);
                                var node_licenses = GetTreeNode(dictMainNodes, "licenses", TzLocalization.CreateText(284350, "Company Licenses"));
                                node_licenses.Tag = new EmptyTag(RefreshLicenses);

                                var node_licMgm = GetTreeNode(dictMainNodes, "licenseManagement", TzLocalization.CreateText(284263, "License Management"));
                                // The children are cleared before adding, so License Management
                                // ends up with exactly the two license nodes.
                                node_licMgm.Nodes.Clear();
                                node_licMgm.Nodes.Add(node_license);
                                node_licMgm.Nodes.Add(node_licenses);
                                node_licMgm.Expand();

                                var node_cmd = GetTreeNode(dictMainNodes, "commands", TzLocalization.CreateText(284267, "Commands"));
                                var node_log = GetTreeNode(dictMainNodes, "logs", TzLocalization.CreateText(284264, "Log Management"));
                                // The Log Management node gets its own `GetLogs` tag and has
                                // Commands as its only child.
                                node_log.Tag = new EmptyTag(GetLogs, "logs");
                                node_log.Nodes.Clear();
                                node_log.Nodes.Add(node_cmd);

                                var node_db = GetTreeNode(dictMainNodes, "obbenix_database", TzLocalization.CreateText(284265, "Database Management"));
                                var node_backupdb = GetTreeNode(dictMainNodes, "db_Backup", TzLocalization.CreateText(284291, "Backup"));
                                node_backupdb.Tag = new EmptyTag(BackupClick);
                                var node_restoredb = GetTreeNode(dictMainNodes, "db_Restore", TzLocalization.CreateText(284292, "Restore"));
                                node_restoredb.Tag = new EmptyTag(RestoreClick);
                                if (node_db.Nodes.Count == 0)
                                {
                                    node_db.Nodes.AddRange(new[] { node_backupdb, node_restoredb });
                                }

                                var node_user_mngm = GetTreeNode(dictMainNodes, "userManagement", TzLocalization.CreateText(284266, "User Management"));
                                node_user_mngm.Tag = new EmptyTag(RefreshUsers);
                                var node_users = GetTreeNode(dictMainNodes, "users", TzLocalization.CreateText(284351, "Users"));
                                node_users.Tag = new EmptyTag(RefreshUsers);
                                var node_userGroups = GetTreeNode(dictMainNodes, "userGroups", TzLocalization.CreateText(284352, "User Groups"));
                                node_userGroups.Tag = new EmptyTag(RefreshUserGroups);
                                var node_clients = GetTreeNode(dictMainNodes, "clients", TzLocalization.CreateText(284353, "Clients"));
                                node_clients.Tag = new EmptyTag(RefreshClients);
                                var node_conns = GetTreeNode(dictMainNodes, "connections", TzLocalization.CreateText(284354, "Active Connections"));
                                node_conns.Tag = new EmptyTag(RefreshConnections);

                                node_user_mngm.Nodes.Clear();
                                node_user_mngm.Nodes.Add(node_users);
                                node_user_mngm.Nodes.Add(node_userGroups);
                                node_user_mngm.Nodes.Add(node_clients);
                                node_user_mngm.Nodes.Add(node_conns);
                                node_user_mngm.Expand();

                                var node_automation = GetTreeNode(dictMainNodes, "automation", TzLocalization.CreateText(284276, "Automation"));

                                // The nine section nodes are added in this order. The finished
                                // subtree is attached to the administration root only here, so an
                                // instance node never appears in the tree half-built.
                                if (node_instance.Nodes.Count == 0)
                                {
                                    var obbenixTreeList = new List<TreeNode>(new[] { node_pg, node_network, node_system, node_xml, node_licMgm, node_log, node_db, node_user_mngm, node_automation });
                                    obbenixTreeList.ForEach(n => node_instance.Nodes.Add(n));
                                    node_instance.Expand();

                                    node_fenvavik_administration.Nodes.Add(node_instance);
                                }

                                // The comparison ignores case, so an instance named "Main" counts
                                // as current when the settings hold "MAIN".
                                bool isCurrentInstance = StringComparer.OrdinalIgnoreCase.Compare(agent.settings.instance, obbenixInstance.Name) == 0;
                                // `dictMainNodes` never contains the instance name here, so the
                                // decision comes from `isCurrentInstance`: the current instance is
                                // shown expanded and every other new instance collapsed.
                                if (dictMainNodes.ContainsKey(node_instance.Name) ? dictMainNodes[node_instance.Name].IsExpanded : isCurrentInstance)
                                {
                                    node_instance.Expand();
                                }
                                else
                                {
                                    node_instance.Collapse();
                                }

                                // Logs from `agent.obbenixLogs` are loaded only into the log node
                                // of the current instance, and only when that instance's subtree
                                // is being created.
                                if (isCurrentInstance)
                                {
                                    FillLogs(node_log, agent.obbenixLogs.ToArray());
                                }
                            }
                        }
                    } //foreach obbenixInstance

                    // The root is expanded only when an agent exists. With no agent the instance
                    // loop is skipped.
                    node_fenvavik_administration.Expand();
                }

                // Runs even when `agent` is null, in which case no node was matched and every
                // instance node found at the start is removed.
                foreach (TreeNode node in prevInstances)
                {
                    node.Remove();
                }
            }
            finally
            {
                lockInstances.Unlock();
            }
        }

        /// <summary>
        /// Reloads the network, system, SSL and REST API controls from `agent`. It first clears and
        /// disables everything, then fills and enables only what applies once the agent is logged
        /// in.
        /// </summary>
        internal void FillData()
        {
            if (InvokeRequired)
            {
                Invoke(new NullEventHandler(FillData));
                return;
            }
            lockControls.Lock();
            try
            {
                // The reset happens before the login check, so when the agent is not logged in the
                // fields stay blank and disabled. `chb_AgentRemoteConnections` is not part of this
                // reset and keeps its previous value in that case.
                cb_IP.Items.Clear();
                cb_IP.Text = string.Empty;
                cb_IP.Enabled = false;
                tb_Port.Text = string.Empty;
                tb_Port.Enabled = false;

                cb_RestAddress.Items.Clear();
                cb_RestAddress.Text = string.Empty;
                tb_RestAPIPort.Text = string.Empty;
                tb_RestAPIPort.Enabled = false;
                chb_HostRestApi.Enabled = false;
                chb_UseHttps.Enabled = false;
                chb_HostWebApp.Enabled = false;

                tb_SysLogin.Text = string.Empty;
                tb_ObbenixVersion.Text = string.Empty;
                tb_DBVersion.Text = string.Empty;

                line_Updates.Enabled = false;
                line_Licensing.Enabled = false;
                line_Archive.Enabled = false;

                // The SSL icon is set only in the SSL case. Otherwise the display style is
                // switched to text only, so any image set earlier is not drawn.
                if (agent.IsSSL)
                {
                    tsi_Server.Image = TzTypesSettings.SSL.ToBitmap();
                    tsi_Server.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                }
                else
                {
                    tsi_Server.DisplayStyle = ToolStripItemDisplayStyle.Text;
                }

                miAutoStart.Checked = agent.AgentSettings.AutoStart;
                tsi_Server.Text = TzLocalization.CreateText(284257, "Server: {0}", agent.ServerAddress2);
                // The server label and its separator are shown only while the agent is connected,
                // and both get the same visibility.
                tsi_Server.Visible = separatorServer.Visible = agent.IsConnected;

                if (agent.IsLogined)
                {
                    cb_IP.Items.AddRange(agent.settings.IPList.ToArray());
                    cb_IP.Text = agent.settings.ip;
                    cb_IP.Enabled = true;
                    tb_Port.Text = agent.settings.port.ToString();
                    tb_Port.Enabled = true;

                    tb_SysLogin.Text = agent.settings.sysLogin;
                    tb_ObbenixVersion.Text = agent.settings.serverVersion;
                    tb_DBVersion.Text = agent.settings.dbVersion;

                    chb_AgentRemoteConnections.Checked = agent.settings.allowRemoteConnections;

                    // The Updates and Archive lines are enabled only for a local server, while
                    // Licensing is enabled for any logged-in server.
                    line_Updates.Enabled = agent.settings.IsLocalServer;
                    line_Licensing.Enabled = true;
                    line_Archive.Enabled = agent.settings.IsLocalServer;

                    // `lockSSL` is held around setting the SSL checkboxes. SSL counts as on when a
                    // certificate thumbprint is present, and the dependent controls follow that
                    // checkbox.
                    lockSSL.Lock();
                    chb_UseSSLServer.Checked = !string.IsNullOrEmpty(agent.settings.certThumbprint);
                    chb_OnlySSL.Checked = agent.settings.onlySSL;
                    // The enabled state is read from `chb_UseSSLServer.Checked` after it has been
                    // assigned, so the view and change certificate links follow the loaded
                    // thumbprint rather than the previous value.
                    chb_OnlySSL.Enabled = lbl_ViewCertificate.Enabled = lbl_ChangeCertificate.Enabled = chb_UseSSLServer.Checked;
                    lockSSL.Unlock();

                    lockSASSL.Lock();
                    chb_SAUseSSL.Checked = !string.IsNullOrEmpty(agent.settings.sysCertThumbprint);
                    btn_SAChangeCert.Enabled = btn_CAViewCert.Enabled = chb_SAUseSSL.Checked;
                    lockSASSL.Unlock();

                    cb_RestAddress.Items.AddRange(agent.settings.IP4List.ToArray());
                    cb_RestAddress.Text = agent.settings.restAddress;
                    tb_RestAPIPort.Text = agent.settings.restApiPort.ToString();
                    tb_RestAPIPort.Enabled = true;

                    lockRestSSL.Lock();
                    chb_HostRestApi.Checked = agent.settings.hostRestApi;
                    chb_HostRestApi.Enabled = true;
                    // `chb_HostRestApi` is set first. The Web App and HTTPS options are then
                    // enabled only when REST API hosting is on, and the certificate buttons only
                    // when HTTPS is on.
                    chb_HostWebApp.Enabled = chb_HostRestApi.Checked;
                    chb_HostWebApp.Checked = agent.settings.hostWebApp;

                    chb_UseHttps.Enabled = chb_HostRestApi.Checked;
                    chb_UseHttps.Checked = agent.settings.useHttps;
                    btn_RestApiChangeCertificate.Enabled = btn_RestApiViewCertificate.Enabled = chb_UseHttps.Checked;
                    lockRestSSL.Unlock();

                    // The database settings are filled last, and only in the logged-in branch.
                    FillDBSettings();
                }
            }
            finally
            {
                lockControls.Unlock();
                // `IsSettingApplied` is set in `finally`, so it becomes true even if filling
                // throws partway through.
                IsSettingApplied = true;
            }
        }

        /// <summary>
        /// Shows or hides the Break button and its separator together. Calls from another thread
        /// are marshalled through `statusStrip.Invoke`.
        /// </summary>
        internal void AbortEnabled(bool enabled)
        {
            if (statusStrip.InvokeRequired)
            {
                statusStrip.Invoke(new Bool2EventHandler(AbortEnabled), enabled);
                return;
            }
            toolStripSeparatorBreak.Visible = enabled;
            tsb_Break.Visible = enabled;
        }

        /// <summary>
        /// Merges server-reported database info into the grid rows that are already present.
        /// Entries whose `dbID` has no row in `dictInfoRows` are ignored. After updating, the grid
        /// selects the last database that reported an error.
        /// </summary>
        internal void FillDBInfo(List<SystemDBInfoQueryData> dbInfoList)
        {
            string selectedDBID = null;

            try
            {
                gridDB.BeginUpdate();
                foreach (SystemDBInfoQueryData dbInfoData in dbInfoList)
                {
                    if (dictInfoRows.ContainsKey(dbInfoData.dbID))
                    {
                        TzRow row = dictInfoRows[dbInfoData.dbID];
                        // The row Tag is read as a ObbenixDB, and its user and client counts are
                        // kept in step with the grid.
                        ObbenixDB obbenixDB = row.Tag as ObbenixDB;
                        // The counts are copied into the row's `ObbenixDB` before the error check,
                        // so the tag is updated even when the grid cells are not.
                        obbenixDB.CountClients = dbInfoData.countClients;
                        obbenixDB.CountUsers = dbInfoData.countUsers;
                        row["active"].Value = !dbInfoData.isInactive;

                        // On success, the count, size and "OK" state cells are filled in black. On
                        // error, only the colours and the state message change, and the old count
                        // and size cells remain.
                        if (dbInfoData.err == TzCommandError.none)
                        {
                            row["database"].ForeColor = Color.Black;
                            row["countUsers"].Value = dbInfoData.countUsers;
                            row["countClients"].Value = dbInfoData.countClients;
                            row["dbSize"].Value = dbInfoData.dbSize;
                            row["state"].ForeColor = Color.Black;
                            row["state"].Value = "OK";
                        }
                        else
                        {
                            // This is overwritten for each failing entry. If two databases fail,
                            // the one later in `dbInfoList` is the one selected.
                            selectedDBID = dbInfoData.dbID;
                            row["database"].ForeColor = Color.Red;
                            row["state"].ForeColor = Color.Red;
                            row["state"].Value = dbInfoData.errMessage;
                        }
                    }
                }
            }
            finally
            {
                gridDB.EndUpdate();
                // The row is selected only after `EndUpdate`, so the selection is applied once the
                // grid leaves batch-update mode.
                if (selectedDBID != null)
                {
                    SelectDBRow(selectedDBID);
                }
            }
        }

        /// <summary>
        /// The database is removed and the settings are applied again only if the database is still
        /// listed, so a repeat notification for the same database does nothing.
        /// </summary>
        internal void OnDatabaseDeleted(ObbenixDB db)
        {
            if (agent.settings.dbSettings.IsDBExists(db))
            {
                agent.settings.dbSettings.RemoveDB(db);
                Apply();
            }
        }

        /// <summary>
        /// Each `Refresh*` method passes `agent` to one panel's `RefreshData`. They are the
        /// handlers bound to the user, group, client, connection and license nodes in
        /// `FillObbenixInstances`.
        /// </summary>
        private void RefreshUsers()
        {
            userListControl.RefreshData(agent);
        }

        private void RefreshUserGroups()
        {
            userGroupControl.RefreshData(agent);
        }

        private void RefreshClients()
        {
            clientListControl.RefreshData(agent);
        }

        private void RefreshConnections()
        {
            activeConnectionsControl.RefreshData(agent);
        }

        private void RefreshLicenses()
        {
            licenseManagementControl.RefreshData(agent);
        }

        /// <summary>
        /// Makes every cell of the row editable except the "num", "instance" and "state" columns.
        /// `DeleteDBCallback` uses it to reopen a row for editing after a failed delete.
        /// </summary>
        private void gridDBSetEditable(TzRow row)
        {
            foreach (TzColumn col in gridDB.Columns)
            {
                if (col.Name == "num" || col.Name == "instance" || col.Name == "state")
                {
                    row[col].Editable = false;
                }
                else
                {
                    row[col].Editable = true;
                }
            }
        }

        /// <summary>
        /// Refreshes the info cells of every grid row from the agent's cached database info. The
        /// argument is typed as `object` and must be a boxed `bool`. Unboxing any other value
        /// throws `InvalidCastException`, and null throws `NullReferenceException`.
        /// </summary>
        private void GetDBInfo(object refreshObj)
        {
            bool refresh = (bool)refreshObj;

            // With `true`, `agent.ClearDBInfo` runs before the rows are read back through
            // `FindDBInfo`.
            if (refresh)
            {
                agent.ClearDBInfo();
            }

            gridDB.BeginUpdate();
            try
            {
                foreach (TzRow row in gridDB.Rows)
                {
                    ObbenixDB db = row.Tag as ObbenixDB;

                    SystemDBInfoQueryData dbInfoData = agent.FindDBInfo(db.ID);
                    // A row with no cached info has its counts, size and state cleared and its
                    // state colour reset to black. The database cell's colour is left as it was.
                    if (dbInfoData == null)
                    {
                        row["countUsers"].Value = null;
                        row["countClients"].Value = null;
                        row["dbSize"].Value = null;
                        row["state"].ForeColor = Color.Black;
                        row["state"].Value = null;
                        continue;
                    }

                    if (dbInfoData.err == TzCommandError.none)
                    {
                        row["database"].ForeColor = Color.Black;
                        row["countUsers"].Value = dbInfoData.countUsers;
                        row["countClients"].Value = dbInfoData.countClients;
                        row["dbSize"].Value = dbInfoData.dbSize;
                        row["state"].ForeColor = Color.Black;
                        row["state"].Value = "OK";
                    }
                    else
                    {
                        row["database"].ForeColor = Color.Red;
                        row["state"].ForeColor = Color.Red;
                        row["state"].Value = dbInfoData.errMessage;
                    }
                }
            }
            finally
            {
                gridDB.EndUpdate();
            }
        }

        /// <summary>
        /// Completion handler for a shrink request. It reads the result from the query and updates
        /// the matching row with the new counts, size and state.
        /// </summary>
        private void ShrinkDBCallback(TzQuery query)
        {
            // Once the form or grid is disposed there is nothing to update, so the query is
            // disposed here and the method returns. On the normal path the query is not disposed
            // in this method.
            if (isDisposed || gridDB.IsDisposed)
            {
                query.Dispose();
                return;
            }

            try
            {
                gridDB.BeginUpdate();

                var shrinkDBQuery = (ShrinkDBQueryData)query.Sender;
                // `ClientRead` fills the fields of `shrinkDBQuery` from the query and returns the
                // error code. The row is then updated from those fields.
                TzCommandError err = shrinkDBQuery.ClientRead(query);
                if (dictInfoRows.ContainsKey(shrinkDBQuery.dbID))
                {
                    TzRow row = dictInfoRows[shrinkDBQuery.dbID];
                    if (err == TzCommandError.none)
                    {
                        row["database"].ForeColor = Color.Black;
                        row["countUsers"].Value = shrinkDBQuery.countUsers;
                        row["countClients"].Value = shrinkDBQuery.countClients;
                        row["dbSize"].Value = shrinkDBQuery.dbSize;
                        row["state"].ForeColor = Color.Black;
                        row["state"].Value = "OK";
                    }
                    else
                    {
                        row["database"].ForeColor = Color.Red;
                        row["state"].ForeColor = Color.Red;
                        row["state"].Value = shrinkDBQuery.errMessage;
                    }
                }
            }
            finally
            {
                gridDB.EndUpdate();
            }
        }

        /// <summary>
        /// Completion handler for a delete request. It marks the database for removal or shows the
        /// error, then asks the agent to reload the server settings.
        /// </summary>
        private void DeleteDBCallback(TzQuery query)
        {
            if (isDisposed || gridDB.IsDisposed)
            {
                query.Dispose();
                return;
            }

            try
            {
                gridDB.BeginUpdate();

                var deleteDBQuery = (DeleteDBQueryData)query.Sender;
                TzCommandError err = deleteDBQuery.ClientRead(query);
                if (dictInfoRows.ContainsKey(deleteDBQuery.db.ID))
                {
                    TzRow row = dictInfoRows[deleteDBQuery.db.ID];
                    // On success the row is not removed here. Its `ObbenixDB` is only flagged with
                    // `IsRemoveNeeded`.
                    if (err == TzCommandError.none)
                    {
                        (row.Tag as ObbenixDB).IsRemoveNeeded = true;
                    }
                    else
                    {
                        row["state"].ForeColor = Color.Red;
                        row["state"].Value = deleteDBQuery.errMessage;
                        // After a failed delete, the row gets the error message and its editable
                        // cells are turned back on.
                        gridDBSetEditable(row);
                    }
                }
            }
            finally
            {
                gridDB.EndUpdate();
            }

            // Called after either outcome, but not on the disposed early-return path.
            agent.GetServerSettings(null, false);
        }

        /// <summary>
        /// Finds a section node of the current instance by name. The lookup map holds the instance
        /// node and its direct children only.
        /// </summary>
        private TreeNode GetTreeNode(string nodeName)
        {
            TreeNode instancesNode = treeViewPanel.FindNode("instance_" + agent.settings.instance);
            var dictMainNodes = new Dictionary<string, TreeNode>();
            if (instancesNode != null)
            {
                dictMainNodes.Add(instancesNode.Name, instancesNode);
                if (instancesNode.Nodes.Count > 0)
                {
                    TreeNode curr = instancesNode.Nodes[0];
                    // Walks the sibling chain from the first child. Two children with the same
                    // `Name` would make `Add` throw `ArgumentException`.
                    do
                    {
                        dictMainNodes.Add(curr.Name, curr);
                    } while ((curr = curr.NextNode) != null);
                }
            }
            // No text is passed, so a missing name throws. For example, "logs" is a direct child
            // and is returned, while "users" sits one level deeper under "userManagement" and
            // throws "Node Text is null". If the instance node is not found, the map is empty and
            // every name throws.
            return GetTreeNode(dictMainNodes, nodeName);
        }

        /// <summary>
        /// Returns the node stored under `nodeName` or creates a new one. A found node has its text
        /// replaced only when `nodeText` is non-empty. A new node is named `nodeName` and needs a
        /// non-empty text, otherwise an exception is thrown.
        /// </summary>
        private TreeNode GetTreeNode(Dictionary<string, TreeNode> dict, string nodeName, string nodeText = null)
        {
            if (dict.ContainsKey(nodeName))
            {
                if (!string.IsNullOrEmpty(nodeText))
                {
                    dict[nodeName].Text = nodeText;
                }
                return dict[nodeName];
            }
            if (string.IsNullOrEmpty(nodeText))
            {
                throw new Exception("Node Text is null");
            }

            return new TreeNode(nodeText)
            {
                Name = nodeName
            };
        }

        /// <summary>
        /// In debug mode, adds an "SQL" tree node with a matching panel of the same name: the query
        /// box and execute button in the top half and the result grid in the bottom half. In any
        /// other mode it removes "sql" instead.
        /// </summary>
        private void CheckDebugControls()
        {
            if (TzTypesSettings.isDebugMode)
            {
                var node_db = new TreeNode("SQL");
                node_db.Name = "sql";

                rtb_SqlQuery.Dock = DockStyle.Fill;
                btn_ExecuteQuery.Dock = DockStyle.Bottom;
                dataGrid.Dock = DockStyle.Fill;

                // The split container is named after the node ("sql"), and the node is localized
                // under the same name after `UpdatePanels`.
                var splitContainer = new SplitContainer();
                splitContainer.Name = node_db.Name;
                splitContainer.Orientation = Orientation.Horizontal;
                splitContainer.Panel1.Controls.Add(rtb_SqlQuery);
                splitContainer.Panel1.Controls.Add(btn_ExecuteQuery);
                splitContainer.Panel2.Controls.Add(dataGrid);

                treeViewPanel.Nodes.Add(node_db);
                treeViewPanel.Panels.Add(splitContainer);
                treeViewPanel.UpdatePanels();
                treeViewPanel.LocalizeNode("sql", 284183, "SQL");

                return;
            }
            treeViewPanel.Remove("sql");
        }

        /// <summary>
        /// Clears the current, new and verify password boxes before showing the panel, so no
        /// earlier input stays visible, then puts focus on the current password.
        /// </summary>
        private void ChangeSysPassword()
        {
            tb_SysPassword.Text = string.Empty;
            tb_NewSysPassword.Text = string.Empty;
            tb_VerifyNewSysPassword.Text = string.Empty;
            panelSysPassword.Visible = true;
            tb_SysPassword.Focus();
        }

        /// <summary>
        /// Switches the agent's login to the named instance. It returns false if the user declines
        /// to start a stopped instance or gives up after a failed login. It returns true after a
        /// successful login, at which point the command counter and command grid are reset.
        /// </summary>
        private bool SetInstance(string instanceName)
        {
            ObbenixInstance curdbInstance = null;
            ObbenixInstance instanceOfSelectedDB = null;
            // Finds both the target instance and the instance the agent is connected to now.
            // Because the second test is an `else if`, the target is never also taken as the
            // current one, so `curdbInstance` stays null when both names are the same.
            foreach (ObbenixInstance obbenixInstance in agent.obbenixInstances)
            {
                if (obbenixInstance.IsInstance)
                {
                    if (obbenixInstance.NameIs(instanceName))
                    {
                        instanceOfSelectedDB = obbenixInstance;
                    }
                    else if (obbenixInstance.NameIs(agent.ServerInstance))
                    {
                        curdbInstance = obbenixInstance;
                    }
                }
            }

            // A stopped target is started only if `instances_management.IsStartInstance` agrees.
            // Otherwise the switch is abandoned before any login is attempted.
            if (!instanceOfSelectedDB.IsRunning)
            {
                if (instances_management.IsStartInstance(instanceOfSelectedDB))
                {
                    instances_management.StartStop(instanceOfSelectedDB);
                }
                else
                {
                    return false;
                }
            }

            // The first login attempt passes `tryAgain` as true, and every retry after a failure
            // passes false. The loop ends only through `break` on success or the `return` when the
            // user says No.
            bool retry = false;
            bool tryAgain = true;
            do
            {
                retry = false;
                if (agent.LoginServer(tryAgain, instanceOfSelectedDB))
                {
                    break;
                }
                tryAgain = false;
                // On Yes, `continue` jumps to the `while (retry)` test, which is true, so another
                // login attempt is made.
                if (MessageBox.Show(this, TzLocalization.CreateText(284277, "Can't connect to Obbenix Server.{x}Retry?"), TzLocalization.CreateText(284278, "Login to Server"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    retry = true;
                    continue;
                }
                else
                {
                    // When the user gives up, the agent logs back into the previously connected
                    // instance and its result is ignored. If there was no previous instance,
                    // `curdbInstance` is null here.
                    agent.LoginServer(true, curdbInstance);
                    return false;
                }
            } while (retry);

            // These resets run only after a successful login to the new instance.
            cmdCounter = 0;
            gridCommands.ClearRows();
            return true;
        }

        /// <summary>
        /// Assigns fixed help keywords to the individual panels, then chooses the keyword for
        /// `treeViewPanel` from the name of the selected node.
        /// </summary>
        private void HelpProcessing()
        {
            helpProvider.SetHelpKeyword(instances_management, TzHelpTopic.TOPIC_INSTANCES_MANAGEMENT);
            helpProvider.SetHelpKeyword(fenvavik, TzHelpTopic.TOPIC_FENVAVIK_PROGRESS);
            helpProvider.SetHelpKeyword(network_settings, TzHelpTopic.TOPIC_NETWORK_SETTINGS);
            helpProvider.SetHelpKeyword(system_login, TzHelpTopic.TOPIC_FENVAVIK_ACCESS);
            helpProvider.SetHelpKeyword(xml_utilities, TzHelpTopic.TOPIC_XML_BACKUP_RESTORE);
            helpProvider.SetHelpKeyword(xml_Backup, TzHelpTopic.TOPIC_XML_BACKUP_RESTORE);
            helpProvider.SetHelpKeyword(xml_Restore, TzHelpTopic.TOPIC_XML_BACKUP_RESTORE);
            helpProvider.SetHelpKeyword(license, TzHelpTopic.TOPIC_LICENSE_MANAGEMENT);
            helpProvider.SetHelpKeyword(logs, TzHelpTopic.TOPIC_LOG_MANAGEMENT);
            helpProvider.SetHelpKeyword(obbenix_database, TzHelpTopic.TOPIC_DATABASES_MANAGEMENT);
            helpProvider.SetHelpKeyword(db_Backup, TzHelpTopic.TOPIC_BACKUP_DATABASES);
            helpProvider.SetHelpKeyword(db_Restore, TzHelpTopic.TOPIC_RESTORE_DATABASES);
            helpProvider.SetHelpKeyword(commands, TzHelpTopic.TOPIC_COMMANDS);
            helpProvider.SetHelpKeyword(userListControl, TzHelpTopic.TOPIC_USERS_MAINTENANCE);
            // Selected names not matched below leave the keyword of `treeViewPanel` as it was. The
            // network settings case also sets the keyword of the REST API panel.
            if (treeViewPanel.SelectedName == "fenvavik_administration")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_OVERVIEW);
            }
            else if (treeViewPanel.SelectedName == "instances_management")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_INSTANCES_MANAGEMENT);
            }
            else if (treeViewPanel.SelectedName == "fenvavik")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_FENVAVIK_PROGRESS);
            }
            else if (treeViewPanel.SelectedName == "network_settings")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_NETWORK_SETTINGS);
                helpProvider.SetHelpKeyword(pnl_RestApi, TzHelpTopic.TOPIC_REST_API_HOSTING);
            }
            else if (treeViewPanel.SelectedName == "system_login")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_FENVAVIK_ACCESS);
            }
            else if (treeViewPanel.SelectedName == "xml_utilities" || treeViewPanel.SelectedName == "xml_Backup" || treeViewPanel.SelectedName == "xml_Restore")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_XML_BACKUP_RESTORE);
            }
            else if (treeViewPanel.SelectedName == "licensing")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_LICENSE_MANAGEMENT);
            }
            else if (treeViewPanel.SelectedName == "logs")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_LOG_MANAGEMENT);
            }
            else if (treeViewPanel.SelectedName == "obbenix_database")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_DATABASES_MANAGEMENT);
            }
            else if (treeViewPanel.SelectedName == "db_Backup")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_BACKUP_DATABASES);
            }
            else if (treeViewPanel.SelectedName == "db_Restore")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_RESTORE_DATABASES);
            }
            else if (treeViewPanel.SelectedName == "commands")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_COMMANDS);
            }
            else if (treeViewPanel.SelectedName == "users")
            {
                helpProvider.SetHelpKeyword(treeViewPanel, TzHelpTopic.TOPIC_USERS_MAINTENANCE);
            }
        }
    }
}
