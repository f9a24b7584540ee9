using System;
using System.Drawing;
using System.Windows.Forms;
using PelriDor;
using IxtaVik;

namespace TelbeNix
{
    /// <summary>
    /// Dialog of the server instances. New: asks the name, alias and auto-start of a new instance
    /// (on the manager's SQL server and database) and creates it through the manager. Manage:
    /// shows the instances list. The instance events are passed on to the opener.
    /// </summary>
    public class TzFormObbenixInstances : TzForm
    {
        private readonly IObbenixInstanceManager manager;
        private TzTextBox tb_Name;
        private TzTextBox tb_AliasName;
        private TzCheckBox chb_AutoStart;

        public event NullEventHandler OnRefreshInstances;
        public event ObbenixInstanceEventHandler OnRemoveInstance;
        public event ObbenixInstanceEventHandler OnSetInstance;

        public TzFormObbenixInstances(IObbenixInstanceManager manager, ObbenixInstanceActionEnum action) : base(true, true)
        {
            this.manager = manager;
            StartPosition = FormStartPosition.CenterParent;
            if (action == ObbenixInstanceActionEnum.Manage)
            {
                Text = TzLocalization.CreateText(302102, "Obbenix Instances");
                ClientSize = new Size(500, 440);
                ObbenixInstancesControl instances = new ObbenixInstancesControl { Dock = DockStyle.Fill, manager = manager };
                instances.OnRefreshInstances += () => { if (OnRefreshInstances != null) OnRefreshInstances(); };
                instances.OnRemoveInstance += instance => { if (OnRemoveInstance != null) OnRemoveInstance(instance); };
                instances.OnSetInstance += instance => { if (OnSetInstance != null) OnSetInstance(instance); };
                Controls.Add(instances);
                Load += (s, e) => instances.RefreshInstances();
                return;
            }
            TzDialogLayout.SetUp(this, TzLocalization.CreateText(302127, "Create new Obbenix Server Instance"), new Size(360, 140), CreateInstance);
            tb_Name = new TzTextBox { Location = new Point(130, 12), Width = 218 };
            tb_AliasName = new TzTextBox { Location = new Point(130, 40), Width = 218 };
            chb_AutoStart = new TzCheckBox { Text = TzLocalization.CreateText(302125, "AutoStart"), Location = new Point(130, 68), AutoSize = true };
            Controls.AddRange(new Control[] {
                new TzLabel { Text = TzLocalization.CreateText(302135, "Name"), Location = new Point(12, 15), AutoSize = true }, tb_Name,
                new TzLabel { Text = TzLocalization.CreateText(302122, "Instance Name"), Location = new Point(12, 43), AutoSize = true }, tb_AliasName,
                chb_AutoStart });
        }

        /// <summary>
        /// Creates the instance; on an error the dialog stays open with the message shown.
        /// </summary>
        private void CreateInstance()
        {
            string err;
            string name = manager.CheckInstanceName(tb_Name.Text.Trim(), out err);
            if (name != null)
            {
                ObbenixInstance instance = new ObbenixInstance(name, true, new ObbenixDB { Instance = manager.SqlInstance, Database = manager.DataBase, Login = manager.SqlLogin, Password = manager.SqlPassword, SSPI = manager.SqlSSPI });
                instance.AliasName = tb_AliasName.Text.Trim().Length > 0 ? tb_AliasName.Text.Trim() : name;
                instance.AutoStart = chb_AutoStart.Checked;
                manager.NewInstance(instance, out err);
                if (String.IsNullOrEmpty(err))
                {
                    if (OnRefreshInstances != null) OnRefreshInstances();
                    if (OnSetInstance != null) OnSetInstance(instance);
                    DialogResult = DialogResult.OK;
                    return;
                }
            }
            TzUtils.ShowErrorMessage(this, TzLocTextEnum.EditObbenixInstanceError, err);
        }
    }
}
