/*
 * Runs report jobs on a reporting engine, using report rows held in DataSets. The printing, design
 * and export methods first call Load, which writes the stored report body to a temporary project
 * file, and then SetListLabel, which turns fixed info tables into engine variables and binds the
 * rest of the DataSet. Load must come before SetListLabel, because Load sets the project type, the
 * report metadata and the project path that the binding and the engine calls read. The `action`
 * field records the current operation and decides which engine event handlers UnSignEventHandlers
 * detaches afterwards. A multi-part job prints each DataSet twice, first to count pages and then
 * with page numbers shifted, and joins the preview files into one. Temporary project, backup and
 * preview files are removed by extension after the page-count passes and after exports.
 */
using combit.ListLabel21;
using combit.ListLabel21.Dom;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using TelbeNix;
using TelbeNix.Properties;

namespace IxtaVik
{
    /// <summary>
    /// Owns one engine instance and runs every report operation on it. The fields set by Load and
    /// SetListLabel are shared by all operations, so each operation overwrites the state the
    /// previous one left behind.
    /// </summary>
    public class TzReportManagerCore : IDisposable
    {
        #region fields
        /// <summary>
        /// Licensing string handed to the engine in the constructor and again in SetLanguage.
        /// </summary>
        private const string license = "YOUR_LICENSE_KEY";
        /// <summary>
        /// Static counter shared by all instances and raised by every constructor; each instance
        /// reads the current shared value when it builds its log prefix.
        /// </summary>
        private static int id = 0;

        /// <summary>
        /// Engine wrapper created once in the constructor and reused by every call until Dispose
        /// sets it to null.
        /// </summary>
        private TzListLabel ll;
        private NLogger _logger;
        /// <summary>
        /// DataSet returned by TzReportUtils.GetReportDataSet in Load; SetDataTable removes the
        /// flattened tables from it before it is bound to the engine.
        /// </summary>
        private DataSet sourceDS;
        /// <summary>
        /// Raised by ll_DrawPage_toCalculatePageCount; Print(list) zeroes it before each counting
        /// run and reads it afterwards.
        /// </summary>
        private int pageCount;
        /// <summary>
        /// One dictionary per row position of the variable tables, keyed "Table.Column"; each
        /// SetListLabel call builds it anew.
        /// </summary>
        private List<Dictionary<string, object>> listVariables;
        /// <summary>
        /// Current operation. UnSignEventHandlers and ToShowExceptions branch on it, so it must
        /// still hold the value that was set when the handlers were attached.
        /// </summary>
        private TzReportPrintAction action = TzReportPrintAction.Print;
        /// <summary>
        /// Path of the temporary project file written by Load, or, after Design, the last project
        /// file the designer used; RemoveTemporaryFilesCore derives every file it deletes from this
        /// path.
        /// </summary>
        private string fileName = string.Empty;
        /// <summary>
        /// Filter-document values that Load reads from the ReportFilter table and that are passed
        /// to TzDesignerObject when printing.
        /// </summary>
        private bool documentIsLink;
        private byte[] documentImage;
        private string documentFileName = string.Empty;
        /// <summary>
        /// Set only inside Cancel while an abort is being requested; volatile so that a Cancel call
        /// on another thread reads the current value.
        /// </summary>
        private volatile bool isAborting;
        private bool isLabel;

        public string FileName
        {
            get { return fileName; }
        }        
        /// <summary>
        /// Collects the text of each expression error the engine raises; this class never clears
        /// it, so errors accumulate across runs of the same instance.
        /// </summary>
        public List<string> list_error = new List<string>();
        #endregion

        #region Actions
        public delegate void TzExportSettingsEventHandler(TzExportSettingsEventArgs e);
        public delegate void TzPrintProgressEventHandler(TzPrintProgressEventArgs e);
        public delegate void TzSetNameEventHandler(string reportName);

        public event TzSetNameEventHandler OnSetReportName;
        public event TzPrintProgressEventHandler OnBeforePrintProgress;
        public event TzPrintProgressEventHandler OnAfterPrintProgress;
        public event TzExportSettingsEventHandler OnNeedExportSettings;
        public event TzExportSettingsEventHandler OnSaveExportSettings;
        public event TzNeedSaveImageEventHandler OnNeedSaveImage;
        /// <summary>
        /// Extensions whose project, backup and preview files RemoveTemporaryFilesCore deletes next
        /// to the project file.
        /// </summary>
        private static List<string> list_llExtensions = new List<string>(new[] { "ll", "lst", "lbl", "lsv", "lbv", "lbp", "lsp" });

        /// <summary>
        /// True only for the interactive preview actions, Print and PreviewLLFile.
        /// </summary>
        public bool ToShowExceptions
        {
            get
            {
                return action == TzReportPrintAction.Print || action == TzReportPrintAction.PreviewLLFile;
            }
        }
        #endregion

        #region info fields
        /// <summary>
        /// Zoom choice passed to Print(DataSet, ...) and applied by ll_DrawPage_toSetZoom.
        /// </summary>
        private int reportZoom;
        /// <summary>
        /// Report metadata imported from the first info row in Load; the properties below read its
        /// named values, so they always describe the most recently loaded report.
        /// </summary>
        private TzReportInfo info = new TzReportInfo();
        /// <summary>
        /// Label or List, chosen in Load from the isLabel flag; it selects how variables are bound,
        /// the project type for print and export, and which project file is kept when viewing.
        /// </summary>
        private LlProject llProject = LlProject.Label;

