using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PelvaTor;
using FenvaVikAPI;
using IxtaVik;
using PelriDor;

namespace SeldaRio
{
    public partial class FormTopal
    {
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.TableLayoutPanel tlp_SheetFunctions;
        private System.Windows.Forms.ToolStripContainer toolStripContainer;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel sl_Status;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripComboBox cb_Clients;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripComboBox cb_FiscalYears;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripComboBox cb_VATPeriods;
        private TzGroupBox gb_Functions;
        private TzToolStripLabel toolStripLabel1;
        private TzToolStripLabel toolStripLabel2;
        private TzToolStripLabel toolStripLabel3;
        private TzLinkLabel ll_TopalGetCountries;
        private TzLinkLabel ll_TopalGetAccounts;
        private TzToolStripButton btn_LoginLogout;
        private TzLinkLabel ll_TopalGetCurrencies;
        private TzLinkLabel ll_TopalGetBanks;
        private TzLinkLabel ll_TopalGetlanguages;
        private TzLinkLabel ll_TopalGetVATs;
        private TzLinkLabel ll_TopalGetParties;
        private TzLinkLabel TopalGetAllPayables;
        private TzLinkLabel TopalGetOpenPayables;
        private TzLinkLabel TopalGetOpenReceivables;
        private TzLinkLabel TopalGetAllReceivables;
        private TzLinkLabel ll_TopalGetTransactions;
        private TzLinkLabel ll_TopalGetCOA;
        internal TzCheckBox chb_ShowPropertySheet;
        private System.ComponentModel.IContainer components;
        private TzLinkLabel ll_TopalGetCustomCOAReport;
        private TzLinkLabel lbl_TopalGetCOALegend;

        protected override void InitForm()
        {
            base.InitForm();
            this.InitializeComponent();
        }
        protected override void DoneForm()
        {
            this.lockFill.Lock();
            base.DoneForm();
        }

        protected override void Localization()
        {
            base.Localization();
            this.TextID = 301300; //     'PelvaTor';
            this.gb_Functions.TextID = 301301; //     'Sheet Functions';
            this.toolStripLabel1.TextID = 301302; //     'Client';
            this.toolStripLabel2.TextID = 301303; //     'Fiscal Year'
            this.toolStripLabel3.TextID = 301304; //     'VAT Period';
            this.ll_TopalGetCountries.TextID = 301305; //     'Get Countries';
            this.ll_TopalGetAccounts.TextID = 301306; //     'Get Accounts';
            this.btn_LoginLogout.TextID = 301307; //     'Login/Logout';
            this.ll_TopalGetCurrencies.TextID = 301308; //     'Get Currencies';
            this.ll_TopalGetBanks.TextID = 301309; //     'Get Banks';
            this.ll_TopalGetlanguages.TextID = 301310; //     'Get Languages';
            this.ll_TopalGetVATs.TextID = 301311; //     'Get VAT';
            this.ll_TopalGetParties.TextID = 301312; //     'Get Parties';
            this.TopalGetAllPayables.TextID = 301313; //     'Get All Payables';
            this.TopalGetOpenPayables.TextID = 301314; //     'Get Open Payables';
            this.TopalGetAllReceivables.TextID = 301315; //     'Get All Receivables';
            this.TopalGetOpenReceivables.TextID = 301316; //     'Get Open Receivables';
            this.ll_TopalGetTransactions.TextID = 301317; //     'Get Transactions';
            this.ll_TopalGetCOA.TextID = 301318; //     'Get COA';
            this.ll_TopalGetCustomCOAReport.TextID = 301319; //     Get COA Data
            this.lbl_TopalGetCOALegend.TextID = 301320; //     Get COA Legend
            this.chb_ShowPropertySheet.TextID = 301321; //     Show Property Sheet
        }


        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (this.Visible)
                FillData();
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnClosing(e);
            this.Hide();
        }

