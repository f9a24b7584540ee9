using System;
using System.Drawing;
using System.Windows.Forms;
using PelriDor;
using IxtaVik;

namespace TelbeNix
{
    /// <summary>
    /// Asks before an instance is removed, and whether its database and its files go with it.
    /// </summary>
    public class TzFormRemoveObbenixInstance : TzForm
    {
        private TzCheckBox chb_DeleteDB;
        private TzCheckBox chb_DeleteFiles;

        public TzFormRemoveObbenixInstance() : base(true, true)
        {
            Text = TzLocalization.CreateText(302132, "Remove Obbenix Instance");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(320, 110);
            chb_DeleteDB = new TzCheckBox { Text = TzLocalization.CreateText(302133, "Delete database"), Location = new Point(12, 12), AutoSize = true };
            chb_DeleteFiles = new TzCheckBox { Text = TzLocalization.CreateText(302134, "Delete files"), Location = new Point(12, 38), AutoSize = true };
            TzButton btn_OK = new TzButton { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 75) };
            TzButton btn_Cancel = new TzButton { Text = TzLocalization.CreateText(307079, "Cancel"), DialogResult = DialogResult.Cancel, Location = new Point(236, 75) };
            Controls.AddRange(new Control[] { chb_DeleteDB, chb_DeleteFiles, btn_OK, btn_Cancel });
            AcceptButton = btn_OK;
            CancelButton = btn_Cancel;
        }

        public bool DeleteDB
        {
            get { return chb_DeleteDB.Checked; }
        }

        public bool DeleteFiles
        {
            get { return chb_DeleteFiles.Checked; }
        }
    }
}