        public Guid ReportID
        {
            get
            {
                return info["reportID"].GuidValue;
            }
        }
        public TzReportType ReportType
        {
            get
            {
                return (TzReportType)info["reportType"].IntValue;
            }
        }
        public string DataMember
        {
            get
            {
                return info["dataMember"].StringTrimValue;
            }
        }
        public string Name
        {
            get
            {
                return info["name"].StringTrimValue;
            }
        }
        public int ClientFID
        {
            get
            {
                return info["clientFID"].IntValue;
            }
        }
        private string reportBody = string.Empty;
        public string ReportBody
        {
            get
            {
                return reportBody;
            }
        }
        #endregion
        #region constructor

        /// <summary>
        /// Creates one engine per instance and sets the language, licensing and options that stay
        /// in force for every later call; a null logger is replaced by one named "Report".
        /// Expression errors are routed to list_error for the life of the instance.
        /// </summary>
        public TzReportManagerCore(LlLanguage language = LlLanguage.Default, NLogger logger = null)
        {
            id++;

            _logger = logger != null ? logger : new NLogger("Report");
            ll = new TzListLabel();
            ll.Language = language;
            ll.LicensingInfo = license;
            ll.NoNoTableCheck = true;
            ll.AutoShowSelectFile = false;
            ll.Core.LlSetOption(LlOption.ConvertCRLF, 1);
            ll.Core.LlSetOption(LlOption.Units, 5);
            ll.ExpressionError += ll_ExpressionError;
        }
        #endregion

        #region Print, Design      
        /// <summary>
        /// Prints several DataSets as one job in two passes and returns the path of a combined .ll
        /// preview file. It returns an empty string when a progress handler cancels or when the
        /// first part yields no preview file. Pass one counts each part's pages; pass two rewrites
        /// each report body with its page offset and the job total, prints again and appends the
        /// result. Example: parts of 3, 2 and 4 pages give a total of 9 and offsets 0, 3 and 5.
        /// </summary>
        public string Print(List<DataSet> list_reportsDS)
        {
            int count = list_reportsDS.Count;
            string source = string.Format("{0}\tPrint [list]", id);
            LogMessage(source, "List<DataSet>.Count " + list_reportsDS.Count);
            LogMessage(source, "CALCULATE PAGE COUNT");
            // GetPageCount stays set for the whole first pass, so UnSignEventHandlers detaches the
            // page-counting handler after each part.
            action = TzReportPrintAction.GetPageCount;

            int totalPageCount = 0;
            List<int> list_partPageCount = new List<int>();
            Dictionary<int, DesignerObject> dict_designerObject = new Dictionary<int, DesignerObject>();

            for (int i = 0; i < count; i++)
            {

                // A handler that sets Cancel on the before-event stops the whole job; the return
                // value of the after-event is ignored.
                if (SendInfoAboutCurrentPrintProgress(true, true, i))
                {
                    return string.Empty;
                }
                // Pass one works on a copy, so the counting run leaves the caller's DataSet
                // untouched until pass two.
                DataSet ds = list_reportsDS[i].Copy();
                LogMessage(source, string.Format("Load Dataset: {0}", i+1));
                Load(ds);
                SetListLabel();
                // Counts the finished pages of this run into pageCount; it is attached once per
                // part and detached again at the end of the iteration.
                ll.DrawPage += new DrawPageHandler(ll_DrawPage_toCalculatePageCount);
                // Comparing the designer object count before and after the call shows whether
                // CheckForNeedDesignerObject added one for a filter report; that object is kept
                // under the part index and reused in pass two.
                int designerObjectCount = ll.DesignerObjects.Count;
                CheckForNeedDesignerObject(false);
                if (ll.DesignerObjects.Count > designerObjectCount)
                {
                    dict_designerObject.Add(i, ll.DesignerObjects[ll.DesignerObjects.Count - 1]);
                }
                pageCount = 0;
                ll.tempFilePath = fileName;
                LogMessage(source, "Print report");
                // Runs in preview-control mode with no window handle, only so that the page events
                // fire and can be counted.
                ll.Print(null, llProject, fileName, false, LlPrintMode.PreviewControl, LlBoxType.None, IntPtr.Zero, "Please Wait ...", false, null);
                totalPageCount += pageCount;
                list_partPageCount.Add(pageCount);
                LogMessage(source, "pageCount " + pageCount);
                RemoveTemporaryFiles(false);
                UnSignEventHandlers();
                SendInfoAboutCurrentPrintProgress(false, true, i);
            }
            LogMessage(source, string.Format("Page count calcualted:{0}", totalPageCount));
            LogMessage(source, "SET PAGE COUNT");
            // The job file gets a new GUID name in the temporary directory; the caller receives
            // its path and must handle it, as Export(list) does by deleting it.
            string reportJobFileName = TzTypesSettings.GetTempFileFullPath(Guid.NewGuid() + ".ll", true);
            int offsetPrevious = 0;
            LogMessage(source, "reportJob fileName " + reportJobFileName);
            for (int i = 0; i < count; i++)
            {
                if (SendInfoAboutCurrentPrintProgress(true, false, i))
                {
                    return string.Empty;
                }
                // The first part starts the job file, and every later part is appended to it.
                action = i == 0 ? TzReportPrintAction.SetPageCountFirst : TzReportPrintAction.SetPageCountOther;
                DataSet ds = list_reportsDS[i];

                // Writes the rewritten body back into the caller's DataSet, shifted by the pages
                // that earlier parts printed and given the job total, before Load writes it to the
                // project file.
                ds.Tables["_Report_Report"].Rows[0]["reportBody"] = TzReportUtils.ReplaceLLMethods((string)ds.Tables["_Report_Report"].Rows[0]["reportBody"], offsetPrevious, totalPageCount);
                Load(ds);
                SetListLabel();
                // CheckForNeedDesignerObject is not called in this pass, so a filter part gets
                // back the object created for it in pass one.
                if (dict_designerObject.ContainsKey(i))
                {
                    ll.DesignerObjects.Clear();
                    ll.DesignerObjects.Add(dict_designerObject[i]);
                }

                ll.tempFilePath = fileName;
                LogMessage(source, "Print report");
                ll.Print(null, llProject, fileName, false, LlPrintMode.PreviewControl, LlBoxType.None, IntPtr.Zero, "Please Wait ...", false, null);
                // The preview output is looked for next to the project file, under the same name
                // with the .ll extension.
                string currentReportPrintFileName = Path.ChangeExtension(fileName, "ll");
                LogMessage(source, "ll fileName " + currentReportPrintFileName);
                if (action == TzReportPrintAction.SetPageCountFirst)
                {
                    if (!File.Exists(currentReportPrintFileName))
                    {
                        return string.Empty;
                    }

                    // Overwrites any existing file of that name with the first part's preview.
                    File.Copy(currentReportPrintFileName, reportJobFileName, true);
                    LogMessage(source, "fileName " + currentReportPrintFileName + " copied to " + reportJobFileName);
                }
                else
                {
                    // Opens the job file and appends this part's pages; Close runs before the
                    // part's temporary files, including the appended .ll file, are removed.
                    PreviewFile previewFile = new PreviewFile(reportJobFileName, false);
                    previewFile.Append(currentReportPrintFileName);
                    previewFile.Close();
                    LogMessage(source, "fileName " + currentReportPrintFileName + " appended to " + reportJobFileName);
                }
                RemoveTemporaryFiles(false);
                UnSignEventHandlers();
                SendInfoAboutCurrentPrintProgress(false, false, i);
                // The offset for the next part grows by this part's page count from pass one.
                offsetPrevious += list_partPageCount[i];
            }
            LogMessage(source, "success");
            return reportJobFileName;

        }
        /// <summary>
        /// Shows one report in the given preview control. The zoom handler and the PDF save options
        /// are attached for this run only and detached by UnSignEventHandlers while action is still
        /// Print; temporary files are left in place.
        /// </summary>
        public void Print(DataSet ds, int reportZoom, IntPtr handle, ListLabelPreviewControl previewControl)
        {
            action = TzReportPrintAction.Print;
            this.reportZoom = reportZoom;
            string source = string.Format("{0}\tPrint", id);

            LogMessage(source, "start");
            Load(ds);
            SetListLabel();

            ll.DrawPage += new DrawPageHandler(ll_DrawPage_toSetZoom);
            ll.DefinePrintOptions += ll_DefinePrintOptions;
            ll.PreviewControl = previewControl;
            CheckForNeedDesignerObject(false);
            ll.tempFilePath = fileName;
            LogMessage(source, "print");
            ll.Print(null, llProject, fileName, false, LlPrintMode.PreviewControl, LlBoxType.None, handle, "Please Wait ...", false, null);
            UnSignEventHandlers();
            LogMessage(source, "success");

        }
        /// <summary>
        /// Opens the designer on the temporary project file. Afterwards fileName points to the
        /// project file the designer last used; when that file lies outside the temporary
        /// directory, its scratch files are deleted with isViewing set, so the project file itself
        /// is kept.
        /// </summary>
        public void Design(DataSet ds, IntPtr handle)
        {
            action = TzReportPrintAction.Design;
            Load(ds);
            SetListLabel();
            CheckForNeedDesignerObject(true);
            string title = "Editing Report " + Name;
            // LlProject.Reset is combined with the project type for the designer call only.
            ll.Design(null, handle, title, llProject | LlProject.Reset, fileName, false);
            
            // From here on, cleanup and any later run use the file the designer worked on rather
            // than the one Load wrote.
            fileName = ll.LastProjectFile;
            string temporaryPath = Path.GetDirectoryName(fileName);
            if (temporaryPath != TzTypesSettings.GetTempDirectory())
            {
                RemoveTemporaryFiles(temporaryPath, true);
            }
        }