        public TzClientManager Manager { get { return MelriNex.Manager; } }
        TzEventLocker lockFill = new TzEventLocker(true);
        public void FillData(bool fillProperties = false)
        {
            lockFill.Lock();
            try
            {
                cb_Clients.Text = String.Empty;
                cb_Clients.Items.Clear();
                foreach (Client client in Manager.Clients)
                {
                    cb_Clients.Items.Add(client);
                    if (Manager.Client.GUID == client.GUID)
                        cb_Clients.SelectedItem = client;
                }
                cb_FiscalYears.Text = String.Empty;
                cb_FiscalYears.Items.Clear();
                foreach (FiscalYear fiscalYear in Manager.Client.FiscalYears)
                {
                    cb_FiscalYears.Items.Add(fiscalYear);
                    if (Manager.FiscalYear.ID == fiscalYear.ID)
                        cb_FiscalYears.SelectedItem = fiscalYear;
                }
                cb_VATPeriods.Text = String.Empty;
                cb_VATPeriods.Items.Clear();
                foreach (VATPeriod VATPeriod in Manager.Client.VatPeriods)
                {
                    cb_VATPeriods.Items.Add(VATPeriod);
                    if (Manager.VatPeriod.ID == VATPeriod.ID)
                        cb_VATPeriods.SelectedItem = VATPeriod;
                }
                chb_ShowPropertySheet.Checked = MelriNex.showSettings ?? false;
                if (fillProperties)
                    MelriNex.FillProperties(true);
            }
            finally
            {
                lockFill.Unlock();
            }
        }

        private void btn_LoginLogout_Click(object sender, EventArgs e)
        {
            MelriNex.TopalLogin();
            FillData();
        }

