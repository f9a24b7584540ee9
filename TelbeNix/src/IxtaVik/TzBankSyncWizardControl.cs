/*
 * A two-page wizard control that loads bank data and pairs it with a set of chosen client rows. On
 * leaving the first page, the control takes either the web links held by m_urlForm or a local
 * path. It copies or downloads each candidate into the temp directory and unzips it if needed. It
 * then parses it into a bank table whose type depends on the extension and a file-name suffix. The
 * second page lists rows from a table passed in through SetClientTable, each with a checkbox. On
 * leaving that page, CreateDataSet puts the bank table and the ticked rows into DS and raises
 * OnDataSetReady. Download and parse progress both go through SetProcessState to the status strip.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using PelriDor;

#endregion

namespace IxtaVik
{
	#region Class TzBankSyncWizardControl

	[TzCustomConfigClass()]
	public class TzBankSyncWizardControl : UserControl
	{
		#region Components
		private PelriDor.TzWizard wizard;
		private PelriDor.TzWizardPage pageSelect;
		private PelriDor.TzGroupBox gb_Select;
		private PelriDor.TzWizardPage pageClient;
		protected PelriDor.TzGrid gridClients;
		private System.Windows.Forms.OpenFileDialog dlgOpenFile;
		private PelriDor.TzButton btn_AddURL;
		private PelriDor.TzRadioButton rb_Web;
		private PelriDor.Line line2;
		private PelriDor.TzLabel lbl_URL;
		private PelriDor.TzTextBox tb_URL;
		private PelriDor.TzTextBox tb_Path;
		private PelriDor.TzRadioButton rb_File;
		private PelriDor.TzButton btn_SelectPath;
		private PelriDor.Line line1;
		private PelriDor.TzLabel lbl_Path;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripProgressBar progressBar;
		private System.ComponentModel.IContainer components=null;
		private System.Windows.Forms.ToolStripStatusLabel lb_Process;
		/// <summary>
		/// Set when the first page closes and read by CreateDataSet; null when no source could be
		/// downloaded and parsed.
		/// </summary>
		private TzBankSynchronizationTable m_bankTable=null;
		/// <summary>
		/// Remembered so that progress events, which carry only a file and a percentage, keep
		/// showing the step last set by the three-argument SetProcessState.
		/// </summary>
		private TzBankSyncProcessState m_currentState;

		private TzURLForm m_urlForm = null;
		/// <summary>
		/// Supplied by SetClientTable; its rows fill the grid and its schema is cloned for the
		/// output table.
		/// </summary>
		private DataTable dt_Client = null;
		/// <summary>
		/// Replaced by CreateDataSet and set to null there when no client row is ticked.
		/// </summary>
		private DataSet ds_out = new DataSet();
        private TzPanel tzPanel1;
        private TzButton btn_deSelectAll;
        private TzButton btn_SelectAll;
		#endregion Components

		#region Constructors /Destructor

		public TzBankSyncWizardControl()
		{
			Init();
		}
		#endregion Constructors /Destructor

		#region Properties

		/// <summary>
		/// Read after OnDataSetReady; may be null when no client row was ticked.
		/// </summary>
		public DataSet DS
		{
			get { return ds_out;  }
		}

		/// <summary>
		/// Get/Set Path to the local document 
		/// </summary>
		[TzConfigItem()]
		public string LocalFilePath
		{
			get { return tb_Path.Text; }
			// The dialog's file name is kept in step with the text box so the browse dialog opens
			// at the current file.
			set 
			{
				tb_Path.Text = value;
				dlgOpenFile.FileName = value;
			}
		}
		
		[TzConfigItem()]
		public bool IsURLSelected
		{
			get { return rb_Web.Checked; }
			// Acts only on a real change and sets both radio buttons explicitly before refreshing
			// which inputs are enabled.
			set 
			{ 
				if( value != rb_Web.Checked )
				{
					rb_Web.Checked = value;
					rb_File.Checked = !value;
					RefreshEnabling();
				}
			}
		}
		#endregion Properties

		#region public

		/// <summary>
		/// Only a reference is kept; the grid is filled from it when the client page is shown.
		/// </summary>
		public void SetClientTable(DataTable dtClient)
		{
			dt_Client = dtClient;
		}
		#endregion public

		#region Init

		/// <summary>
		/// InitializeComponent must run first, because every later step uses controls created
		/// there.
		/// </summary>
		private void Init()
		{
			InitializeComponent();
			Localization();

			m_urlForm = new TzURLForm(); 
			tb_URL.Text = m_urlForm.UrlLinksVersion8;

			LocalFilePath = TzTypesSettings.BankFileName;
			// Makes the "process" cells editable as checkboxes; CreateDataSet reads their
			// BoolValue.
			gridClients.Columns["process"].EditControl = new TzGridCheckBox();

			RefreshEnabling();
		}
		#endregion Init

		#region Localization
		private void Localization()
		{
			gb_Select.TextID = 282004;
			rb_Web.TextID = 282005;
			rb_File.TextID = 282006;
			lbl_URL.TextID = 282007;
			lbl_Path.TextID = 282008;
			btn_SelectAll.TextID = 282009;
			btn_deSelectAll.TextID = 282010;
			gridClients.Columns["process"].CaptionID = 282011;
			gridClients.Columns["name"].CaptionID = 282013;
			gridClients.Columns["code"].CaptionID = 282012;
		}
		#endregion Localization

		#region RefreshEnabling

		/// <summary>
		/// Only the inputs of the checked source stay enabled.
		/// </summary>
		private void RefreshEnabling()
		{
			tb_Path.Enabled = rb_File.Checked;
			btn_SelectPath.Enabled = rb_File.Checked;

			btn_AddURL.Enabled = rb_Web.Checked;
			tb_URL.Enabled = rb_Web.Checked;
		}
		#endregion RefreshEnabling

		#region Download
		private void DownloadFile()
		{
			if( rb_Web.Checked)
			{
				TzLocalFileDownloader fileDownloader = new TzLocalFileDownloader();
			}
		}
		#endregion FileDownloader
	
		#region SetProcessState

		private void SetProcessState(string file, int progressPercent)
		{
			SetProcessState(m_currentState,file,progressPercent);
		}
		/// <summary>
		/// The label is the localized state text followed by the file name and "...". Both label
		/// and bar show while the percent is below 100 and hide at 100; for example, 40 shows them
		/// and 100 hides them. DoEvents lets the UI repaint while the work blocks the UI thread.
		/// </summary>
		private void SetProcessState(TzBankSyncProcessState state, string file, int progressPercent)
		{
			m_currentState = state;
			lb_Process.Text = TzLocalization.GetEnumText(state) + Path.GetFileName(file) + "...";
			progressBar.Minimum = 0;
			progressBar.Maximum = 100;
			progressBar.Value = progressPercent;
			
			progressBar.Style = ProgressBarStyle.Marquee;
			lb_Process.Visible = progressPercent < progressBar.Maximum;
			progressBar.Visible = progressPercent < progressBar.Maximum;
			Application.DoEvents();
		}
		#endregion SetProcessState
	
		#region CreateBankTable

		/**
			<summary>Creates and Fill bank table accoring to the file</summary>
			<param name="filePath"> File path to process</param> 
			<returns> Filled TzBankSynchroTable</returns> 
		**/
		private TzBankSynchronizationTable CreateBankTable(string filePath)
		{
			// A path with no extension gets the ASCII table. For ".xls", the last two characters
			// of the base name pick the table: "bank_f.xls" gives "_f" and so
			// TzFrExcelBankSyncTable. Any other extension or suffix falls back to ASCII. A base
			// name shorter than two characters makes Substring throw, which GetBankTable catches.
			TzBankSynchronizationTable bankTable = null; 

			if ( Path.GetExtension(filePath)==string.Empty )
			{
				bankTable = new TzASCIIBankSyncTable();
		
			} 
			else if ( Path.GetExtension(filePath)==".xls" )
			{
				if(Path.GetFileNameWithoutExtension(filePath).Substring(Path.GetFileNameWithoutExtension(filePath).Length-2)=="_e")
					bankTable =new TzEnExcelBankSyncTable(); 

				if(Path.GetFileNameWithoutExtension(filePath).Substring(Path.GetFileNameWithoutExtension(filePath).Length-2)=="_f")
					bankTable =new TzFrExcelBankSyncTable();

				if(Path.GetFileNameWithoutExtension(filePath).Substring(Path.GetFileNameWithoutExtension(filePath).Length-2)=="_d")
					bankTable =new TzDeExcelBankSyncTable();
			}

			if( bankTable == null )
			{
				bankTable =new TzASCIIBankSyncTable();
			}
			// Parse progress reuses the download handler. The handler is detached in finally, so a
			// failed parse leaves no subscription, and FillBankTable's exception still reaches the
			// caller.
			bankTable.OnParseFile += new TzFileProcessEventHandler(fileDownloader_OnFileDownload);

			try 
			{
				bankTable.FillBankTable(filePath);
			} 
			finally 
			{
				bankTable.OnParseFile -= new TzFileProcessEventHandler(fileDownloader_OnFileDownload);
			}
			return bankTable;
		}
		#endregion CreateBankTable

		/**
		 * Method fills output dataset
		 * 
		 */
		private void CreateDataSet()
		{
			// When dt_Client is null, ds_out is left unchanged. Clone copies only the schema.
			// ImportRow copies each ticked row through the DataRow stored in the grid row's Tag.
			// When a bank table exists, it is added first.
			if( dt_Client != null )
			{
				DataTable dtSyncClient = dt_Client.Clone();

				foreach(TzRow row in gridClients.Rows)
				{
					if( row["process"].BoolValue )
					{
						dtSyncClient.ImportRow(row.Tag as DataRow);
					}
				}
				if( dtSyncClient.Rows.Count > 0 )
				{
					ds_out = new DataSet();
				
					if( m_bankTable != null )
					{
						ds_out.Tables.Add(m_bankTable.Bank);
					}
					ds_out.Tables.Add(dtSyncClient);
				}
				else
				{
					ds_out = null;
				}
			}
			// Raised in every case, including when ds_out was set to null.
			if( OnDataSetReady != null)
			{
				OnDataSetReady(this, EventArgs.Empty);
			}
		}

		/**
			<summary>Parse Bank file and create TzBankSynchroTable wth data</summary>
			<param name="fileDownloader">File downloader to use</param> 
			<param name="sourcePath"> Source path of the bank file</param> 
			<returns> Filled TzBankSynchroTable</returns> 
		**/
		public TzBankSynchronizationTable GetBankTable(TzFileDownloader fileDownloader, string sourcePath)
		{
			return GetBankTable( fileDownloader, new string[]{sourcePath});
		}

		/**
			<summary>Parse Bank file and create TzBankSynchroTable wth data</summary>
			<param name="fileDownloader">File downloader to use</param> 
			<param name="sourcePaths"> Source paths of the bank file</param> 
			<returns> Filled TzBankSynchroTable</returns> 
		**/
		public TzBankSynchronizationTable GetBankTable(TzFileDownloader fileDownloader, string[] sourcePaths)
		{
			// Paths are tried in order, and the loop stops at the first one that downloads and
			// parses. A failed download moves on to the next path. A parse exception sets the
			// result to null and also moves on. The finally block reports 100 each time, which
			// hides the progress bar.
			TzBankSynchronizationTable bankTable = null;
            fileDownloader.OnFileDownload += new TzFileProcessEventHandler(fileDownloader_OnFileDownload);
			foreach( string path in sourcePaths)
			{
				string targetPath = Path.Combine(TzTypesSettings.GetTempDirectory(),Path.GetFileName(path));
				string processedFile = targetPath;

				if( fileDownloader.Download(path, targetPath) )
				{
					SetProcessState(TzBankSyncProcessState.Prepare, targetPath,0);
					try
					{
	                    // Only a ".zip" extension is unpacked; the comparison ignores letter case,
	                    // so ".ZIP" is unpacked as well.
	                    if (string.Equals(Path.GetExtension(targetPath), ".zip", StringComparison.OrdinalIgnoreCase))
						{
							processedFile = TzUtils.UnZipFile(targetPath, null, false);
						}	
						bankTable = CreateBankTable(processedFile);
						// If the file was not zipped, both calls name the same file.
						TzUtils.DeleteFile(processedFile, false);
						TzUtils.DeleteFile(targetPath, false);
						// Leaving the loop from inside try still runs the finally block first.
						break;	
					}
					catch
					{
						bankTable=null;
					}
					finally
					{
						SetProcessState(TzBankSyncProcessState.Prepare, targetPath,100);
					}
				}
				if(bankTable != null)
					break;
			}
			fileDownloader.OnFileDownload -= new TzFileProcessEventHandler(fileDownloader_OnFileDownload);
			return bankTable;
		}

		/// <summary>
		/// Shared by download and parse events; the label uses m_currentState.
		/// </summary>
		private void fileDownloader_OnFileDownload(TzFileProcessEventArg e)
		{
			SetProcessState(e.FileName,e.Percent);
		}


		#region Dispose

		/// <summary>
		/// m_urlForm is created in Init and does not belong to components, so it is disposed here
		/// by hand.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(m_urlForm != null)
				{
					m_urlForm.Dispose();
					m_urlForm = null;
				}
			}
			base.Dispose( disposing );
		}

		#endregion Dispose

		private void btn_SelectPath_Click(object sender, EventArgs e)
		{
			// Cancelling the dialog leaves the path unchanged.
			dlgOpenFile.FileName = tb_Path.Text;
            if (dlgOpenFile.ShowDialog() == DialogResult.OK)
			{
				LocalFilePath = dlgOpenFile.FileName;
			}
		}

		/// <summary>
		/// Both radio buttons are wired to this handler.
		/// </summary>
		private void rb_Web_CheckedChanged(object sender, EventArgs e)
		{
			RefreshEnabling();

		}

		private void btn_AddURL_Click(object sender, EventArgs e)
		{
			// The text box is refreshed from the form's links whatever the dialog result.
			m_urlForm.ShowDialog(this.FindForm());
			tb_URL.Text =  m_urlForm.UrlLinksVersion8;
		}

		private void btn_SelectAll_Click(object sender, EventArgs e)
		{
			foreach(TzRow row in gridClients.Rows)
			{
				row["process"].Value = true;
			}
		}

		private void btn_deSelectAll_Click(object sender, EventArgs e)
		{
			foreach(TzRow row in gridClients.Rows)
			{
				row["process"].Value = false;
			}
		}

		/// <summary>
		/// Next is disabled while the load blocks. A missing local file shows a message and cancels
		/// the page change. A null bank table does not cancel the change, and CreateDataSet then
		/// leaves the bank table out.
		/// </summary>
		private void pageSelect_BeforeCloseFromNext(object sender, PageEventArgs e)
		{
			wizard.NextEnabled = false;
			if( rb_Web.Checked )
			{
				m_bankTable = GetBankTable(new TzHttpWebFileDownloader(),m_urlForm.Links);
			}
			else
			{
				if( ! File.Exists(LocalFilePath) )
				{
					MessageBox.Show(TzLocalization.CreateText(282203, "File not found. Please select bank file"));
					e.Cancel = true;
				}
				else
				{
					m_bankTable = GetBankTable(new TzLocalFileDownloader(),LocalFilePath);
				}
			}
			wizard.NextEnabled = true;
		}

		/// <summary>
		/// Each time the page is shown, the grid is rebuilt from dt_Client. Tag keeps the source
		/// DataRow so CreateDataSet can import it. BeginUpdate and EndUpdate wrap the bulk insert.
		/// </summary>
		private void pageClient_ShowFromNext(object sender, EventArgs e)
		{
			if( dt_Client == null )
				return;
			gridClients.BeginUpdate();

			gridClients.Rows.Clear();

			List<TzRow> rows = new List<TzRow>();
			foreach(DataRow row in dt_Client.Rows)
			{
				TzRow item = gridClients.NewRow();
				item.Tag = row;
				item["code"].Value = row["code"];
				item["name"].Value = row["name"];
				
				rows.Add(item); 
			}
			
			gridClients.Rows.AddRange(rows);  
			
			gridClients.EndUpdate();
		}

		/// <summary>
		/// The output is built each time the client page is left forward.
		/// </summary>
		private void pageClient_CloseFromNext(object sender, PageEventArgs e)
		{
			CreateDataSet();
		}
	
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			PelriDor.TzColumn tzColumn1 = new PelriDor.TzColumn();
			PelriDor.TzColumn tzColumn2 = new PelriDor.TzColumn();
			PelriDor.TzColumn tzColumn3 = new PelriDor.TzColumn();
			this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.lb_Process = new System.Windows.Forms.ToolStripStatusLabel();
			this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.wizard = new PelriDor.TzWizard();
			this.pageClient = new PelriDor.TzWizardPage();
			this.gridClients = new PelriDor.TzGrid();
			this.tzPanel1 = new PelriDor.TzPanel();
			this.btn_deSelectAll = new PelriDor.TzButton();
			this.btn_SelectAll = new PelriDor.TzButton();
			this.pageSelect = new PelriDor.TzWizardPage();
			this.gb_Select = new PelriDor.TzGroupBox();
			this.tb_URL = new PelriDor.TzTextBox();
			this.btn_AddURL = new PelriDor.TzButton();
			this.rb_Web = new PelriDor.TzRadioButton();
			this.line2 = new PelriDor.Line();
			this.lbl_URL = new PelriDor.TzLabel();
			this.tb_Path = new PelriDor.TzTextBox();
			this.rb_File = new PelriDor.TzRadioButton();
			this.btn_SelectPath = new PelriDor.TzButton();
			this.line1 = new PelriDor.Line();
			this.lbl_Path = new PelriDor.TzLabel();
			this.statusStrip.SuspendLayout();
			this.wizard.SuspendLayout();
			this.pageClient.SuspendLayout();
			this.tzPanel1.SuspendLayout();
			this.pageSelect.SuspendLayout();
			this.gb_Select.SuspendLayout();
			this.SuspendLayout();
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lb_Process,
            this.progressBar});
			this.statusStrip.Location = new System.Drawing.Point(0, 341);
			this.statusStrip.Name = "statusStrip";
			this.statusStrip.Size = new System.Drawing.Size(799, 22);
			this.statusStrip.TabIndex = 1;
			this.statusStrip.Text = "statusStrip1";
			// 
			// lb_Process
			// 
			this.lb_Process.Name = "lb_Process";
			this.lb_Process.Size = new System.Drawing.Size(47, 17);
			this.lb_Process.Text = "Process";
			this.lb_Process.Visible = false;
			// 
			// progressBar
			// 
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(100, 16);
			this.progressBar.Visible = false;
			// 
			// wizard
			// 
			this.wizard.Controls.Add(this.pageClient);
			this.wizard.Controls.Add(this.pageSelect);
			this.wizard.Dock = System.Windows.Forms.DockStyle.Fill;
			this.wizard.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.wizard.Location = new System.Drawing.Point(0, 0);
			this.wizard.Name = "wizard";
			this.wizard.Pages.AddRange(new PelriDor.TzWizardPage[] {
            this.pageSelect,
            this.pageClient});
			this.wizard.Size = new System.Drawing.Size(799, 341);
			this.wizard.TabIndex = 0;
			// 
			// pageClient
			// 
			this.pageClient.Controls.Add(this.gridClients);
			this.pageClient.Controls.Add(this.tzPanel1);
			this.pageClient.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pageClient.IsFinishPage = false;
			this.pageClient.Location = new System.Drawing.Point(0, 0);
			this.pageClient.Name = "pageClient";
			this.pageClient.Size = new System.Drawing.Size(799, 293);
			this.pageClient.TabIndex = 2;
			this.pageClient.CloseFromNext += new PelriDor.PageEventHandler(this.pageClient_CloseFromNext);
			this.pageClient.ShowFromNext += new System.EventHandler(this.pageClient_ShowFromNext);
			// 
			// gridClients
			// 
			this.gridClients.ActivateFirstCellOnEnter = true;
			this.gridClients.AllowDelete = false;
			this.gridClients.AllowDrop = true;
			this.gridClients.AllowFiltering = true;
			this.gridClients.AllowMultiSelect = false;
			this.gridClients.BackColor = System.Drawing.Color.White;
			this.gridClients.CanAddNewRow = false;
			this.gridClients.CanSearch = false;
			this.gridClients.ColumnBackColor = System.Drawing.Color.LightGray;
			tzColumn1.AllowEdit = true;
			tzColumn1.AllowFiltering = true;
			tzColumn1.AllowResize = true;
			tzColumn1.AllowSort = true;
			tzColumn1.BackColor = System.Drawing.Color.Empty;
			tzColumn1.Caption = "Synchronize";
			tzColumn1.ExportAsDate = false;
			tzColumn1.Name = "process";
			tzColumn1.SearchEntryEnabled = true;
			tzColumn1.SortType = System.Windows.Forms.SortOrder.None;
			tzColumn1.Tag = null;
			tzColumn1.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			tzColumn1.Visible = true;
			tzColumn1.Width = 40;
			tzColumn2.AllowEdit = false;
			tzColumn2.AllowFiltering = true;
			tzColumn2.AllowResize = true;
			tzColumn2.AllowSort = true;
			tzColumn2.BackColor = System.Drawing.Color.Empty;
			tzColumn2.Caption = "Client#";
			tzColumn2.ExportAsDate = false;
			tzColumn2.Name = "code";
			tzColumn2.SearchEntryEnabled = true;
			tzColumn2.SortType = System.Windows.Forms.SortOrder.None;
			tzColumn2.Tag = null;
			tzColumn2.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			tzColumn2.Visible = true;
			tzColumn2.Width = 45;
			tzColumn3.AllowEdit = false;
			tzColumn3.AllowFiltering = true;
			tzColumn3.AllowResize = true;
			tzColumn3.AllowSort = true;
			tzColumn3.BackColor = System.Drawing.Color.Empty;
			tzColumn3.Caption = "Client Name";
			tzColumn3.ExportAsDate = false;
			tzColumn3.Name = "name";
			tzColumn3.SearchEntryEnabled = true;
			tzColumn3.SortType = System.Windows.Forms.SortOrder.None;
			tzColumn3.Tag = null;
			tzColumn3.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			tzColumn3.Visible = true;
			tzColumn3.Width = 150;
			this.gridClients.Columns.AddRange(new PelriDor.TzColumn[] {
            tzColumn1,
            tzColumn2,
            tzColumn3});
			this.gridClients.ConfigActive = true;
			this.gridClients.ConfirmDelete = false;
			this.gridClients.CopyCellVisibleWhenCreateNewRow = false;
			this.gridClients.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.gridClients.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridClients.DoNotShowCaptionCreateNewRow = false;
			this.gridClients.FirstVisibleRowNumber = 0;
			this.gridClients.LineColor = System.Drawing.Color.LightGray;
			this.gridClients.Location = new System.Drawing.Point(0, 0);
			this.gridClients.Name = "gridClients";
			this.gridClients.ReadOnly = false;
			this.gridClients.RowsCount = 0;
			this.gridClients.RowsCountToSendRequest = 5;
			this.gridClients.ShowExportExcel = true;
			this.gridClients.Size = new System.Drawing.Size(799, 259);
			this.gridClients.Sortable = true;
			this.gridClients.TabIndex = 4;
			this.gridClients.UnFocusedSelectedColor = System.Drawing.Color.Gray;
			this.gridClients.VirtualSorting = false;
			// 
			// tzPanel1
			// 
			this.tzPanel1.Controls.Add(this.btn_deSelectAll);
			this.tzPanel1.Controls.Add(this.btn_SelectAll);
			this.tzPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tzPanel1.Location = new System.Drawing.Point(0, 259);
			this.tzPanel1.Name = "tzPanel1";
			this.tzPanel1.Size = new System.Drawing.Size(799, 34);
			this.tzPanel1.TabIndex = 5;
			// 
			// btn_deSelectAll
			// 
			this.btn_deSelectAll.BackColor = System.Drawing.SystemColors.Control;
			this.btn_deSelectAll.Location = new System.Drawing.Point(98, 6);
			this.btn_deSelectAll.Name = "btn_deSelectAll";
			this.btn_deSelectAll.Size = new System.Drawing.Size(75, 23);
			this.btn_deSelectAll.TabIndex = 1;
			this.btn_deSelectAll.Text = "Deselect All";
			this.btn_deSelectAll.TextID = 0;
			this.btn_deSelectAll.TooltipText = "";
			this.btn_deSelectAll.UseVisualStyleBackColor = true;
			this.btn_deSelectAll.Click += new System.EventHandler(this.btn_deSelectAll_Click);
			// 
			// btn_SelectAll
			// 
			this.btn_SelectAll.BackColor = System.Drawing.SystemColors.Control;
			this.btn_SelectAll.Location = new System.Drawing.Point(3, 6);
			this.btn_SelectAll.Name = "btn_SelectAll";
			this.btn_SelectAll.Size = new System.Drawing.Size(75, 23);
			this.btn_SelectAll.TabIndex = 0;
			this.btn_SelectAll.Text = "Select All";
			this.btn_SelectAll.TextID = 0;
			this.btn_SelectAll.TooltipText = "";
			this.btn_SelectAll.UseVisualStyleBackColor = true;
			this.btn_SelectAll.Click += new System.EventHandler(this.btn_SelectAll_Click);
			// 
			// pageSelect
			// 
			this.pageSelect.Controls.Add(this.gb_Select);
			this.pageSelect.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pageSelect.IsFinishPage = false;
			this.pageSelect.Location = new System.Drawing.Point(0, 0);
			this.pageSelect.Name = "pageSelect";
			this.pageSelect.Size = new System.Drawing.Size(799, 293);
			this.pageSelect.TabIndex = 1;
			this.pageSelect.BeforeCloseFromNext += new PelriDor.PageEventHandler(this.pageSelect_BeforeCloseFromNext);
			// 
			// gb_Select
			// 
			this.gb_Select.Controls.Add(this.tb_URL);
			this.gb_Select.Controls.Add(this.btn_AddURL);
			this.gb_Select.Controls.Add(this.rb_Web);
			this.gb_Select.Controls.Add(this.line2);
			this.gb_Select.Controls.Add(this.lbl_URL);
			this.gb_Select.Controls.Add(this.tb_Path);
			this.gb_Select.Controls.Add(this.rb_File);
			this.gb_Select.Controls.Add(this.btn_SelectPath);
			this.gb_Select.Controls.Add(this.line1);
			this.gb_Select.Controls.Add(this.lbl_Path);
			this.gb_Select.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gb_Select.Location = new System.Drawing.Point(0, 0);
			this.gb_Select.Name = "gb_Select";
			this.gb_Select.Size = new System.Drawing.Size(799, 293);
			this.gb_Select.TabIndex = 0;
			this.gb_Select.TabStop = false;
			this.gb_Select.Text = "Please Select Bank Synchronization Source ";
			// 
			// tb_URL
			// 
			this.tb_URL.AllowPaste = true;
			this.tb_URL.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tb_URL.Location = new System.Drawing.Point(71, 50);
			this.tb_URL.Name = "tb_URL";
			this.tb_URL.ReadOnly = true;
			this.tb_URL.Size = new System.Drawing.Size(664, 21);
			this.tb_URL.TabIndex = 17;
			this.tb_URL.TabStop = false;
			// 
			// btn_AddURL
			// 
			this.btn_AddURL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_AddURL.BackColor = System.Drawing.SystemColors.Control;
			this.btn_AddURL.Location = new System.Drawing.Point(741, 49);
			this.btn_AddURL.Name = "btn_AddURL";
			this.btn_AddURL.Size = new System.Drawing.Size(36, 21);
			this.btn_AddURL.TabIndex = 19;
			this.btn_AddURL.Text = "...";
			this.btn_AddURL.TextID = 0;
			this.btn_AddURL.TooltipText = "";
			this.btn_AddURL.UseVisualStyleBackColor = true;
			this.btn_AddURL.Click += new System.EventHandler(this.btn_AddURL_Click);
			// 
			// rb_Web
			// 
			this.rb_Web.AutoSize = true;
			this.rb_Web.Checked = true;
			this.rb_Web.Location = new System.Drawing.Point(8, 20);
			this.rb_Web.Name = "rb_Web";
			this.rb_Web.Size = new System.Drawing.Size(122, 17);
			this.rb_Web.TabIndex = 15;
			this.rb_Web.Text = "Download from WEB";
			this.rb_Web.TextID = 0;
			this.rb_Web.UseVisualStyleBackColor = true;
			this.rb_Web.CheckedChanged += new System.EventHandler(this.rb_Web_CheckedChanged);
			// 
			// line2
			// 
			this.line2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.line2.Caption = "";
			this.line2.LineColor = System.Drawing.Color.LightGray;
			this.line2.LineOrientation = PelriDor.LineOrientation.Horizontal;
			this.line2.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			this.line2.LineWidth = 1;
			this.line2.Location = new System.Drawing.Point(136, 20);
			this.line2.Name = "line2";
			this.line2.Size = new System.Drawing.Size(653, 18);
			this.line2.TabIndex = 18;
			this.line2.TextID = 0;
			// 
			// lbl_URL
			// 
			this.lbl_URL.AutoEllipsis = true;
			this.lbl_URL.AutoSize = true;
			this.lbl_URL.Location = new System.Drawing.Point(24, 53);
			this.lbl_URL.Name = "lbl_URL";
			this.lbl_URL.Size = new System.Drawing.Size(30, 13);
			this.lbl_URL.TabIndex = 16;
			this.lbl_URL.Text = "URL:";
			this.lbl_URL.TextID = 0;
			this.lbl_URL.TooltipText = "";
			// 
			// tb_Path
			// 
			this.tb_Path.AllowPaste = true;
			this.tb_Path.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tb_Path.Location = new System.Drawing.Point(72, 117);
			this.tb_Path.Name = "tb_Path";
			this.tb_Path.ReadOnly = true;
			this.tb_Path.Size = new System.Drawing.Size(663, 21);
			this.tb_Path.TabIndex = 12;
			this.tb_Path.TabStop = false;
			// 
			// rb_File
			// 
			this.rb_File.AutoSize = true;
			this.rb_File.Location = new System.Drawing.Point(8, 83);
			this.rb_File.Name = "rb_File";
			this.rb_File.Size = new System.Drawing.Size(71, 17);
			this.rb_File.TabIndex = 10;
			this.rb_File.Text = "Select file";
			this.rb_File.TextID = 0;
			this.rb_File.UseVisualStyleBackColor = true;
			this.rb_File.CheckedChanged += new System.EventHandler(this.rb_Web_CheckedChanged);
			// 
			// btn_SelectPath
			// 
			this.btn_SelectPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_SelectPath.BackColor = System.Drawing.SystemColors.Control;
			this.btn_SelectPath.Location = new System.Drawing.Point(741, 116);
			this.btn_SelectPath.Name = "btn_SelectPath";
			this.btn_SelectPath.Size = new System.Drawing.Size(36, 21);
			this.btn_SelectPath.TabIndex = 13;
			this.btn_SelectPath.Text = "...";
			this.btn_SelectPath.TextID = 0;
			this.btn_SelectPath.TooltipText = "";
			this.btn_SelectPath.UseVisualStyleBackColor = true;
			this.btn_SelectPath.Click += new System.EventHandler(this.btn_SelectPath_Click);
			// 
			// line1
			// 
			this.line1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.line1.Caption = "";
			this.line1.LineColor = System.Drawing.Color.LightGray;
			this.line1.LineOrientation = PelriDor.LineOrientation.Horizontal;
			this.line1.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			this.line1.LineWidth = 1;
			this.line1.Location = new System.Drawing.Point(136, 85);
			this.line1.Name = "line1";
			this.line1.Size = new System.Drawing.Size(653, 18);
			this.line1.TabIndex = 14;
			this.line1.TextID = 0;
			// 
			// lbl_Path
			// 
			this.lbl_Path.AutoEllipsis = true;
			this.lbl_Path.AutoSize = true;
			this.lbl_Path.Location = new System.Drawing.Point(25, 120);
			this.lbl_Path.Name = "lbl_Path";
			this.lbl_Path.Size = new System.Drawing.Size(33, 13);
			this.lbl_Path.TabIndex = 11;
			this.lbl_Path.Text = "Path:";
			this.lbl_Path.TextID = 0;
			this.lbl_Path.TooltipText = "";
			// 
			// TzBankSyncWizardControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.wizard);
			this.Controls.Add(this.statusStrip);
			this.MinimumSize = new System.Drawing.Size(690, 225);
			this.Name = "TzBankSyncWizardControl";
			this.Size = new System.Drawing.Size(799, 363);
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.wizard.ResumeLayout(false);
			this.pageClient.ResumeLayout(false);
			this.tzPanel1.ResumeLayout(false);
			this.pageSelect.ResumeLayout(false);
			this.gb_Select.ResumeLayout(false);
			this.gb_Select.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		/// <summary>
		/// Raised by CreateDataSet once DS has been rebuilt.
		/// </summary>
		public event EventHandler OnDataSetReady = null;
	}
	#endregion Class TzBankSyncWizardControl
}