        /// <summary>
        /// Opens the loaded project through the object model and sets the fill style to "0" on each
        /// rectangle in its object list whose fill is white, written either as the RGB expression
        /// or as the named color. It then saves the project back to the same file; other objects
        /// and colors stay unchanged.
        /// </summary>
        public void MakeFramesTransparent(DataSet ds)
        {
            action = TzReportPrintAction.Design;
            Load(ds);
            SetListLabel();

            ProjectList projList = new ProjectList(ll);
            projList.Open(fileName, LlDomFileMode.OpenAlways, LlDomAccessMode.ReadWrite, true);

            IEnumerator enumerationList = projList.Objects.GetEnumerator();
            while (enumerationList.MoveNext())
            {
                if (enumerationList.Current is ObjectRectangle)
                {
                    ObjectRectangle rectangle = (ObjectRectangle)enumerationList.Current;
                    string colorName = rectangle.Filling.Color;
                    if (rectangle.Filling.Color == "RGB(255,255,255)" || rectangle.Filling.Color == "LL.Color.White")
                    {
                        rectangle.Filling.Style = "0";
                    }
                }
            }

            projList.Save();
            projList.Close();

            string temporaryPath = Path.GetDirectoryName(fileName);
            if (temporaryPath != TzTypesSettings.GetTempDirectory())
            {
                RemoveTemporaryFiles(temporaryPath, true);
            }
        }

