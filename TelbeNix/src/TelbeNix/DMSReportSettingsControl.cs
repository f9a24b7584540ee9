using System.Windows.Forms;
using IxtaVik;

namespace TelbeNix
{
    /// <summary>
    /// Picks the storage a printed report is filed in: one of the report storages of the client's
    /// DMS profiles.
    /// </summary>
    public class DMSReportSettingsControl : UserControl
    {
        private class Item
        {
            public IDMSReportFileSettings Settings;
            public string Text;
            public override string ToString() { return Text; }
        }

        private readonly ComboBox cmb_Storage = new ComboBox { Name = "cmb_Storage", Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };

        public DMSReportSettingsControl()
        {
            Controls.Add(cmb_Storage);
        }

        public void Init(IQueryManager manager, DMSManager dmsManager, IDMSReportFileSettings selected)
        {
            cmb_Storage.Items.Clear();
            foreach (IDMSReportFileSettings settings in dmsManager.GetReportSettings())
            {
                DMSProfileSettings profile = dmsManager.GetProfile(settings);
                Item item = new Item { Settings = settings, Text = profile == null ? settings.Name : string.Format("{0} ({1})", settings.Name, profile.Name) };
                cmb_Storage.Items.Add(item);
                if (selected != null && settings.ID == selected.ID)
                    cmb_Storage.SelectedItem = item;
            }
        }

        /// <summary>The chosen storage, null when none is chosen.</summary>
        public IDMSReportFileSettings GetReportSettings()
        {
            Item item = cmb_Storage.SelectedItem as Item;
            return item == null ? null : item.Settings;
        }
    }
}