        private void cb_Clients_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lockFill.Locked || cb_Clients.SelectedIndex == -1)
                return;
            MelriNex.TopalSetGlobalClient(cb_Clients.SelectedItem as Client);
            FillData(true);
        }

        private void cb_FiscalYears_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lockFill.Locked || cb_FiscalYears.SelectedIndex == -1)
                return;
            MelriNex.TopalSetGlobalFiscalYear(cb_FiscalYears.SelectedItem as FiscalYear);
            FillData(true);
        }

        private void cb_VATPeriods_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lockFill.Locked || cb_VATPeriods.SelectedIndex == -1)
                return;
            MelriNex.TopalSetGlobalVATPeriod(cb_VATPeriods.SelectedItem as VATPeriod);
            FillData(true);
        }

        private void chb_ShowPropertySheet_CheckedChanged(object sender, EventArgs e)
        {
            MelriNex.showSettings = chb_ShowPropertySheet.Checked;
            MelriNex.ProcessingSheetSettings();

        }


        private void ll_TopalGetCountries_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetCountries();
        }

        private void ll_TopalGetlanguages_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetLanguages();
        }

        private void ll_TopalGetCurrencies_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetCurrencies();
        }

        private void ll_TopalGetBanks_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetBanks();
        }

        private void ll_TopalGetVatCodes_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetVATs();
        }

        private void ll_TopalGetAccounts_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetAccounts();
        }

        private void ll_TopalGetParties_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetParties();
        }

        private void TopalGetOpenReceivables_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetOpenReceivables();
        }

        private void TopalGetAllReceivables_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetAllReceivables();
        }

        private void TopalGetOpenPayables_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetOpenPayables();
        }

        private void TopalGetAllPayables_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetAllPayables();
        }

        private void ll_TopalGetTransactions_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetTransactions();
        }

        private void ll_TopalGetCOA_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetCOATree();
        }
        private void ll_TopalGetCustomCOAReport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalGetCustomCOAReport();
        }
        private void lbl_TopalGetCOALegend_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            MelriNex.TopalCOALegend();
        }

 
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormTopal));
            this.toolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.sl_Status = new System.Windows.Forms.ToolStripStatusLabel();
            this.chb_ShowPropertySheet = new PelriDor.TzCheckBox();
            this.gb_Functions = new PelriDor.TzGroupBox();
            this.tlp_SheetFunctions = new System.Windows.Forms.TableLayoutPanel();
            this.lbl_TopalGetCOALegend = new PelriDor.TzLinkLabel();
            this.ll_TopalGetCustomCOAReport = new PelriDor.TzLinkLabel();
            this.ll_TopalGetCOA = new PelriDor.TzLinkLabel();
            this.ll_TopalGetTransactions = new PelriDor.TzLinkLabel();
            this.TopalGetAllPayables = new PelriDor.TzLinkLabel();
            this.TopalGetOpenPayables = new PelriDor.TzLinkLabel();
            this.ll_TopalGetAccounts = new PelriDor.TzLinkLabel();
            this.ll_TopalGetVATs = new PelriDor.TzLinkLabel();
            this.ll_TopalGetCountries = new PelriDor.TzLinkLabel();
            this.ll_TopalGetBanks = new PelriDor.TzLinkLabel();
            this.ll_TopalGetlanguages = new PelriDor.TzLinkLabel();
            this.ll_TopalGetCurrencies = new PelriDor.TzLinkLabel();
            this.ll_TopalGetParties = new PelriDor.TzLinkLabel();
            this.TopalGetOpenReceivables = new PelriDor.TzLinkLabel();
            this.TopalGetAllReceivables = new PelriDor.TzLinkLabel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btn_LoginLogout = new PelriDor.TzToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new PelriDor.TzToolStripLabel();
            this.cb_Clients = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel2 = new PelriDor.TzToolStripLabel();
            this.cb_FiscalYears = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel3 = new PelriDor.TzToolStripLabel();
            this.cb_VATPeriods = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripContainer.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer.ContentPanel.SuspendLayout();
            this.toolStripContainer.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.gb_Functions.SuspendLayout();
            this.tlp_SheetFunctions.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // toolStripContainer
            // toolStripContainer.BottomToolStripPanel
            this.toolStripContainer.BottomToolStripPanel.Controls.Add(this.statusStrip1);
            // toolStripContainer.ContentPanel
            this.toolStripContainer.ContentPanel.Controls.Add(this.chb_ShowPropertySheet);
            this.toolStripContainer.ContentPanel.Controls.Add(this.gb_Functions);
            this.toolStripContainer.ContentPanel.Size = new System.Drawing.Size(684, 315);
            this.toolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer.Name = "toolStripContainer";
            this.toolStripContainer.Size = new System.Drawing.Size(684, 362);
            this.toolStripContainer.TabIndex = 0;
            this.toolStripContainer.Text = "toolStripContainer1";
            // toolStripContainer.TopToolStripPanel
            this.toolStripContainer.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // statusStrip1
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sl_Status});
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(684, 22);
            this.statusStrip1.TabIndex = 0;
            // sl_Status
            this.sl_Status.Name = "sl_Status";
            this.sl_Status.Size = new System.Drawing.Size(0, 17);
            // chb_ShowPropertySheet
            this.chb_ShowPropertySheet.AutoSize = true;
            this.chb_ShowPropertySheet.Location = new System.Drawing.Point(215, 20);
            this.chb_ShowPropertySheet.Name = "chb_ShowPropertySheet";
            this.chb_ShowPropertySheet.Size = new System.Drawing.Size(126, 17);
            this.chb_ShowPropertySheet.TabIndex = 1;
            this.chb_ShowPropertySheet.Text = "Show Property Sheet";
            this.chb_ShowPropertySheet.UseVisualStyleBackColor = true;
            this.chb_ShowPropertySheet.CheckedChanged += new System.EventHandler(this.chb_ShowPropertySheet_CheckedChanged);
            // gb_Functions
            this.gb_Functions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.gb_Functions.Controls.Add(this.tlp_SheetFunctions);
            this.gb_Functions.Location = new System.Drawing.Point(12, 3);
            this.gb_Functions.Name = "gb_Functions";
            this.gb_Functions.Size = new System.Drawing.Size(197, 309);
            this.gb_Functions.TabIndex = 0;
            this.gb_Functions.TabStop = false;
            this.gb_Functions.Text = "Sheet Functions";
            // tlp_SheetFunctions
            this.tlp_SheetFunctions.ColumnCount = 1;
            this.tlp_SheetFunctions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlp_SheetFunctions.Controls.Add(this.lbl_TopalGetCOALegend, 0, 14);
            this.tlp_SheetFunctions.Controls.Add(this.ll_TopalGetCustomCOAReport, 0, 13);
            this.tlp_SheetFunctions.Controls.Add(this.ll_TopalGetCOA, 0, 12);
            this.tlp_SheetFunctions.Controls.Add(this.ll_TopalGetTransactions, 0, 11);
            this.tlp_SheetFunctions.Controls.Add(this.TopalGetAllPayables, 0, 10);
            this.tlp_SheetFunctions.Controls.Add(this.TopalGetOpenPayables, 0, 9);
            this.tlp_SheetFunctions.Controls.Add(this.ll_TopalGetAccounts, 0, 5);
            this.tlp_SheetFunctions.Controls.Add(this.ll_TopalGetVATs, 0, 4);
            this.tlp_SheetFunctions.Controls.Add(this.ll_TopalGetCountries, 0, 0);
            this.tlp_SheetFunctions.Controls.Add(this.ll_TopalGetBanks, 0, 3);
            this.tlp_SheetFunctions.Controls.Add(this.ll_TopalGetlanguages, 0, 1);
            this.tlp_SheetFunctions.Controls.Add(this.ll_TopalGetCurrencies, 0, 2);
            this.tlp_SheetFunctions.Controls.Add(this.ll_TopalGetParties, 0, 6);
            this.tlp_SheetFunctions.Controls.Add(this.TopalGetOpenReceivables, 0, 7);
            this.tlp_SheetFunctions.Controls.Add(this.TopalGetAllReceivables, 0, 8);
            this.tlp_SheetFunctions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlp_SheetFunctions.Location = new System.Drawing.Point(3, 16);
            this.tlp_SheetFunctions.Name = "tlp_SheetFunctions";
            this.tlp_SheetFunctions.RowCount = 15;
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlp_SheetFunctions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tlp_SheetFunctions.Size = new System.Drawing.Size(191, 290);
            this.tlp_SheetFunctions.TabIndex = 1;
            // lbl_TopalGetCOALegend
            this.lbl_TopalGetCOALegend.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbl_TopalGetCOALegend.Location = new System.Drawing.Point(3, 256);
            this.lbl_TopalGetCOALegend.Name = "lbl_TopalGetCOALegend";
            this.lbl_TopalGetCOALegend.Size = new System.Drawing.Size(185, 18);
            this.lbl_TopalGetCOALegend.TabIndex = 14;
            this.lbl_TopalGetCOALegend.TabStop = true;
            this.lbl_TopalGetCOALegend.Text = "Get COA Legend";
            this.lbl_TopalGetCOALegend.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbl_TopalGetCOALegend_LinkClicked);
            // ll_TopalGetCustomCOAReport
            this.ll_TopalGetCustomCOAReport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ll_TopalGetCustomCOAReport.Location = new System.Drawing.Point(3, 236);
            this.ll_TopalGetCustomCOAReport.Name = "ll_TopalGetCustomCOAReport";
            this.ll_TopalGetCustomCOAReport.Size = new System.Drawing.Size(185, 18);
            this.ll_TopalGetCustomCOAReport.TabIndex = 13;
            this.ll_TopalGetCustomCOAReport.TabStop = true;
            this.ll_TopalGetCustomCOAReport.Text = "Get COA Data";
            this.ll_TopalGetCustomCOAReport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_TopalGetCustomCOAReport_LinkClicked);
            // ll_TopalGetCOA
            this.ll_TopalGetCOA.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ll_TopalGetCOA.Location = new System.Drawing.Point(3, 216);
            this.ll_TopalGetCOA.Name = "ll_TopalGetCOA";
            this.ll_TopalGetCOA.Size = new System.Drawing.Size(185, 18);
            this.ll_TopalGetCOA.TabIndex = 12;
            this.ll_TopalGetCOA.TabStop = true;
            this.ll_TopalGetCOA.Text = "Get COA";
            this.ll_TopalGetCOA.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_TopalGetCOA_LinkClicked);
            // ll_TopalGetTransactions
            this.ll_TopalGetTransactions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ll_TopalGetTransactions.Location = new System.Drawing.Point(3, 198);
            this.ll_TopalGetTransactions.Name = "ll_TopalGetTransactions";
            this.ll_TopalGetTransactions.Size = new System.Drawing.Size(185, 18);
            this.ll_TopalGetTransactions.TabIndex = 11;
            this.ll_TopalGetTransactions.TabStop = true;
            this.ll_TopalGetTransactions.Text = "Get Transactions";
            this.ll_TopalGetTransactions.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_TopalGetTransactions_LinkClicked);
            // TopalGetAllPayables
            this.TopalGetAllPayables.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TopalGetAllPayables.Location = new System.Drawing.Point(3, 180);
            this.TopalGetAllPayables.Name = "TopalGetAllPayables";
            this.TopalGetAllPayables.Size = new System.Drawing.Size(185, 18);
            this.TopalGetAllPayables.TabIndex = 10;
            this.TopalGetAllPayables.TabStop = true;
            this.TopalGetAllPayables.Text = "Get All Payables";
            this.TopalGetAllPayables.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.TopalGetAllPayables_LinkClicked);
            // TopalGetOpenPayables
            this.TopalGetOpenPayables.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TopalGetOpenPayables.Location = new System.Drawing.Point(3, 162);
            this.TopalGetOpenPayables.Name = "TopalGetOpenPayables";
            this.TopalGetOpenPayables.Size = new System.Drawing.Size(185, 18);
            this.TopalGetOpenPayables.TabIndex = 9;
            this.TopalGetOpenPayables.TabStop = true;
            this.TopalGetOpenPayables.Text = "Get Open Payables";
            this.TopalGetOpenPayables.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.TopalGetOpenPayables_LinkClicked);
            // ll_TopalGetAccounts
            this.ll_TopalGetAccounts.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ll_TopalGetAccounts.Location = new System.Drawing.Point(3, 90);
            this.ll_TopalGetAccounts.Name = "ll_TopalGetAccounts";
            this.ll_TopalGetAccounts.Size = new System.Drawing.Size(185, 18);
            this.ll_TopalGetAccounts.TabIndex = 1;
            this.ll_TopalGetAccounts.TabStop = true;
            this.ll_TopalGetAccounts.Text = "Get Accounta";
            this.ll_TopalGetAccounts.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_TopalGetAccounts_LinkClicked);
            // ll_TopalGetVATs
            this.ll_TopalGetVATs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ll_TopalGetVATs.Location = new System.Drawing.Point(3, 72);
            this.ll_TopalGetVATs.Name = "ll_TopalGetVATs";
            this.ll_TopalGetVATs.Size = new System.Drawing.Size(185, 18);
            this.ll_TopalGetVATs.TabIndex = 5;
            this.ll_TopalGetVATs.TabStop = true;
            this.ll_TopalGetVATs.Text = "Get VAT";
            this.ll_TopalGetVATs.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_TopalGetVatCodes_LinkClicked);
            // ll_TopalGetCountries
            this.ll_TopalGetCountries.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ll_TopalGetCountries.Location = new System.Drawing.Point(3, 0);
            this.ll_TopalGetCountries.Name = "ll_TopalGetCountries";
            this.ll_TopalGetCountries.Size = new System.Drawing.Size(185, 18);
            this.ll_TopalGetCountries.TabIndex = 0;
            this.ll_TopalGetCountries.TabStop = true;
            this.ll_TopalGetCountries.Text = "Get Countries";
            this.ll_TopalGetCountries.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_TopalGetCountries_LinkClicked);
            // ll_TopalGetBanks
            this.ll_TopalGetBanks.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ll_TopalGetBanks.Location = new System.Drawing.Point(3, 54);
            this.ll_TopalGetBanks.Name = "ll_TopalGetBanks";
            this.ll_TopalGetBanks.Size = new System.Drawing.Size(185, 18);
            this.ll_TopalGetBanks.TabIndex = 4;
            this.ll_TopalGetBanks.TabStop = true;
            this.ll_TopalGetBanks.Text = "Get Banks";
            this.ll_TopalGetBanks.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_TopalGetBanks_LinkClicked);
            // ll_TopalGetlanguages
            this.ll_TopalGetlanguages.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ll_TopalGetlanguages.Location = new System.Drawing.Point(3, 18);
            this.ll_TopalGetlanguages.Name = "ll_TopalGetlanguages";
            this.ll_TopalGetlanguages.Size = new System.Drawing.Size(185, 18);
            this.ll_TopalGetlanguages.TabIndex = 3;
            this.ll_TopalGetlanguages.TabStop = true;
            this.ll_TopalGetlanguages.Text = "Get Languages";
            this.ll_TopalGetlanguages.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_TopalGetlanguages_LinkClicked);
            // ll_TopalGetCurrencies
            this.ll_TopalGetCurrencies.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ll_TopalGetCurrencies.Location = new System.Drawing.Point(3, 36);
            this.ll_TopalGetCurrencies.Name = "ll_TopalGetCurrencies";
            this.ll_TopalGetCurrencies.Size = new System.Drawing.Size(185, 18);
            this.ll_TopalGetCurrencies.TabIndex = 2;
            this.ll_TopalGetCurrencies.TabStop = true;
            this.ll_TopalGetCurrencies.Text = "Get Currencies";
            this.ll_TopalGetCurrencies.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_TopalGetCurrencies_LinkClicked);
            // ll_TopalGetParties
            this.ll_TopalGetParties.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ll_TopalGetParties.Location = new System.Drawing.Point(3, 108);
            this.ll_TopalGetParties.Name = "ll_TopalGetParties";
            this.ll_TopalGetParties.Size = new System.Drawing.Size(185, 18);
            this.ll_TopalGetParties.TabIndex = 6;
            this.ll_TopalGetParties.TabStop = true;
            this.ll_TopalGetParties.Text = "Get Parties";
            this.ll_TopalGetParties.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ll_TopalGetParties_LinkClicked);
            // TopalGetOpenReceivables
            this.TopalGetOpenReceivables.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TopalGetOpenReceivables.Location = new System.Drawing.Point(3, 126);
            this.TopalGetOpenReceivables.Name = "TopalGetOpenReceivables";
            this.TopalGetOpenReceivables.Size = new System.Drawing.Size(185, 18);
            this.TopalGetOpenReceivables.TabIndex = 7;
            this.TopalGetOpenReceivables.TabStop = true;
            this.TopalGetOpenReceivables.Text = "Get Open Receivables";
            this.TopalGetOpenReceivables.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.TopalGetOpenReceivables_LinkClicked);
            // TopalGetAllReceivables
            this.TopalGetAllReceivables.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TopalGetAllReceivables.Location = new System.Drawing.Point(3, 144);
            this.TopalGetAllReceivables.Name = "TopalGetAllReceivables";
            this.TopalGetAllReceivables.Size = new System.Drawing.Size(185, 18);
            this.TopalGetAllReceivables.TabIndex = 8;
            this.TopalGetAllReceivables.TabStop = true;
            this.TopalGetAllReceivables.Text = "Get All Receivables";
            this.TopalGetAllReceivables.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.TopalGetAllReceivables_LinkClicked);
            // toolStrip1
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btn_LoginLogout,
            this.toolStripSeparator3,
            this.toolStripLabel1,
            this.cb_Clients,
            this.toolStripSeparator1,
            this.toolStripLabel2,
            this.cb_FiscalYears,
            this.toolStripSeparator2,
            this.toolStripLabel3,
            this.cb_VATPeriods});
            this.toolStrip1.Location = new System.Drawing.Point(3, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(649, 25);
            this.toolStrip1.TabIndex = 0;
            // btn_LoginLogout
            this.btn_LoginLogout.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btn_LoginLogout.Image = ((System.Drawing.Image)(resources.GetObject("btn_LoginLogout.Image")));
            this.btn_LoginLogout.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btn_LoginLogout.Name = "btn_LoginLogout";
            this.btn_LoginLogout.Size = new System.Drawing.Size(84, 22);
            this.btn_LoginLogout.Text = "Login/Logout";
            this.btn_LoginLogout.Click += new System.EventHandler(this.btn_LoginLogout_Click);
            // toolStripSeparator3
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // toolStripLabel1
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(38, 22);
            this.toolStripLabel1.Text = "Client";
            // cb_Clients
            this.cb_Clients.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_Clients.Name = "cb_Clients";
            this.cb_Clients.Size = new System.Drawing.Size(121, 25);
            this.cb_Clients.SelectedIndexChanged += new System.EventHandler(this.cb_Clients_SelectedIndexChanged);
            // toolStripSeparator1
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // toolStripLabel2
            this.toolStripLabel2.Name = "toolStripLabel2";
            this.toolStripLabel2.Size = new System.Drawing.Size(62, 22);
            this.toolStripLabel2.Text = "Fiscal Year";
            // cb_FiscalYears
            this.cb_FiscalYears.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_FiscalYears.Name = "cb_FiscalYears";
            this.cb_FiscalYears.Size = new System.Drawing.Size(121, 25);
            this.cb_FiscalYears.SelectedIndexChanged += new System.EventHandler(this.cb_FiscalYears_SelectedIndexChanged);
            // toolStripSeparator2
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // toolStripLabel3
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(66, 22);
            this.toolStripLabel3.Text = "VAT Period";
            // cb_VATPeriods
            this.cb_VATPeriods.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_VATPeriods.Name = "cb_VATPeriods";
            this.cb_VATPeriods.Size = new System.Drawing.Size(121, 25);
            this.cb_VATPeriods.SelectedIndexChanged += new System.EventHandler(this.cb_VATPeriods_SelectedIndexChanged);
            // FormTopal
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(684, 362);
            this.Controls.Add(this.toolStripContainer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(700, 400);
            this.Name = "FormTopal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PelvaTor";
            this.toolStripContainer.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer.ContentPanel.ResumeLayout(false);
            this.toolStripContainer.ContentPanel.PerformLayout();
            this.toolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer.TopToolStripPanel.PerformLayout();
            this.toolStripContainer.ResumeLayout(false);
            this.toolStripContainer.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.gb_Functions.ResumeLayout(false);
            this.tlp_SheetFunctions.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