        /// <summary>
        /// Interactive export: it asks the host for saved settings, shows the export dialog,
        /// exports into a new temporary folder and moves the results to the chosen folder. The
        /// chosen name is cleaned of invalid characters a second time, so the final file name can
        /// differ from what the user typed.
        /// </summary>
        public void Export(DataSet ds, TzDWIntegrationManager dwManager)
        {
            action = TzReportPrintAction.Export;
            string source = string.Format("{0}\tExport", id);
            LogMessage(source, "start");

            Load(ds);
            SetListLabel();

            string fullFileName = string.Empty;
            bool saveAsLocally = false;
            bool zipFile = false;
            bool needShowResult = false;
            LlExportTarget exportTarget = LlExportTarget.First;

            // This local fileName hides the field; the field still holds the project path that the
            // export configuration uses below.
            string fileName = Name;
            // Matches any single character that is invalid in a file name, and each match becomes
            // a space. Example: "Q1/Q2 report" becomes "Q1 Q2 report", and a name made only of
            // such characters trims to an empty string.
            Regex r = new Regex(string.Format("[{0}]", Regex.Escape(new string(Path.GetInvalidFileNameChars()))), RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            fileName = r.Replace(fileName, " ").Trim();
            if (OnNeedExportSettings != null)
            {
                TzExportSettingsEventArgs e = new TzExportSettingsEventArgs();
                OnNeedExportSettings(e);

                using (TzFormReportExport f = new TzFormReportExport(e.ExportPath, fileName, ReportType))
                {
                    f.cmb_ExportFormat.SelectedIndex = e.Index;
                    f.chb_OpenFileAfterExport.Checked = e.OpenAfterSave;

                    if (f.ReportType == TzReportType.OtherReport)
                    {
                        // Archiving and zipping start from the saved SaveLocally value only for
                        // OtherReport; the other report types keep the dialog's defaults.
                        f.chb_ZIPfile.Enabled = f.chb_ZIPfile.Checked = f.chb_SaveAsLocalArchive.Checked = e.SaveLocally;
                    }
                    if (f.ShowDialog() == DialogResult.OK)
                    {
                        fullFileName = f.FullFileName;
                        saveAsLocally = f.SaveAsLocalArchive;
                        zipFile = f.ZIPfile;
                        exportTarget = f.ExtItem.target;
                        needShowResult = f.ShowResult == "1";

                        if (OnSaveExportSettings != null)
                        {
                            // Saves the folder, the format index and the options just chosen, so
                            // the next dialog can start from them.
                            e = new TzExportSettingsEventArgs(Path.GetDirectoryName(fullFileName), f.cmb_ExportFormat.SelectedIndex, needShowResult, f.ReportType == TzReportType.OtherReport, saveAsLocally);
                            OnSaveExportSettings(e);
                        }
                    }
                }

            }

            // An empty path means the dialog was cancelled, and nothing is exported. When no
            // settings handler is attached, fullFileName stays empty and nothing is exported
            // either.
            if (fullFileName == string.Empty)
            {
                return;
            }

            string directoryName = Path.GetDirectoryName(fullFileName);
            fileName = Path.GetFileName(fullFileName);
            fileName = r.Replace(fileName, " ").Trim();
            string fullReportFileName = Path.Combine(directoryName, fileName);
            // The temporary output takes the user's base name with the extension of the chosen
            // target, inside a GUID-named folder that keeps the export's files apart from
            // everything else.
            string tmpFileName = Path.GetFileNameWithoutExtension(fullFileName) + TzListLabelUtils.GetExtension(exportTarget);
            string tmpFolderName = Guid.NewGuid().ToString();
            string tempPath = Path.Combine(TzTypesSettings.GetTempDirectory(true), tmpFolderName);
            Directory.CreateDirectory(tempPath);
            tmpFileName = Path.Combine(tempPath, tmpFileName);
            fileName = Path.GetFileName(tmpFileName);

            LogMessage(source, "exportTarget " + exportTarget);
            LogMessage(source, "tempFileNameExt " + tmpFileName);
            LogMessage(source, "fileName " + this.fileName);
            // The configuration reads the project from the field this.fileName and writes its
            // output to tmpFileName.
            ExportConfiguration exportCfg = new ExportConfiguration(exportTarget, tmpFileName, this.fileName);
            exportCfg.ShowResult = false;
            exportCfg.BoxType = LlBoxType.StandardAbort;
            exportCfg.ProjectType = llProject;
            LogMessage(source, "Export");
            ll.Export(exportCfg);
            // If the expected file was not written, the method ends here without moving or
            // removing anything.
            if (File.Exists(tmpFileName))
            {
                // The main file replaces any existing file of the chosen name. Every other file in
                // the temporary folder is moved next to it, also replacing files of the same name,
                // and the folder is then deleted.
                if (File.Exists(fullReportFileName))
                {
                    File.Delete(fullReportFileName);
                }
                File.Move(tmpFileName, fullReportFileName);
                string[] files = Directory.GetFiles(tempPath);
                foreach (string file in files)
                {
                    string destFile = Path.Combine(directoryName, Path.GetFileName(file));
                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                    }
                    File.Move(file, destFile);
                }
                Directory.Delete(tempPath, true);

                // Without local archiving, the result is opened through the shell when requested.
                // With archiving, TzDWGrabber processes the file first, and the file is opened
                // afterwards when requested.
                if (needShowResult && !saveAsLocally)
                {
                    Process.Start(fullReportFileName);
                }
                else if (saveAsLocally && File.Exists(fullReportFileName))
                {
                    TzDWGrabber.GrabHTMLFile(dwManager, fullReportFileName, Path.GetDirectoryName(fullReportFileName), zipFile);
                    if (needShowResult)
                    {
                        Process.Start(fullReportFileName);
                    }
                }
                RemoveTemporaryFiles(false);
                LogMessage(source, "success");
            }
        }
        #endregion

