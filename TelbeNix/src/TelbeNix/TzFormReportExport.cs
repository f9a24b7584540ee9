using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using combit.ListLabel21;
using IxtaVik;
using PelriDor;

namespace TelbeNix
{
    /// <summary>
    /// Asks where and how a report is exported: folder and file name, export format, whether the
    /// file is opened afterwards and (for other reports) kept as a local archive and zipped.
    /// </summary>
    public class TzFormReportExport : TzForm
    {
        /// <summary>An export format of the format list.</summary>
        public class LLExportExtItem
        {
            public LlExportTarget target;

            public LLExportExtItem(LlExportTarget target)
            {
                this.target = target;
            }

            /// <summary>The format's name as the file dialogs name it ("PDF Files").</summary>
            public override string ToString()
            {
                return TzListLabelUtils.GetExtensionDescription(target).Split('|')[0];
            }
        }

        public ComboBox cmb_ExportFormat;
        public TzCheckBox chb_OpenFileAfterExport;
        public TzCheckBox chb_ZIPfile;
        public TzCheckBox chb_SaveAsLocalArchive;
        private TzTextBox tb_Path;
        private TzTextBox tb_FileName;

        public TzReportType ReportType { get; private set; }

        public TzFormReportExport(string exportPath, string fileName, TzReportType reportType) : base(true, true)
        {
            ReportType = reportType;
            TzDialogLayout.SetUp(this, TzLocalization.CreateText(200181, "Export report"), new Size(420, 190), Accept);
            tb_Path = new TzTextBox { Name = "tb_Path", Text = exportPath ?? string.Empty, Location = new Point(110, 12), Width = 270 };
            TzButton btn_Browse = new TzButton { Text = "...", Location = new Point(384, 11), Width = 26 };
            btn_Browse.Click += (s, e) =>
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = tb_Path.Text })
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        tb_Path.Text = dialog.SelectedPath;
            };
            tb_FileName = new TzTextBox { Name = "tb_FileName", Text = fileName ?? string.Empty, Location = new Point(110, 40), Width = 300 };
            cmb_ExportFormat = new ComboBox { Name = "cmb_ExportFormat", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 68), Width = 300 };
            foreach (LlExportTarget target in Enum.GetValues(typeof(LlExportTarget)).Cast<LlExportTarget>().Distinct())
                cmb_ExportFormat.Items.Add(new LLExportExtItem(target));
            cmb_ExportFormat.SelectedIndex = 0;
            chb_OpenFileAfterExport = new TzCheckBox { Text = TzLocalization.CreateText(200182, "Open file after export"), Location = new Point(110, 96), AutoSize = true };
            chb_SaveAsLocalArchive = new TzCheckBox { Text = TzLocalization.CreateText(200183, "Save as local archive"), Location = new Point(110, 118), AutoSize = true, Enabled = reportType == TzReportType.OtherReport };
            chb_ZIPfile = new TzCheckBox { Text = TzLocalization.CreateText(200184, "ZIP file"), Location = new Point(280, 118), AutoSize = true, Enabled = reportType == TzReportType.OtherReport };
            Controls.AddRange(new Control[] {
                new TzLabel { Text = TzLocalization.CreateText(200186, "Folder"), Location = new Point(12, 15), AutoSize = true }, tb_Path, btn_Browse,
                new TzLabel { Text = TzLocalization.CreateText(200187, "File name"), Location = new Point(12, 43), AutoSize = true }, tb_FileName,
                new TzLabel { Text = TzLocalization.CreateText(200188, "Format"), Location = new Point(12, 71), AutoSize = true }, cmb_ExportFormat,
                chb_OpenFileAfterExport, chb_SaveAsLocalArchive, chb_ZIPfile });
        }

        private void Accept()
        {
            if (tb_FileName.Text.Trim().Length > 0 && Directory.Exists(tb_Path.Text))
                DialogResult = DialogResult.OK;
            else
                MessageBox.Show(this, TzLocalization.CreateText(200185, "The folder does not exist or the file name is empty"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>The file as the user named it, in the chosen folder, with the chosen format's extension.</summary>
        public string FullFileName
        {
            get
            {
                string name = tb_FileName.Text.Trim(), extension = ExtItem == null ? string.Empty : TzListLabelUtils.GetExtension(ExtItem.target);
                return Path.Combine(tb_Path.Text, name.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? name : name + extension);
            }
        }

        public LLExportExtItem ExtItem
        {
            get { return cmb_ExportFormat.SelectedItem as LLExportExtItem; }
        }

        public bool SaveAsLocalArchive
        {
            get { return chb_SaveAsLocalArchive.Checked; }
        }

        public bool ZIPfile
        {
            get { return chb_ZIPfile.Checked; }
        }

        /// <summary>"1": the exported file is opened afterwards.</summary>
        public string ShowResult
        {
            get { return chb_OpenFileAfterExport.Checked ? "1" : "0"; }
        }
    }
}
