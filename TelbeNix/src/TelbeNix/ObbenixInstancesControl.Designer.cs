using System.Drawing;
using System.Windows.Forms;
using PelriDor;

namespace TelbeNix
{
    public partial class ObbenixInstancesControl
    {
        private System.ComponentModel.IContainer components = null;
        private TzTextBox tb_InstanceInfo;
        private Line line_ObbenixInstances;
        private TzLinkLabel btn_CreateInstance;
        private TzLinkLabel btn_RefreshInstances;
        private TzGrid gridInstances;
        private TableLayoutPanel tableLayoutPanel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.tb_InstanceInfo = new TzTextBox();
            this.line_ObbenixInstances = new Line();
            this.btn_CreateInstance = new TzLinkLabel();
            this.btn_RefreshInstances = new TzLinkLabel();
            this.gridInstances = new TzGrid();
            this.tableLayoutPanel = new TableLayoutPanel();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tb_InstanceInfo
            // 
            this.tb_InstanceInfo.AllowPaste = true;
            this.tb_InstanceInfo.BorderStyle = BorderStyle.FixedSingle;
            this.tb_InstanceInfo.Dock = DockStyle.Fill;
            this.tb_InstanceInfo.Location = new Point(3, 390);
            this.tb_InstanceInfo.Multiline = true;
            this.tb_InstanceInfo.Name = "tb_InstanceInfo";
            this.tb_InstanceInfo.ReadOnly = true;
            this.tb_InstanceInfo.Size = new Size(419, 42);
            this.tb_InstanceInfo.TabIndex = 9;
            this.tb_InstanceInfo.TabStop = false;
            // 
            // line_ObbenixInstances
            // 
            this.line_ObbenixInstances.Caption = "List of Obbenix Instances";
            this.line_ObbenixInstances.Dock = DockStyle.Fill;
            this.line_ObbenixInstances.ForeColor = Color.Blue;
            this.line_ObbenixInstances.LineColor = Color.Gray;
            this.line_ObbenixInstances.LineOrientation = LineOrientation.Horizontal;
            this.line_ObbenixInstances.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.line_ObbenixInstances.LineWidth = 1;
            this.line_ObbenixInstances.Location = new Point(3, 23);
            this.line_ObbenixInstances.Name = "line_ObbenixInstances";
            this.line_ObbenixInstances.Size = new Size(419, 14);
            this.line_ObbenixInstances.TabIndex = 6;
            this.line_ObbenixInstances.Text = "List of Obbenix Instances";
            this.line_ObbenixInstances.TextID = 0;
            // 
            // btn_CreateInstance
            // 
            this.btn_CreateInstance.Dock = DockStyle.Fill;
            this.btn_CreateInstance.FlatStyle = FlatStyle.System;
            this.btn_CreateInstance.LinkBehavior = LinkBehavior.AlwaysUnderline;
            this.btn_CreateInstance.Location = new Point(3, 0);
            this.btn_CreateInstance.Name = "btn_CreateInstance";
            this.btn_CreateInstance.Size = new Size(419, 20);
            this.btn_CreateInstance.TabIndex = 5;
            this.btn_CreateInstance.TabStop = true;
            this.btn_CreateInstance.Text = "Create new Obbenix Server Instance";
            this.btn_CreateInstance.TextAlign = ContentAlignment.MiddleRight;
            this.btn_CreateInstance.TextID = 0;
            this.btn_CreateInstance.Click += new System.EventHandler(this.btn_CreateInstance_Click);
            // 
            // btn_RefreshInstances
            // 
            this.btn_RefreshInstances.Dock = DockStyle.Fill;
            this.btn_RefreshInstances.FlatStyle = FlatStyle.System;
            this.btn_RefreshInstances.LinkBehavior = LinkBehavior.AlwaysUnderline;
            this.btn_RefreshInstances.Location = new Point(3, 367);
            this.btn_RefreshInstances.Name = "btn_RefreshInstances";
            this.btn_RefreshInstances.Size = new Size(419, 20);
            this.btn_RefreshInstances.TabIndex = 8;
            this.btn_RefreshInstances.TabStop = true;
            this.btn_RefreshInstances.Text = "Refresh Instances";
            this.btn_RefreshInstances.TextAlign = ContentAlignment.MiddleRight;
            this.btn_RefreshInstances.TextID = 0;
            this.btn_RefreshInstances.Click += new System.EventHandler(this.btn_RefreshInstances_Click);
            // 
            // gridInstances
            // 
            this.gridInstances.ActivateFirstCellOnEnter = true;
            this.gridInstances.AllowDelete = true;
            this.gridInstances.AllowDrop = true;
            this.gridInstances.AllowFiltering = true;
            this.gridInstances.AllowMultiSelect = true;
            this.gridInstances.BackColor = Color.White;
            this.gridInstances.BorderStyle = BorderStyle.FixedSingle;
            this.gridInstances.CanAddNewRow = true;
            this.gridInstances.CanSearch = false;
            this.gridInstances.ColumnBackColor = Color.LightGray;
            this.gridInstances.ConfigActive = true;
            this.gridInstances.ConfirmDelete = true;
            this.gridInstances.CopyCellVisibleWhenCreateNewRow = false;
            this.gridInstances.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.gridInstances.Dock = DockStyle.Fill;
            this.gridInstances.DoNotShowCaptionCreateNewRow = false;
            this.gridInstances.FirstVisibleRowNumber = 0;
            this.gridInstances.LineColor = Color.LightGray;
            this.gridInstances.Location = new Point(3, 43);
            this.gridInstances.Name = "gridInstances";
            this.gridInstances.ReadOnly = false;
            this.gridInstances.RowsCount = 0;
            this.gridInstances.RowsCountToSendRequest = 5;
            this.gridInstances.ShowExportExcel = true;
            this.gridInstances.Size = new Size(419, 321);
            this.gridInstances.Sortable = true;
            this.gridInstances.TabIndex = 7;
            this.gridInstances.UnFocusedSelectedColor = Color.Gray;
            this.gridInstances.VirtualSorting = false;
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.btn_CreateInstance, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.tb_InstanceInfo, 0, 4);
            this.tableLayoutPanel.Controls.Add(this.line_ObbenixInstances, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.btn_RefreshInstances, 0, 3);
            this.tableLayoutPanel.Controls.Add(this.gridInstances, 0, 2);
            this.tableLayoutPanel.Dock = DockStyle.Fill;
            this.tableLayoutPanel.Location = new Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 5;
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 48F));
            this.tableLayoutPanel.Size = new Size(425, 435);
            this.tableLayoutPanel.TabIndex = 10;
            // 
            // ObbenixInstancesControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "instances_management";
            this.Size = new Size(425, 435);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