        #region export from Launcher
        #region DailyReportsTaskForm
        /// <summary>
        /// Builds a combined job with Print(list), converts the job file to the requested format at
        /// fileName, and returns whether that file exists. Failures return false with the message
        /// in msg, and the job file is deleted in every case.
        /// </summary>
        public bool Export(List<DataSet> list_reportsDS, string fileName, LlExportTarget exportTarget, out string msg)
        {
            msg = null;
            string source = string.Format("{0}\tExport [reportJob]", id);
            string fileName_ll = string.Empty;

            try
            {
                LogMessage(source, "List<DataSet>.Count " + list_reportsDS.Count);
                LogMessage(source, "fileName " + fileName);
                LogMessage(source, "exportTarget " + exportTarget);
                LogMessage(source, "start");
                fileName_ll = Print(list_reportsDS);

                LogMessage(source, "fileName_ll " + fileName_ll);
                LogMessage(source, "file exist " + File.Exists(fileName_ll));
                if (!File.Exists(fileName_ll))
                {
                    return false;
                }
                LogMessage(source, "convert");
                using (PreviewFile previewFile = new PreviewFile(fileName_ll))
                {
                    // The target extension without its first character gives the format name
                    // passed to ConvertTo.
                    previewFile.ConvertTo(fileName, TzListLabelUtils.GetExtension(exportTarget).Substring(1));
                }
                bool result = File.Exists(fileName);
                LogMessage(source, "result " + result);
                return result;
            }
            catch (ThreadAbortException ex)
            {
                msg = ex.Message;
                LogMessage(source, "ThreadAbortException");
                throw;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                LogMessage(source, "exception " + msg);
                return false;
            }
            finally
            {
                // Also runs after a cancelled Print; fileName_ll is then empty and nothing is
                // deleted.
                if (fileName_ll != string.Empty && File.Exists(fileName_ll))
                {
                    File.Delete(fileName_ll);
                }
            }
        }
        #endregion

        /// <summary>
        /// Exports one report straight to fileName with no dialog, apart from the engine's abort
        /// box when withGUI is true. It returns whether the file exists afterwards and sets msg on
        /// failure, and temporary project files are removed however the call ends.
        /// </summary>
        public bool Export(DataSet ds, string fileName, LlExportTarget exportTarget, bool withGUI, out string msg)
        {
            string source = string.Format("{0}\tExport [exportTarget]", id);
            msg = null;
            try
            {
                LogMessage(source, "fileName " + fileName);
                LogMessage(source, "exportTarget " + exportTarget);
                LogMessage(source, "start");

                action = TzReportPrintAction.Export;
                Load(ds);
                SetListLabel();

                LogMessage(source, "this.fileName " + this.fileName);
                ExportConfiguration exportCfg = new ExportConfiguration(exportTarget, fileName, this.fileName);
                exportCfg.ShowResult = false;
                exportCfg.BoxType = withGUI ? LlBoxType.StandardAbort : LlBoxType.None;
                exportCfg.ProjectType = llProject;
                LogMessage(source, "export");
                ll.Export(exportCfg);

                bool result = File.Exists(fileName);
                LogMessage(source, "result " + result);
                return result;
            }
            catch (ThreadAbortException ex)
            {
                msg = ex.Message;
                LogMessage(source, "ThreadAbortException");
                throw;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                LogMessage(source, "exception " + msg);
                return false;
            }
            finally
            {
                RemoveTemporaryFiles(false);
            }
        }
        #endregion

        /// <summary>
        /// Asks the engine to abort a running print. A second call made while the abort request is
        /// in progress returns at once, and a call made when nothing is printing does nothing.
        /// </summary>
        public void Cancel()
        {
            if (isAborting)
            {
                return;
            }

            if (ll.Core.IsPrinting == true)
            {
                isAborting = true;
                ll.Core.LlPrintAbort();
            }
            isAborting = false;
        }
        public void RemoveTemporaryFiles(string path, bool isViewing)
        {
            RemoveTemporaryFilesCore(path, isViewing);
        }
        /// <summary>
        /// Removes the files that belong to the current project file; with isViewing set, the
        /// project file itself is kept.
        /// </summary>
        public void RemoveTemporaryFiles(bool isViewing)
        {
            RemoveTemporaryFilesCore(TzTypesSettings.GetTempDirectory(), isViewing);
        }
        /// <summary>
        /// Writes an info line only when file logging is enabled in TzTypesSettings, with source
        /// and message separated by a tab.
        /// </summary>
        public void LogMessage(string source, string message)
        {
            if (TzTypesSettings.EnabledFileLog)
            {
                _logger.LogInfo("{0}\t{1}", source, message);
            }
        }
        /// <summary>
        /// Same gating as LogMessage, but written at error level.
        /// </summary>
        public void LogError(string source, string message)
        {
            if (TzTypesSettings.EnabledFileLog)
            {
                _logger.LogError("{0}\t{1}", source, message);
            }
        }

