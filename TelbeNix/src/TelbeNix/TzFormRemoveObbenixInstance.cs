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
            TzDialogLayout.SetUp(this, TzLocalization.CreateText(302132, "Remove Obbenix Instance"), new Size(320, 110), null);
            chb_DeleteDB = new TzCheckBox { Text = TzLocalization.CreateText(302133, "Delete database"), Location = new Point(12, 12), AutoSize = true };
            chb_DeleteFiles = new TzCheckBox { Text = TzLocalization.CreateText(302134, "Delete files"), Location = new Point(12, 38), AutoSize = true };
            Controls.AddRange(new Control[] { chb_DeleteDB, chb_DeleteFiles });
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
