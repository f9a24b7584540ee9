/*
 * Shows a List & Label report in a maximized form, either by printing a DataSet on a background
 * thread (Run) or by opening a saved report file in a modal preview (PreviewFile). The action
 * field chosen by those two entry points decides which form is shown, how closing waits and what
 * Done cleans up. The print thread and the UI thread share the form handle, the preview control
 * and two reset events. Run blocks until the thread has started, and OnClosing blocks until it has
 * finished. A static counter relaxes the cross-thread check only while at least one print thread
 * is running.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using combit.ListLabel21;
using IxtaVik;
using PelriDor;


namespace TelbeNix
{
    public class TzReportSeparateWindow : TzForm
    {
        [DllImport("User32.dll")]
        private static extern int PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam);


        private ListLabelPreviewControl control;

        private TzReportManagerCore reportManager;

        private bool disposed = false;

        private Thread printThread = null;

        /// <summary>
        /// Temporary copy of the previewed file; Done deletes it.
        /// </summary>
        private string llFilePath = string.Empty;

        private TzReportPrintAction action = TzReportPrintAction.Print;

        // Будет использовать для того чтобы закрыть окно печати и не продолжать ничего
        private bool afterCancelling = false;

        private int reportZoom;

        private LlLanguage language;

        // Shared by all windows of this type, because CheckForIllegalCrossThreadCalls is static.
        private static readonly object crossThreadLock = new object();

        /// <summary>
        /// Number of print threads currently running in the process; guarded by crossThreadLock.
        /// </summary>
        private static int crossThreadUsers = 0;

        /// <summary>
        /// Value of CheckForIllegalCrossThreadCalls before the first of the running print threads
        /// changed it; the last thread to finish restores it.
        /// </summary>
        private static bool savedCrossThreadCheck;

        #region Проверка "закончил" ли поток с печатью
        /// <summary>
        /// Signalled when no print is running. It starts signalled, so closing a preview or an
        /// unstarted window does not wait.
        /// </summary>
        private ManualResetEvent runEvent = new ManualResetEvent(true);
        #endregion

        #region Проверка на закрытие от потока
        /// <summary>
        /// Синхронизация окна (для ожидания пока не создастся описатель окна, в дальнейшем отправлять из потока обработка закрытия)
        /// </summary>
        private ManualResetEvent threadEvent = new ManualResetEvent(false);
        #endregion
        #region Проверка на закрытие из потока
        /// <summary>
        /// Контекст синхронизации
        /// </summary>
        private SynchronizationContext synchronizationContext;
        #endregion

        public override bool IsConfigActive
        {
            get
            {
                return false;
            }
        }

        public TzReportSeparateWindow(int reportZoom, LlLanguage language) : base()
        {
            this.language = language;
            this.Name = "FormReportSeparateWindow";
            this.WindowState = FormWindowState.Maximized;
            this.reportZoom = reportZoom;
            reportManager = new TzReportManagerCore(language, null);
            // Image-save requests from the manager are passed on through this form's
            // OnNeedSaveImage event.
            reportManager.OnNeedSaveImage += new TzNeedSaveImageEventHandler(reportManager_OnNeedSaveImage);
        }

        #region Открыть ранее напечатанный отчет
        public void PreviewFile(string reportJobName, string fileName)
        {
            // The file is moved, not copied, so the caller's file is gone afterwards. The tick
            // count keeps names unique, and the moved file is deleted in Done.
            llFilePath = TzTypesSettings.GetTempFileFullPath("CRep" + DateTime.Now.Ticks + ".ll", true);
            File.Move(fileName, llFilePath);
            action = TzReportPrintAction.PreviewLLFile;
            // Modal, so this call returns only after the preview window has closed.
            InitForm(llFilePath, true, reportJobName);
        }
        #endregion

        #region Печать запрошенного отчета
        /// <summary>
        /// Печатать/открыть отчет
        /// </summary>
        /// <param name="ds">данные</param>
        public void Run(DataSet ds)
        {
            synchronizationContext = SynchronizationContext.Current;
            action = TzReportPrintAction.Print;
            // Non-modal Show with no file name; the control is filled later by the print thread.
            InitForm("", false, null);

            // Настроки окна созданы, можно отправлять закрыть.
            threadEvent.Reset();
            printThread = new Thread(new ParameterizedThreadStart(PrintThreadMethod));
            printThread.IsBackground = true;
            printThread.Start(ds);
            // Returns only after the print thread has relaxed the cross-thread check and reset
            // runEvent, so a close that follows at once still waits for printing.
            threadEvent.WaitOne();
        }
        #endregion
        #region Отказ от печати
        public void CancelPrinting()
        {
            if (action == TzReportPrintAction.PreviewLLFile)
            {
                return;
            }
            afterCancelling = true;
            // Setting afterCancelling first makes the print thread drop the exception that the
            // cancel may cause.
            reportManager.Cancel();
        }
        #endregion


        private void PrintThreadMethod(object obj)
        {
            // CheckForIllegalCrossThreadCalls is static, so this relaxes the check for every
            // control in the process until the last running print thread restores it. It lets this thread use the
            // handle, the control and the form's Text.
            lock (crossThreadLock)
            {
                // Only the first concurrent thread saves the original value. For example, with two
                // threads running, the second sees a count of 1 and leaves the saved value alone.
                if (crossThreadUsers++ == 0)
                {
                    savedCrossThreadCheck = CheckForIllegalCrossThreadCalls;
                }
                CheckForIllegalCrossThreadCalls = false;
            }

            runEvent.Reset();
            threadEvent.Set();
            DataSet ds = (DataSet)obj;
            try
            {
                CheckForIllegalCrossThreadCalls = false;
                if (action == TzReportPrintAction.Print)
                {
                    // The report name arrives on this thread and is written to the form's Text.
                    reportManager.OnSetReportName += new TzReportManagerCore.TzSetNameEventHandler(reportManager_OnSetReportName);
                }
                // Receives the form handle and the preview control so the report is rendered into
                // this window.
                reportManager.Print(ds, reportZoom, this.Handle, control);
            }
            catch (ThreadAbortException)
            { /* Ignore */ }
            catch (LL_User_Aborted_Exception)
            { /* Ignore */ }
            catch (Exception exc)
            {
                if (afterCancelling)
                    return;

                // When Run was called with a context, the error is shown on the UI thread;
                // otherwise it is handled on this worker thread.
                if (synchronizationContext != null)
                {
                    synchronizationContext.Post((state) =>
                    {
                        HandleException((Exception)state);
                    }, exc);
                    return;
                }
                HandleException(exc);
            }
            finally
            {
                // Runs on every exit, including the early returns above, so OnClosing is never
                // left waiting.
                runEvent.Set();
                lock (crossThreadLock)
                {
                    if (--crossThreadUsers == 0)
                    {
                        CheckForIllegalCrossThreadCalls = savedCrossThreadCheck;
                    }
                }
            }
        }

        private void HandleException( Exception exception)
        {
            // When the manager holds collected error lines, they are joined with line breaks and
            // shown as details under the exception message; otherwise the exception itself is
            // shown.
            if (reportManager.ToShowExceptions)
            {
                if (reportManager.list_error.Count > 0)
                {
                    string str = "";
                    foreach (string tmp in reportManager.list_error)
                    {
                        str = str + tmp + Environment.NewLine;
                    }
                    TzFormException.ShowException(
                       this,
                       TzLocalization.CreateText(4, "Exception"),
                    exception.Message,
                    str);
                }
                else
                {
                    TzFormException.ShowException(exception, this, null);
                }
            }
            //закрыть окно после его отрисовки и все что можно.
            PostMessage(this.Handle, 0x0010 /*WM_CLOSE*/, 0, 0);
        }

        private void reportManager_OnSetReportName(string reportName)
        {
            this.Text = reportName;
        }

        private void Done()
        {
            // Makes Done run at most once; disposed is set in finally even if a step fails, so
            // failed cleanup is not retried.
            if (disposed)
            {
                return;
            }
            try
            {
                reportManager.OnNeedSaveImage -= new TzNeedSaveImageEventHandler(reportManager_OnNeedSaveImage);
                // Has no effect for a preview; for a print it cancels any work still running.
                CancelPrinting();
                if ((action != TzReportPrintAction.Print) && (control != null))
                {
                    // base.Dispose has already run, and it may have disposed the control as a
                    // child of the form.
                    if (control.IsDisposed == false)
                    {
                        control.Dispose();
                    }
                    control = null;
                }
                if (action == TzReportPrintAction.PreviewLLFile)
                {
                    TzUtils.DeleteFile(llFilePath, false);
                }
                else if (action == TzReportPrintAction.Print)
                {
                    reportManager.RemoveTemporaryFiles(false);
                }
                reportManager.Dispose();
            }
            catch (Exception)
            { /* Ignore */ }
            finally
            {
                disposed = true;
            }
        }

        /// <summary>
        /// Инициализация формы
        /// </summary>
        /// <param name="fileName">Файл для показа</param>
        /// <param name="isModal">Модальность формы</param>
        private void InitForm(string fileName, bool isModal, string reportJob)
        {
            control = new ListLabelPreviewControl();
            control.Language = this.language;
            control.Dock = DockStyle.Fill;
            control.ButtonPress += new ListLabelPreviewControl.ButtonPressHandler(control_ButtonPress);
            // Only actions other than the two set by Run and PreviewFile hide the taskbar button.
            if (action != TzReportPrintAction.Print && action != TzReportPrintAction.PreviewLLFile)
            {
                this.ShowInTaskbar = false;
            }

            this.Controls.Add(control);

            // In forced demo mode, the print, fax, save and send buttons are set to their Default
            // state.
            if (TzLicenseManager.LicenseInstance.IsForcedDemo)
            {
                control.ToolbarButtons.PrintAllPages = LlButtonState.Default;
                control.ToolbarButtons.PrintCurrentPage = LlButtonState.Default;
                control.ToolbarButtons.PrintToFax = LlButtonState.Default;
                control.ToolbarButtons.SaveAs = LlButtonState.Default;
                control.ToolbarButtons.SendTo = LlButtonState.Default;
            }

            if (fileName != string.Empty)
            {
                control.FileName = fileName;
                this.Text = TzLocalization.CreateText(97209, "Report Collection: {0}", reportJob);
            }
            // Only these two actions show the form; PreviewFile's is modal and Run's is not.
            if ((action == TzReportPrintAction.Print) || (action == TzReportPrintAction.PreviewLLFile))
            {
                if (isModal)
                {
                    this.ShowDialog();
                }
                else
                {
                    this.Show();
                }
            }
        }

        /// <summary>
        /// Обработка нажатия на кнопки контрола для показа отчетов
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void control_ButtonPress(object sender, ListLabelPreviewControl.ButtonPressEventArgs e)
        {
            if (e.ButtonID == 114)//closed
            {
                // Posting instead of closing directly lets the control's handler return before the
                // form closes.
                PostMessage(this.Handle, 0x0010 /*WM_CLOSE*/, 0, 0);
                return;
            }
        }

        private void reportManager_OnNeedSaveImage(TzNeedSaveImageEventArgs e)
        {
            if (OnNeedSaveImage != null)
            {
                OnNeedSaveImage(e);
            }
        }

        public event TzNeedSaveImageEventHandler OnNeedSaveImage;

        #region Переопределения и обработка событий

        /// <summary>
        /// Обработка "горячих" клавиш
        /// </summary>
        /// <param name="msg">Сообщение с кодом клавиши</param>
        /// <param name="keyData">Нажатая клавиша</param>
        /// <returns>True - обработали клаишу, иначе - false</returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Page Down, Page Up, Ctrl+Home and Ctrl+End move through report pages. Returning true
            // keeps the key from reaching other handlers.
            switch (keyData)
            {
                case Keys.Next:
                    control.GotoNext();
                    return true;
                case Keys.Prior:
                    control.GotoPrevious();
                    return true;
                case Keys.Control | Keys.Home:
                    control.GotoFirst();
                    return true;
                case Keys.Control | Keys.End:
                    control.GotoLast();
                    return true;
            }

            // Прочие клавиши
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Событие случающееся после того как форма стала отобразиться
        /// </summary>
        /// <param name="e">Параметры события</param>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // При запуске из плана так надо, чтобы не прятались под основным окном
            this.Activate();
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Runs after the base dispose, so child controls have already been released when
                // Done checks the preview control.
                Done();
            }
        }

        

        protected override void OnClosing(CancelEventArgs e)
        {
            if (action == TzReportPrintAction.Print)
            {
                // If printing is still running after 100 ms, it is cancelled. Messages are pumped
                // while waiting so that calls the print thread posts to the UI thread can still
                // run.
                if (!runEvent.WaitOne(100))
                {
                    CancelPrinting();
                    while (!runEvent.WaitOne(100))
                    {
                        Application.DoEvents();
                    }
                }
            }
            base.OnClosing(e);
        }
        #endregion
    }
}