        #region Private Methods
        /// <summary>
        /// Raises the before-event or the after-event for the given part index with the pass flag,
        /// and returns true only when a handler set Cancel. With no handler attached on that side,
        /// it returns false.
        /// </summary>
        bool SendInfoAboutCurrentPrintProgress(bool isBefore, bool toGetPageCount, int index)
        {
            if ((isBefore && OnBeforePrintProgress != null) || (!isBefore && OnAfterPrintProgress != null))
            {
                TzPrintProgressEventArgs e = new TzPrintProgressEventArgs(toGetPageCount, index);
                if (isBefore)
                {
                    OnBeforePrintProgress(e);
                }
                else
                {
                    OnAfterPrintProgress(e);
                }

                if (e.Cancel)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Detaches the handlers attached for the current action, so it must run before action
        /// changes. The AutoDefineNewPage handler is removed for List projects, and the DrawPage
        /// and DefinePrintOptions handlers only for Print and GetPageCount.
        /// </summary>
        void UnSignEventHandlers()
        {
            if (llProject != LlProject.Label)
                ll.AutoDefineNewPage -= new AutoDefineNewPageHandler(ll_AutoDefineNewPage);

            if (action == TzReportPrintAction.Print)
            {
                ll.DrawPage -= new DrawPageHandler(ll_DrawPage_toSetZoom);
                ll.DefinePrintOptions -= new DefinePrintOptionsHandler(ll_DefinePrintOptions);
            }
            else if (action == TzReportPrintAction.GetPageCount)
            {
                ll.DrawPage -= new DrawPageHandler(ll_DrawPage_toCalculatePageCount);
            }
        }			
        /// <summary>
        /// Adds a designer object only for DocumentFilter and EmailFilter reports. When designing,
        /// it adds one with an icon and a description; when printing, it adds a TzDesignerObject
        /// built from the document values read by Load, whose image-save requests are passed on to
        /// OnNeedSaveImage.
        /// </summary>
        void CheckForNeedDesignerObject(bool isDesign)
        {
            if (ReportType == TzReportType.DocumentFilter || ReportType == TzReportType.EmailFilter)
            {
                if (isDesign)
                {
                    DesignerObject designerObject = new DesignerObject();
                    designerObject.Icon = Resources.ObbenixOle;
                    designerObject.Description = TzLocalization.CreateText(96601, "Obbenix OLE document");
                    ll.DesignerObjects.Add(designerObject);
                }
                else
                {
                    TzDesignerObject designerObject = new TzDesignerObject(documentFileName, documentIsLink, documentImage, ReportID);
                    designerObject.OnNeedSaveImage += new TzNeedSaveImageEventHandler(designerObject_OnNeedSaveImage);
                    ll.DesignerObjects.Add(designerObject);
                }
            }
        }
        /// <summary>
        /// Extracts the report data and its info row, picks the project type, imports the metadata,
        /// and writes the stored report body to a new temporary project file. It expects the info
        /// table's first row to hold isLabel and reportBody and, for filter types, a ReportFilter
        /// table with isLink, filePath and image.
        /// </summary>
        void Load(DataSet ds)
        {
            string source = string.Format("{0}\tLoad", id);
            LogMessage(source, "start");
            DataTable dtInfo = null;
            sourceDS = TzReportUtils.GetReportDataSet(ds, ref dtInfo);
            // A DBNull isLabel makes this cast throw, before the metadata is imported.
            isLabel = (bool)dtInfo.Rows[0]["isLabel"];
            llProject = isLabel ? LlProject.Label : LlProject.List;
            LogMessage(source, "info loaded isLabel " + isLabel);
            // Each load gets a new GUID-based name, with .lbl for labels and .lst for lists, so
            // every run writes its own project file.
            string strShortFileName = GenerateFileName(isLabel ? "lbl" : "lst");
            LogMessage(source, "strShortFileName " + strShortFileName);
            info.Import(dtInfo, dtInfo.Rows[0]);
            LogMessage(source, "info loaded Reportname " + Name);
            LogMessage(source, "info loaded ReportType " + ReportType);
            // Lets the host show the report name as soon as it is known.
            if (OnSetReportName != null)
            {
                OnSetReportName(Name);
            }

            if (ReportType == TzReportType.EmailFilter || ReportType == TzReportType.DocumentFilter)
            {
                DataTable dt_reportFilter = ds.Tables["ReportFilter"];
                documentIsLink = (bool)dt_reportFilter.Rows[0]["isLink"];
                documentFileName = Convert.ToString(dt_reportFilter.Rows[0]["filePath"]);
                // The embedded image is read only for documents stored inline, not for links.
                if (!documentIsLink && !Convert.IsDBNull(dt_reportFilter.Rows[0]["image"]))
                {
                    documentImage = (byte[])dt_reportFilter.Rows[0]["image"];
                }
            }
            else
            {
                // Non-filter reports clear the document values, so the values of an earlier filter
                // report are not carried into this one.
                documentIsLink = false;
                documentImage = null;
                documentFileName = string.Empty;
            }

            string reportBodyString = string.Empty;
            // With a DBNull body, no file is written, fileName keeps its earlier value and
            // ReportBody becomes empty.
            if (!Convert.IsDBNull(dtInfo.Rows[0]["reportBody"]))
            {
                try
                {
                    reportBodyString = Convert.ToString(dtInfo.Rows[0]["reportBody"]);
                }
                catch (Exception ex)
                {
                    LogMessage(source, "exception reading reportBody " + ex.Message);
                }
                fileName = TzTypesSettings.GetTempFileFullPath(strShortFileName, true);
                LogMessage(source, "fileName set " + fileName);
                // Encoding.Unicode writes UTF-16 with a byte order mark, replacing any file of
                // that name.
                using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.Unicode))
                {
                    sw.Write(reportBodyString);
                }
            }
            reportBody = reportBodyString;
            LogMessage(source, "success");
        }
        /// <summary>
        /// Resets the engine variables, flattens a fixed set of tables into listVariables, chooses
        /// how those variables reach the engine for the project type, and binds what is left of
        /// sourceDS, by DataMember when the report type has one. It must run after Load and returns
        /// the loaded report body.
        /// </summary>
        string SetListLabel()
        {
            string source = string.Format("{0}\tSetListLabel", id);
            LogMessage(source, "start");
            ll.Core.LlSetOption(LlOption.NoFileVersionUpgradeWarning, 1);
            ll.Variables.Clear();
            listVariables = new List<Dictionary<string, object>>();
            
            // Each call removes its table from sourceDS, so these tables reach the engine as
            // variables rather than as bound data.
            SetDataTable("CurrentClient");
            SetDataTable("Current_Date");
            SetDataTable("FiscalYear");
            SetDataTable("ReportFilter");
            SetDataTable("ReportType");
            SetDataTable(TzTableProvider.Instance.GetTableName(TzTable.Report));
            SetDataTable("SysVariables");

            // Labels receive the values of every row dictionary at once, while lists register them
            // page by page through ll_AutoDefineNewPage.
            if (llProject == LlProject.Label)
            {
                ll.AutoMasterMode = LlAutoMasterMode.AsFields;
                foreach (Dictionary<string, object> item in listVariables)
                {
                    foreach (string key in item.Keys)
                    {
                        ll.Variables.Add(key, item[key]);
                    }
                }
            }
            else
            {
                // Removing the handler before adding it keeps exactly one subscription when
                // SetListLabel runs several times on the same instance.
                ll.AutoDefineNewPage -= new AutoDefineNewPageHandler(ll_AutoDefineNewPage);
                ll.AutoDefineNewPage += new AutoDefineNewPageHandler(ll_AutoDefineNewPage);
                ll.AutoMasterMode = LlAutoMasterMode.AsVariables;
            }
            if (TzReportUtils.GetReport(ReportType).HasDataMember)
            {
                ll.SetDataBinding(sourceDS, DataMember);
            }
            else
            {
                ll.SetDataBinding(sourceDS);
            }
            return reportBody;
        }
        /// <summary>
        /// Flattens one table into listVariables: row n goes to dictionary n-1 under keys
        /// "Table.Column", and each new dictionary starts as a copy of the one before it. Example:
        /// table A with rows a1 and a2, then table B with rows b1, b2 and b3, give [{A=a1,B=b1},
        /// {A=a2,B=b2}, {A=a2,B=b3}]. Missing or empty tables are skipped, and a table already
        /// removed is skipped on a second call.
        /// </summary>
        void SetDataTable(string tableName)
        {
            DataTable dt = sourceDS.Tables[tableName];
            if (dt != null && dt.Rows.Count > 0)
            {
                int i = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    i++;
                    if (listVariables.Count < i)
                    {
                        Dictionary<string, object> dict = new Dictionary<string, object>();
                        listVariables.Add(dict);
                        if (i > 1)
                        {
                            Dictionary<string, object> dict_previous = listVariables[i - 2];
                            foreach (string item in dict_previous.Keys)
                            {
                                dict.Add(item, dict_previous[item]);
                            }
                        }
                    }

                    // The first row adds the key to every existing dictionary. Later rows
                    // overwrite only the dictionary that belongs to their own row index.
                    if (i == 1)
                    {
                        foreach (DataColumn dc in dt.Columns)
                        {
                            foreach (Dictionary<string, object> dict in listVariables)
                            {
                                dict.Add(tableName + "." + dc.ColumnName, dr[dc]);
                            }
                        }
                    }
                    else
                    {
                        Dictionary<string, object> dict = listVariables[i - 1];
                        foreach (DataColumn dc in dt.Columns)
                        {
                            dict[tableName + "." + dc.ColumnName] = dr[dc];
                        }
                    }
                }
                sourceDS.Tables.Remove(tableName);
            }
        }
        /// <summary>
        /// Returns "Rep", a new GUID, a dot and the given extension, so each load gets its own
        /// name.
        /// </summary>
        string GenerateFileName(string extension)
        {
            return "Rep" + Guid.NewGuid() + "." + extension;
        }
        /// <summary>
        /// For every known extension, deletes the backup file (".~ext") and the file itself next to
        /// fileName, keeping the current project file when isViewing is set. Example: for RepX.lst
        /// in a List project with isViewing true, RepX.~lst and RepX.ll are removed but RepX.lst
        /// stays. Any error is swallowed, which leaves the remaining files in place.
        /// </summary>
        void RemoveTemporaryFilesCore(string path, bool isViewing)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    return;
                }
                string fileNameWithoutExt = Path.Combine(System.IO.Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
                foreach (string ext in list_llExtensions)
                {
                    string fileName_ext = fileNameWithoutExt + ".~" + ext;
                    if (File.Exists(fileName_ext))
                    {
                        TzUtils.DeleteFile(fileName_ext, false);
                    }

                    if (isViewing && ((llProject == LlProject.Label && ext == "lbl") || (llProject == LlProject.List && ext == "lst")))
                    {
                        continue;
                    }

                    fileName_ext = fileNameWithoutExt + "." + ext;
                    if (File.Exists(fileName_ext))
                    {
                        TzUtils.DeleteFile(fileName_ext, false);
                    }
                }
            }
            catch
            { }
        }
        #endregion

        #region Events
        /// <summary>
        /// On every new page of a List project, registers only the variables of the first row
        /// dictionary, so later rows of the variable tables do not reach list projects.
        /// </summary>
        void ll_AutoDefineNewPage(Object sender, AutoDefineNewPageEventArgs e)
        {
            ListLabel ll = (ListLabel)sender;
            if (ll == null)
            {
                return;
            }
            foreach (string key in listVariables[0].Keys)
            {
                ll.Variables.Add(key, listVariables[0][key]);
            }
        }
        /// <summary>
        /// Stores the error text so that callers can inspect list_error after a run.
        /// </summary>
        void ll_ExpressionError(Object sender, ExpressionErrorEventArgs e)
        {
            list_error.Add(e.ErrorText);
        }
        /// <summary>
        /// During an interactive preview, presets the save-as format to PDF and asks the engine to
        /// show the save dialog.
        /// </summary>
        void ll_DefinePrintOptions(Object sender, EventArgs e)
        {
            ll.ProjectParameters["SaveAs.Format"].Value = "PDF";
            ll.ProjectParameters["SaveAs.ShowDialog"].Value = "1";
        }
        /// <summary>
        /// Counts each page once, on the event raised after painting; the before-paint event is
        /// ignored.
        /// </summary>
        void ll_DrawPage_toCalculatePageCount(Object sender, DrawPageEventArgs e)
        {
            if (!e.IsBeforePaint)
            {
                pageCount++;
            }
        }

        /// <summary>
        /// Set after the first page has been drawn and never reset, so the zoom is applied only to
        /// the first preview page in the instance's lifetime.
        /// </summary>
        bool isSizeChanged;
        /// <summary>
        /// Maps reportZoom to the preview zoom. 0 gives page width, and any other value up to 1,
        /// negatives included, gives the height/width view with thumbnails. 2 gives 50%, 3 gives
        /// 100%, 4 gives 150%, and anything above 4 gives 300%.
        /// </summary>
        void ll_DrawPage_toSetZoom(Object sender, DrawPageEventArgs e)
        {
            if (!isSizeChanged)
            {
                ListLabelPreviewControl previewControl = (ListLabelPreviewControl)((TzListLabel)sender).PreviewControl;
                if (reportZoom <= 1)
                {
                    LlZoomPredefined zoom = reportZoom == 0 ? LlZoomPredefined.PageWidth : LlZoomPredefined.HeightWidthWithThumbnails;
                    previewControl.SetZoom(zoom);
                }
                else
                {
                    int zoom = reportZoom == 2 ? 50 : reportZoom == 3 ? 100 : reportZoom == 4 ? 150 : 300;
                    previewControl.SetZoom(LlZoomMode.Percent, zoom);
                }
                isSizeChanged = true;
            }
        }

        /// <summary>
        /// Passes the designer object's image-save request on to the host, if a handler is
        /// attached.
        /// </summary>
        void designerObject_OnNeedSaveImage(TzNeedSaveImageEventArgs e)
        {
            if (OnNeedSaveImage != null)
            {
                OnNeedSaveImage(e);
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Disposes the source DataSet and the engine and sets both fields to null; a second call
        /// does nothing more. The other methods need the engine, so the instance cannot be used
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (sourceDS != null)
            {
                sourceDS.Dispose();
                sourceDS = null;
            }
            if (ll != null)
            {
                ll.Dispose();
                ll = null;
            }
        }
        #endregion
        /// <summary>
        /// Changes the engine language and applies the licensing string again; after Dispose it
        /// does nothing.
        /// </summary>
        public void SetLanguage(LlLanguage lang)
        {
            if(ll!=null)
            {
                ll.Language = lang;
                ll.LicensingInfo = license;
            }
        }
    }

    #region TzPrintProgressEventArgs class
    /// <summary>
    /// Progress data for one part of a multi-part print. IsGetPageCount is true in the counting
    /// pass, Index is the zero-based position of the part, and a handler sets Cancel on the
    /// before-event to stop the job.
    /// </summary>
    public class TzPrintProgressEventArgs : EventArgs
    {
        bool isGetPageCount = true;
        public bool IsGetPageCount
        {
            get { return isGetPageCount; }
        }
        int index;
        public int Index
        {
            get { return index; }
        }
        bool cancel;
        public bool Cancel
        {
            get
            {
                return cancel;
            }
            set
            {
                cancel = value;
            }
        }
        public TzPrintProgressEventArgs(bool isGetPageCount, int index)
        {
            this.isGetPageCount = isGetPageCount;
            this.index = index;
        }
    }
    #endregion

    #region TzExportSettingsEventArgs class
    /// <summary>
    /// Settings exchanged with the host around the interactive export dialog. ExportPath, Index and
    /// OpenAfterSave prefill the dialog, and SaveLocally prefills archiving for OtherReport. The
    /// same fields carry the user's choices back through OnSaveExportSettings, where
    /// NeedSaveLocally is set to whether the report type is OtherReport.
    /// </summary>
    public class TzExportSettingsEventArgs : EventArgs
    {
        string exportPath = string.Empty;
        public string ExportPath
        {
            get { return exportPath; }
            set { exportPath = value; }
        }
        int index;
        public int Index
        {
            get { return index; }
            set { index = value; }
        }
        bool openAfterSave;
        public bool OpenAfterSave
        {
            get { return openAfterSave; }
            set { openAfterSave = value; }
        }
        bool needSaveLocally;
        public bool NeedSaveLocally
        {
            get { return needSaveLocally; }
            set { needSaveLocally = value; }
        }
        bool saveLocally;
        public bool SaveLocally
        {
            get { return saveLocally; }
            set { saveLocally = value; }
        }
        public TzExportSettingsEventArgs()
        {
        }
        public TzExportSettingsEventArgs(string exportPath, int index, bool openAfterSave, bool needSaveLocally, bool saveLocally)
        {
            this.exportPath = exportPath;
            this.index = index;
            this.openAfterSave = openAfterSave;
            this.needSaveLocally = needSaveLocally;
            this.saveLocally = saveLocally;
        }
    }
    #endregion
}
