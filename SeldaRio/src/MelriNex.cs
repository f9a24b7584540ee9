/*
 * Exposes accounting data from a client manager to Excel, both as worksheet functions that return
 * one value and as commands that fill whole sheets. Most entry points first call CheckManager. It
 * binds the Excel application, starts the manager on its own STA thread through the Manager
 * property, and logs in if needed. Sheet builders load data through the manager and write it with
 * FillColumnCell and FillRow, or collect rows with CacheRow and write them in one block with
 * DisplayCache. All writes sit inside nested LockRefresh/UnlockRefresh pairs. A Settings sheet
 * built by FillProperties holds the client, fiscal year and date ranges that the generated report
 * formulas reference, and TopalRefreshSheets clears the balance cache and rebuilds every sheet
 * tagged with SheetFunction.
 */
using System;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using PelvaTor;
using IxtaVik;
using FenvaVikAPI;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using Range = Microsoft.Office.Interop.Excel.Range;
using Action = System.Action;
using Application = Microsoft.Office.Interop.Excel.Application;
using Color = System.Drawing.Color;
using ColorTranslator = System.Drawing.ColorTranslator;

namespace SeldaRio
{
    /// <summary>
    /// MelriNex implements IExcelAddIn, so Excel-DNA creates an instance and calls AutoOpen when
    /// the add-in loads. Every other member is static, so the manager, the Excel binding, the lock
    /// counter and the Settings visibility flag are shared by every function call and every sheet
    /// builder.
    /// </summary>
    public class MelriNex : IExcelAddIn
    {
        /// <summary>
        /// Every ExcelFunction attribute in this class passes this category, so all the functions
        /// appear under one group in Excel's function wizard.
        /// </summary>
        public const string strCategory = "Topal Functions";
        /// <summary>
        /// GetExcelSheet, ProcessingSheetSettings and CheckSheetSettings look the sheet up by this
        /// exact name. The generated report formulas, however, contain the literal text
        /// "Settings!B3", "Settings!B4" and so on, so renaming this constant without changing those
        /// literals would leave the formulas pointing at a missing sheet.
        /// </summary>
        public const string strSheetSettings = "Settings";

        /// <summary>
        /// Written only on the manager thread: it is assigned in ManagerInitCore's using statement
        /// and cleared in its finally block. Some methods, such as PelvaTorCode and
        /// TopalGetCustomCOAReportCore, read this field directly instead of the Manager property,
        /// and they do so only after CheckManager has returned "OK".
        /// </summary>
        private static MelriNexClientManager manager = null;
        /// <summary>
        /// Created on the manager thread after the manager is configured and disposed there once
        /// the message loop ends. TopalShowProperties shows it and brings it to the front.
        /// </summary>
        private static FormTopal formTopal = null;
        /// <summary>
        /// Stays null until the first CheckManager call binds it. LockRefresh, UnlockRefresh and
        /// GetExcelSheet dereference it without a null check, so they must run only after
        /// CheckManager has succeeded at least once.
        /// </summary>
        private static Application app = null;
        /// <summary>
        /// A manual-reset event that hands control between the Manager getter and ManagerInitCore.
        /// Once Set it stays signalled until the next Reset, which is why the getter resets it
        /// before starting each new thread.
        /// </summary>
        private static ManualResetEvent syncManagerThread = new ManualResetEvent(false);

        /// <summary>
        /// Set by AutoOpen and read in ManagerInitCore when localization is loaded. A change after
        /// the manager thread has started has no effect until a later thread starts.
        /// </summary>
        internal static string language = "English";
        /// <summary>
        /// Tri-state: null means the Settings sheet's visibility has not yet been recorded, while
        /// true or false is the visibility that ProcessingSheetSettings enforces from then on.
        /// </summary>
        public static bool? showSettings;
        /// <summary>
        /// A single counter shared by every sheet builder. When TopalRefreshSheets invokes a
        /// builder, the builder's own lock nests inside the refresh's lock, so screen updating
        /// stays off until the outermost unlock.
        /// </summary>
        private static TzEventLocker lockerRefresh = new TzEventLocker(true);
        /// <summary>
        /// Placed between the arguments of generated formulas. For row 5 the format
        /// "=TopalBaeBalanceByDates(F{0}{1}Settings!B4{1}Settings!C4)" produces
        /// "=TopalBaeBalanceByDates(F5,Settings!B4,Settings!C4)".
        /// </summary>
        private static string formulaSeparator = ",";

        /// <summary>
        /// Pairs a value with a text colour. The one-argument constructor sets the colour to black.
        /// </summary>
        private class StyledValue<T>
        {
            public readonly T Value;
            public readonly System.Drawing.Color Color;
            public StyledValue(T value, System.Drawing.Color color)
            {
                this.Value = value;
                this.Color = color;
            }
            public StyledValue(T value)
            {
                this.Value = value;
                this.Color = System.Drawing.Color.Black;
            }
        }
        
        /// <summary>
        /// The manager is created lazily on its own STA thread, which owns it and runs its message
        /// loop. The caller blocks until that thread signals that it is ready or that it failed.
        /// After a failure manager stays null, so the next access starts a new thread.
        /// </summary>
        public static TzClientManager Manager
        {
              get
              {
                // Only the first access, or the first access after the manager thread has ended
                // and cleared the field, takes this branch. Every other access returns the
                // existing instance at once.
                if (manager == null)
                {
                    try
                    {
                        Thread thManager = new Thread(ManagerInitCore) { Name = "PelvaTor Manager Thread" };
                        // Windows Forms windows and message loops need a single-threaded
                        // apartment, and SetApartmentState only works before Start, so this call
                        // has to come first.
                        thManager.SetApartmentState(ApartmentState.STA);
                        // This is a foreground thread, so the process stays alive while the
                        // manager's message loop runs.
                        thManager.IsBackground = false;
                        // Resetting before Start ensures WaitOne cannot pass on a signal left over
                        // from an earlier thread.
                        syncManagerThread.Reset();
                        thManager.Start();
                        // The thread releases this wait once the manager is set up, or in its finally
                        // block on failure.
                        syncManagerThread.WaitOne();
                    }
                    catch (Exception ex)
                    {
                        // A failure to start the thread or to wait on it is shown to the user, and
                        // the getter then returns whatever the field holds, which is normally
                        // null.
                        OnException(ex);
                    }
                }

                // This is null when ManagerInitCore failed, because its finally block clears the
                // field before it signals. CheckManager tests for that case and reports "#error:
                // Manager is null".
                return MelriNex.manager;
            }
        }

        /// <summary>
        /// The STA apartment of this thread comes from SetApartmentState in the Manager getter,
        /// which is called before Start.
        /// </summary>
        [STAThread]
        private static void ManagerInitCore()
        {
            try
            {
                // These two Windows Forms settings apply to every window this thread creates, so
                // they run before the manager or the form exists.
                // SetCompatibleTextRenderingDefault throws if it is called after the first window
                // has been created.
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                // Loaded from the language that AutoOpen chose and before the manager and form are
                // built. Any later change to that field does not reach a thread that is already
                // running.
                TzLocalization.Load(language);

                // The using block disposes the manager once the message loop returns.
                using (manager = new MelriNexClientManager())
                {
                    // The settings object is stored on the manager, and three COA balance defaults
                    // are also copied from it onto the manager's own properties, so both places
                    // hold the loaded values.
                    TzExcelAddinSettings settings = TzSettings.LoadSettings<TzExcelAddinSettings>(true, null, false);
                    manager.Settings = settings;
                    manager.UseDefaults = true;
                    manager.AllowNonCompatibleLogin = true;
                    manager.DefLoadCOAMonthsBalance = settings.DefLoadCOAMonthsBalance;
                    manager.DefLoadCOAPlainBalance = settings.DefLoadCOAPlainBalance;
                    manager.DefLoadCOAMirrorsBalance = settings.DefLoadCOAMirrorsBalance;
                    
                    // Built on this STA thread so that it belongs to the thread whose message loop
                    // Application.Run drives below.
                    formTopal = new FormTopal();

                    // When the file version is below this threshold, English localization is
                    // forced.
                    if (new Version(TzUtils.GetFileVersion()) < new Version("5.2.105.0"))
                    {
                        TzLocalization.CurrentLanguage = new TzLocalizationLanguage(-1, "English", "0.0.0.0");
                    }

                    // The signal is sent only after settings and the form are in place, so callers
                    // of Manager see a configured instance.
                    syncManagerThread.Set();
                    // This blocks the thread for the manager's whole lifetime and returns when its
                    // message loop ends.
                    System.Windows.Forms.Application.Run(manager);
                    
                    // Reached only after Application.Run returns. The form is disposed before the
                    // using block disposes the manager, and the field is cleared so later callers
                    // see no stale form.
                    if (formTopal != null)
                    {
                        formTopal.Dispose();
                        formTopal = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures both before the signal (for example while loading settings) and
                // after it, including from the message loop. In either case the finally block runs
                // next.
                OnException(ex);
            }
            finally
            {
                // Clearing the field lets the getter start a fresh thread later. Signalling again
                // also releases a waiter when initialisation threw before the manager was set up.
                manager = null;
                syncManagerThread.Set();
            }
        }

        /// <summary>
        /// The static constructor registers both handlers before any member of the class runs.
        /// </summary>
        static MelriNex()
        {
            // AssemblyResolve fires whenever the runtime cannot find an assembly by itself. Here
            // it lets the Excel interop assembly be loaded from the add-in folder or the
            // application path.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            // This handler can only show a message. In .NET an unhandled exception still ends the
            // process after the handler returns.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, and code outside C# can throw objects that are
            // not Exceptions, so the cast may give null. In that case only a fixed caption is
            // shown.
            Exception ex = e.ExceptionObject as Exception;
            if (ex == null)
            {
                MessageBox.Show("XLL Unhandled Exception");
                return;
            }

            MessageBox.Show(ex.Message, "XLL Unhandled Exception");
        }

        /// <summary>
        /// Only the Excel interop assembly is located, first next to the XLL and then in the
        /// application path. Resource and XmlSerializers probes return null without a message
        /// because those lookups normally fail.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.Contains("resources") || args.Name.Contains("XmlSerializers"))
            {
                return null;
            }
            // Every assembly name that reaches this point is shown to the user before any lookup,
            // so each resolve attempt for the interop assembly or for anything else produces a
            // warning box.
            MessageBox.Show(args.Name, "Assembly Resolve", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            Assembly assembly = null;
            // AssemblyName parses the display name. "Microsoft.Office.Interop.Excel, Version=…,
            // Culture=neutral, …" gives the simple name "Microsoft.Office.Interop.Excel", which is
            // what gets compared below.
            AssemblyName assemblyName = new AssemblyName(args.Name);
            try
            {
                // Upper-casing the simple name makes the Contains test against the upper-case DLL
                // name below independent of how the request spelled it.
                string name = assemblyName.Name.ToUpperInvariant();
                // xlGetName returns the full path of the loaded XLL.
                string directory = System.IO.Path.GetDirectoryName((string)XlCall.Excel(XlCall.xlGetName));
                string interopExcelName = "MICROSOFT.OFFICE.INTEROP.EXCEL.DLL";
                if (name.Contains("XmlSerializers"))
                {
                    return null;
                }

                // GetFileNameWithoutExtension removes only ".DLL", leaving
                // "MICROSOFT.OFFICE.INTEROP.EXCEL". Any requested name containing that text is
                // treated as the interop assembly.
                if (name.Contains(Path.GetFileNameWithoutExtension(interopExcelName)))
                {
                    // Two folders are tried in order: first the folder of the loaded XLL, then
                    // TzTypesSettings.AppPath. If the file exists in neither, null is returned and
                    // the finally block shows the not-found message.
                    string s = Path.Combine(directory, interopExcelName);
                    if (!File.Exists(s))
                    {
                        s = Path.Combine(TzTypesSettings.AppPath, interopExcelName);
                        if (!File.Exists(s))
                        {
                            return null;
                        }
                    }
                    // LoadFrom loads the assembly from the file path found above. Returning it
                    // answers the runtime's resolve request, so the original load then succeeds.
                    assembly = Assembly.LoadFrom(s);
                    return assembly;
                }
            }
            catch (Exception ex)
            {
                // Any error during the lookup is shown, and the method then falls through to
                // return null. Because assembly is still null, the finally block adds the
                // not-found message as well.
                OnException(ex);
            }
            finally
            {
                // Every name not resolved past the early checks ends with this message.
                if (assembly == null)
                {
                    MessageBox.Show(string.Format("Assembly '{0}.dll' not found", assemblyName.Name), "Assembly Resolve", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Default form used by the sheet builders: it creates the sheet if it is missing, clears
        /// it if it exists, makes it visible and activates it. Each builder therefore starts from
        /// an empty sheet.
        /// </summary>
        internal static Worksheet GetExcelSheet(string name)
        {
            return GetExcelSheet(name, true, true, true);
        }

        /// <summary>
        /// Lookup form with clear set to false. With autoCreate false it only finds an existing
        /// sheet and returns null when there is none. TopalRefreshSheets and the COA report use it
        /// this way for the Settings sheet.
        /// </summary>
        internal static Worksheet GetExcelSheet(string name, bool autoCreate)
        {
            return GetExcelSheet(name, autoCreate, false, true);
        }        

        /// <summary>
        /// Find-or-create without clearing. FillProperties uses it, so rebuilding the Settings
        /// sheet overwrites A1:C6 in place and keeps any other cells on that sheet.
        /// </summary>
        internal static Worksheet GetExcelWithoutClearSheet(string name)
        {
            return GetExcelSheet(name, true, false, false);
        }

        /// <summary>
        /// This returns the existing sheet with the given name, cleared when asked, or creates one.
        /// It returns null when there is no workbook and autoCreate is false, when the sheet is
        /// missing and autoCreate is false, or on any exception. visible applies only to a newly
        /// created sheet.
        /// </summary>
        internal static Worksheet GetExcelSheet(string name, bool autoCreate, bool clear, bool visible = true)
        {
            Worksheet sheet = null;

            try
            {
                // With no workbook open, a sheet can only come from a new workbook. If app itself
                // is null, this line throws and the catch returns null.
                if (app.ActiveWorkbook == null)
                {
                    if (autoCreate)
                    {
                        // A new workbook is cut down to a single sheet. Index 2 is deleted
                        // repeatedly because the indices shift after each delete.
                        Workbook wb = app.Workbooks.Add();
                        // The first sheet of the new workbook is kept and renamed below. Its
                        // visibility is not changed on this path, whatever the visible argument
                        // says.
                        if (wb.Sheets.Count > 0)
                        {
                            sheet = (Worksheet)wb.Sheets[1];
                            while (wb.Sheets.Count > 1)
                            {
                                ((Worksheet)wb.Sheets[2]).Delete();
                            }
                        }                       
                    }
                }
                else
                {
                    // FindSheet compares names with string equality, so the match is exact and
                    // case-sensitive.
                    Worksheet wsExist = FindSheet(name);
                    if (wsExist != null)
                    {
                        sheet = wsExist;
                        if (clear)
                        {
                            // Range.Clear removes values, formulas and formatting from the whole
                            // sheet, so the header styling is rebuilt by each builder afterwards.
                            sheet.Cells.Clear();
                        }
                    }

                    if (sheet == null && autoCreate)
                    {
                        // With no arguments, Sheets.Add inserts a new sheet before the active
                        // sheet. It keeps Excel's default name until the assignment below renames
                        // it.
                        sheet = (Worksheet)app.ActiveWorkbook.Sheets.Add();
                        sheet.Visible = visible ? XlSheetVisibility.xlSheetVisible : XlSheetVisibility.xlSheetHidden;
                    }
                }

                if (sheet != null)
                {
                    // A newly created sheet gets its name here. If another sheet already has the
                    // name, Excel throws and the method returns null.
                    sheet.Name = name;
                    // The Settings sheet's visibility rule is re-applied every time another sheet
                    // is fetched.
                    if (sheet.Name != strSheetSettings)
                    {
                        ProcessingSheetSettings();
                    }

                    if (autoCreate && visible)
                    {
                        // Activation happens only when the call may create a sheet and that sheet
                        // is meant to be visible. Lookups with autoCreate false, such as those
                        // made by TopalRefreshSheets, therefore do not switch the sheet the user
                        // is looking at.
                        sheet.Activate();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a name clash on rename, is shown and turned into null,
                // so each caller has to check the result before using it.
                OnException(ex);
                return null;
            }

            return sheet;
        }

        /// <summary>
        /// Walks the sheets of the active workbook in order and returns the first one whose Name
        /// equals sheetName. It returns null when Excel is not bound yet, when no workbook is open,
        /// or when no sheet matches.
        /// </summary>
        internal static Worksheet FindSheet(string sheetName)
        {
            if (app == null || app.ActiveWorkbook == null)
            {
                return null;
            }

            foreach (Worksheet sheet in app.ActiveWorkbook.Sheets)
            {
                if (sheet.Name == sheetName)
                {
                    return sheet;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the Settings sheet, without the automatic refresh, only when the active workbook
        /// lacks one. CheckManager calls this when checkSheetSettings is true, so every builder
        /// that passes true has the Settings cells in place before its formulas refer to them.
        /// </summary>
        internal static void CheckSheetSettings()
        {
            Worksheet sheetSettings = FindSheet(strSheetSettings);
            if (sheetSettings == null)
            {
                FillProperties(false);
            }
        }


        /// <summary>
        /// The first call records the Settings sheet's current visibility in showSettings. Later
        /// calls enforce that recorded value.
        /// </summary>
        internal static void ProcessingSheetSettings()
        {
            Worksheet sheetSettings = FindSheet(strSheetSettings);

            if (sheetSettings == null)
            {
                return;
            }

            // Once a value is recorded it is forced on every call. If the first recorded state was
            // hidden, a user who unhides the sheet by hand finds it hidden again the next time any
            // other sheet is fetched.
            if (showSettings != null)
            {
                if (showSettings.Value)
                {
                    sheetSettings.Visible = XlSheetVisibility.xlSheetVisible;
                }
                else
                {
                    sheetSettings.Visible = XlSheetVisibility.xlSheetHidden;
                }
            }
            else
            {
                showSettings = sheetSettings.Visible == XlSheetVisibility.xlSheetVisible;
            }
        }

        /// <summary>
        /// The labels fill column A rows 1 to 6 and the values go in columns B and C. The resulting layout is B1
        /// client code, B2 client name, B3 fiscal year, B4:C4 its dates, B5 previous year and B6:C6
        /// its dates. The report formulas elsewhere rely on exactly these cells.
        /// </summary>
        internal static Worksheet FillProperties(bool autoRefresh)
        {
            Worksheet sheetSettings = null;
            // The lock is taken before the Settings sheet is fetched, so creating it and writing
            // its six rows happen with screen updating and events off. The matching unlock is in
            // the finally block.
            MelriNex.LockRefresh();
            try
            {
                // Because this form does not clear, the writes below replace only the label and
                // value cells of rows 1 to 6.
                sheetSettings = GetExcelWithoutClearSheet(strSheetSettings);
                if (sheetSettings == null)
                {
                    return null;
                }

                // ri is advanced inside each FillColumnCell call through ri = ri + 1. The labels
                // therefore land on rows 1 to 6 in column A, and each FillRowFromCell after them
                // reuses the same ri to write columns B and C.
                int ri = 0, ci = 1;
                FillColumnCell(sheetSettings, ri = ri + 1, ci, "Client Code", 20);                
                // Row ri gets its value in B and, in C, a formula that reads that B cell. For row
                // 1 this gives B1 = the code and C1 = TopalSetGlobalClientByCode(B1).
                FillRowFromCell(sheetSettings, ri, ci + 1, Manager.Client.Code, string.Format("=TopalSetGlobalClientByCode(B{0})", ri));

                FillColumnCell(sheetSettings, ri = ri + 1, ci, "Client Name", 20);
                // Row 2 puts the client name in B2 and =TopalSetGlobalClient(B2) in C2. When that
                // cell recalculates after B2 is edited, it calls SetGlobalClientByName with the
                // new name.
                FillRowFromCell(sheetSettings, ri, ci + 1, Manager.Client.Name, string.Format("=TopalSetGlobalClient(B{0})", ri));

                FillColumnCell(sheetSettings, ri = ri + 1, ci, "Fiscal Year", 20);
                // Row 3 puts the fiscal year name in B3 and, in C3, a formula that makes it
                // active. B3 is also the input for the formulas in rows 4 and 5.
                FillRowFromCell(sheetSettings, ri, ci + 1, Manager.FiscalYear.Name, string.Format("=TopalSetGlobalFiscalYear(B{0})", ri));

                FillColumnCell(sheetSettings, ri = ri + 1, ci, "Fiscal Year Dates", 20);
                // Row 4 holds formulas, not values, so B4 and C4 follow whatever year B3 names.
                // TopalGetCustomCOAReportCore later reads these two cells as the report's current
                // date range.
                FillRowFromCell(sheetSettings, ri, ci + 1, "=TopalGetFiscalYearDateFrom(B3)", "=TopalGetFiscalYearDateUntil(B3)");

                FillColumnCell(sheetSettings, ri = ri + 1, ci, "Prev. Fiscal Year", 20);
                // Row 5 has only one formula, in B5. C5 is left as it was.
                FillRowFromCell(sheetSettings, ri, ci + 1, "=TopalGetPreviousYear(B3)");

                FillColumnCell(sheetSettings, ri = ri + 1, ci, "Prev. Fiscal Year Dates", 20);
                // Row 6 gives the date range of the year named in B5. The COA report uses it as
                // its comparison range.
                FillRowFromCell(sheetSettings, ri, ci + 1, "=TopalGetFiscalYearDateFrom(B5)", "=TopalGetFiscalYearDateUntil(B5)");
            }
            catch (Exception ex)
            {
                // The error is shown, but the sheet is still returned, possibly only partly
                // written, because sheetSettings was assigned before the failure.
                OnException(ex);
            }
            finally
            {
                MelriNex.UnlockRefresh();
                // The refresh runs after the unlock, so it takes its own lock starting from the
                // unlocked state.
                if (autoRefresh)
                {
                    MelriNex.TopalRefreshSheets();
                }
            }

            return sheetSettings;
        }

        /// <summary>
        /// Typed overload: on failure the manager's error text is shown in a message box and the
        /// error code is still returned, so the caller can build its own result from it.
        /// </summary>
        internal static TzCommandError TopalSetGlobalClient(Client client)
        {
            TzCommandError error = Manager.SetGlobalClient(client);
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
            }

            return error;
        }

        /// <summary>
        /// Used by TopalSetGlobalFiscalYear(string) once the name has been matched. A failure shows
        /// a message box and also returns the code, which the string overload turns into cell text.
        /// </summary>
        internal static TzCommandError TopalSetGlobalFiscalYear(FiscalYear fy)
        {
            TzCommandError error = Manager.SetGlobalFiscalYear(fy);
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
            }

            return error;
        }

        /// <summary>
        /// Used by TopalSetGlobalVATPeriod(DateTime) once a period has been matched by its start
        /// date. It behaves the same way as the client and fiscal year overloads above.
        /// </summary>
        internal static TzCommandError TopalSetGlobalVATPeriod(VATPeriod period)
        {
            TzCommandError error = Manager.SetGlobalVATPeriod(period);
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
            }

            return error;
        }

        /// <summary>
        /// This returns "OK" or an "#error" text, and null if an exception occurred. The first call
        /// binds the Excel application and sets portable mode. If the manager is not logged in, one
        /// interactive login is attempted.
        /// </summary>
        internal static string CheckManager(bool showMessage, bool checkSheetSettings = false)
        {
            // res stays null only when an exception escapes the checks. Every caller compares the
            // result with "OK", so null counts as a failure as well.
            string res = null;
            try
            {
                // The Excel binding happens once. Later calls reuse app and go straight to the
                // manager checks.
                if (app == null)
                {
                    // Portable mode is set before the first read of Manager below, which is what
                    // starts the manager thread, so the manager starts up with this flag already
                    // in place.
                    TzTypesSettings.IsPortable = true;
                    // ExcelDnaUtil.Application returns Excel's COM Application object. The as cast
                    // gives null when that object is not the interop Application type, and that
                    // case is reported as an error.
                    app = ExcelDnaUtil.Application as Application;
                    if (app == null)
                    {
                        res = "#error: App is null";
                        if (showMessage)
                        {
                            MessageBox.Show(res);
                        }
                        return res;
                    }
                }

                // Reading Manager here may start the manager thread and block until
                // ManagerInitCore signals. A null result means that initialisation failed.
                if (Manager == null)
                {
                    res = "#error: Manager is null";
                    if (showMessage)
                    {
                        MessageBox.Show(res);
                    }
                    return res;
                }

                if (!Manager.IsLogined)
                {
                    // A failed or cancelled login inside TopalLogin may close the active workbook.
                    // The second IsLogined check then reports the failure to the caller.
                    MelriNex.TopalLogin();
                }
                if (!Manager.IsLogined)
                {
                    res = "#error: Manager is not logined";
                    if (showMessage)
                    {
                        MessageBox.Show(res);
                    }
                    return res;
                }

                if (checkSheetSettings)
                {
                    // This runs only after login has succeeded, because FillProperties reads
                    // Manager.Client and Manager.FiscalYear to fill the Settings cells.
                    CheckSheetSettings();
                }

                res = "OK";
            }
            catch (Exception ex)
            {
                OnException(ex);
            }

            return res;
        }

        /// <summary>
        /// Resolves the client with FindClientByName, passing clientName unchanged (the public
        /// wrappers pass null), and then matches the fiscal year by exact name. Unlike the public
        /// functions it does not call CheckManager, so the manager may be started here but no login
        /// is attempted.
        /// </summary>
        internal static FiscalYear TopalGetFiscalYear(string clientName, string fiscalYear, out string msg)
        {
            Client client = Manager.FindClientByName(clientName, out msg);
            if (msg != "OK")
            {
                return null;
            }

            msg = "OK";
            foreach (FiscalYear fy in client.FiscalYears)
            {
                if (fy.Name == fiscalYear)
                {
                    return fy;
                }
            }

            // Reached when no name matched, which includes the case of an empty FiscalYears list.
            msg = "#error: Please enter valid FiscalYear";

            return null;
        }

        /// <summary>
        /// The previous year is the entry just before the match in FiscalYears order, and the first
        /// year maps to itself. For example, with [2020, 2021, 2022], "2021" gives 2020 and "2020"
        /// gives 2020.
        /// </summary>
        internal static FiscalYear TopalGetPreviousYear(string clientName, string fiscalYear, out string msg)
        {
            Client client = Manager.FindClientByName(clientName, out msg);
            if (msg != "OK")
            {
                return null;
            }

            msg = "OK";
            FiscalYear lastFy = null;
            foreach (FiscalYear fy in client.FiscalYears)
            {
                if (lastFy == null)
                {
                    lastFy = fy;
                }

                if (fy.Name == fiscalYear)
                {
                    return lastFy;
                }
                lastFy = fy;
            }

            msg = "#error: Please enter valid FiscalYear";

            return null;
        }

        /// <summary>
        /// Returns only the name. When msg is "OK", fy is not null, because TopalGetPreviousYear
        /// returns null only together with an error text.
        /// </summary>
        internal static string TopalGetPreviousYearName(string clientName, string fiscalYear, out string msg)
        {
            FiscalYear fy = TopalGetPreviousYear(clientName, fiscalYear, out msg);
            if (msg != "OK")
            {
                return null;
            }

            return fy.Name;
        }

        /// <summary>
        /// The single place where caught exceptions reach the user. Only the message is shown, with
        /// no stack trace, and execution continues in the caller.
        /// </summary>
        public static void OnException(Exception ex)
        {
            MessageBox.Show(ex.Message, "XLL Exception", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Command-style function: with showMessage true, CheckManager reports failures in message
        /// boxes. The form built on the manager thread is shown if it is hidden and then brought to
        /// the front.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static void TopalShowProperties()
        {
            try
            {
                if (CheckManager(true) != "OK")
                {
                    return;
                }

                if (!formTopal.Visible)
                {
                    formTopal.Show();
                }

                TzUtils.SetForegroundWindow(formTopal);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
        }

        /// <summary>
        /// Returns "OK", the manager's LoginMsg, or a cancel text when LoginMsg is null. It returns
        /// null only when an exception was caught and shown.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Login to FenvaVik")]
        public static string TopalLogin()
        {
            try
            {
                string res = null;

                // When the login fails or is cancelled, the active workbook is closed.
                if (!Manager.Login(null, false))
                {
                    res = Manager.LoginMsg;
                    if (app != null && app.ActiveWorkbook != null)
                    {
                        // Close with no arguments lets Excel ask the user about unsaved changes
                        // before the workbook closes.
                        app.ActiveWorkbook.Close();
                    }
                }
                else
                {
                    res = "OK";
                }
                
                // A failed login that left no message is reported as a user cancel.
                return res == null ? "#error: User cancelled" : res;
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
            
            return null;
        }

        /// <summary>
        /// There is no CheckManager call here, so calling this may start the manager thread. The
        /// error code is turned into text with GetErrorMessage, including on success.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Logout from FenvaVik")]
        public static string TopalLogout()
        {
            TzCommandError error = Manager.Logout();
            return Manager.GetErrorMessage(error);
        }

        /// <summary>
        /// Entry point behind Settings!C2. A missing client is mapped to a fixed message, and any
        /// other failure returns the manager's own error text, so the cell always shows text.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Set active client")]
        public static string TopalSetGlobalClient(string clientName)
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            TzCommandError error = Manager.SetGlobalClientByName(clientName);
            if (error == TzCommandError.COM_E_CLIENT_NOT_FOUND)
            {
                return "#error: Please enter valid Client";
            }
            if (error != TzCommandError.SUCCESS)
            {
                return Manager.GetErrorMessage(error);
            }

            return "OK";
        }

        /// <summary>
        /// Entry point behind Settings!C1, matching the client by code instead of by name. The
        /// result mapping is the same as in the name-based version.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Set active client by code")]
        public static string TopalSetGlobalClientByCode(string clientCode)
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            TzCommandError error = Manager.SetGlobalClientByCode(clientCode);
            if (error == TzCommandError.COM_E_CLIENT_NOT_FOUND)
            {
                return "#error: Please enter valid Client code";
            }
            if (error != TzCommandError.SUCCESS)
            {
                return Manager.GetErrorMessage(error);
            }

            return "OK";
        }

        /// <summary>
        /// Matches the name only in the current client's FiscalYears, so it always acts on
        /// whichever client is active at the time of the call.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Set active fiscal year")]
        public static string TopalSetGlobalFiscalYear(string fiscalYear)
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            // If the requested year is already active, the method returns without contacting the
            // server.
            TzCommandError error = TzCommandError.SUCCESS;
            foreach (FiscalYear fy in Manager.Client.FiscalYears)
            {
                if (fy.Name == fiscalYear)
                {
                    if (fy.ID == Manager.FiscalYear.ID)
                    {
                        return "OK";
                    }
                    // A real change goes through the typed overload, which shows a message box on
                    // failure before this method returns the error text to the cell.
                    error = TopalSetGlobalFiscalYear(fy);
                    return error == TzCommandError.SUCCESS ? "OK" : Manager.GetErrorMessage(error);
                }
            }

            return "#error: Please enter valid FiscalYear";
        }

        /// <summary>
        /// Sets the client first and stops at its error, so the fiscal year name is then matched
        /// against the list of the client that has just become active.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Set active fiscal year by client name")]
        public static string TopalSetGlobalFiscalYearByClient(string clientName, string fiscalYear)
        {
            string res = TopalSetGlobalClient(clientName);
            if (res != "OK")
            {
                return res;
            }
            res = TopalSetGlobalFiscalYear(fiscalYear);

            if (res != "OK")
            {
                return res;
            }

            return res;
        }

        /// <summary>
        /// Settings!B5 calls this with B3. Because the result is a name, B5 can in turn drive the
        /// date formulas in row 6.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Get previous fiscal year")]
        public static string TopalGetPreviousYear(string fiscalYear)
        {
            return TopalGetPreviousYearByClient(null, fiscalYear);
        }

        /// <summary>
        /// On failure the text from msg is returned, so the cell shows the error text instead of an
        /// Excel error value.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Get previous fiscal year by client name")]
        public static string TopalGetPreviousYearByClient(string clientName, string fiscalYear)
        {
            string msg;
            string name = TopalGetPreviousYearName(clientName, fiscalYear, out msg);
            if (msg != "OK")
            {
                return msg;
            }

            return name;
        }

        /// <summary>
        /// Settings!B4 and B6 use this. ToShortDateString formats the date for the current culture,
        /// and TopalGetCustomCOAReportCore later parses the text back with DateTime.TryParse under
        /// that same culture.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Get fiscal year date from")]
        public static string TopalGetFiscalYearDateFrom(string fiscalYear)
        {
            return TopalGetFiscalYearDateFromByClient(null, fiscalYear);
        }

        [ExcelFunction(Category = MelriNex.strCategory, Description = "Get fiscal year date from by client name")]
        public static string TopalGetFiscalYearDateFromByClient(string clientName, string fiscalYear)
        {
            string msg;
            FiscalYear fy = TopalGetFiscalYear(clientName, fiscalYear, out msg);
            if (msg != "OK")
            {
                return msg;
            }

            return fy.DateFrom.ToShortDateString();
        }

        /// <summary>
        /// The end-date counterpart, used in C4 and C6, with the same culture-formatted text
        /// result.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Get fiscal year date until")]
        public static string TopalGetFiscalYearDateUntil(string fiscalYear)
        {
            return TopalGetFiscalYearDateUntilByClient(null, fiscalYear);
        }

        [ExcelFunction(Category = MelriNex.strCategory, Description = "Get fiscal year date until by client name")]
        public static string TopalGetFiscalYearDateUntilByClient(string clientName, string fiscalYear)
        {
            string msg;
            FiscalYear fy = TopalGetFiscalYear(clientName, fiscalYear, out msg);
            if (msg != "OK")
            {
                return msg;
            }

            return fy.DateUntil.ToShortDateString();
        }

        /// <summary>
        /// Sets the current client's VAT period by its start date. If that period is already
        /// active, it returns "OK" without calling the manager.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Set active vat period")]
        public static string TopalSetGlobalVATPeriod(DateTime vatPeriod)
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            TzCommandError error = TzCommandError.SUCCESS;
            foreach (VATPeriod p in Manager.Client.VatPeriods)
            {
                // A VAT period matches only when its DateFrom equals the argument exactly,
                // including the time part.
                if (p.DateFrom == vatPeriod)
                {
                    if (p.ID == Manager.VatPeriod.ID)
                    {
                        return "OK";
                    }
                    // A change goes through the typed overload, which shows a message box on
                    // failure. This method then returns the manager's error text to the cell.
                    error = TopalSetGlobalVATPeriod(p);
                    return error == TzCommandError.SUCCESS ? "OK" : Manager.GetErrorMessage(error);
                }
            }

            return "#error: Please enter valid VATPeriod";
        }

        /// <summary>
        /// Sets the client first, and the VAT period is then matched against that client's periods.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Set active vat period by client name")]
        public static string TopalSetGlobalVATPeriodByClient(string clientName, DateTime vatPeriod)
        {
            string res = TopalSetGlobalClient(clientName);
            if (res != "OK")
            {
                return res;
            }

            return TopalSetGlobalVATPeriod(vatPeriod);
        }

        /// <summary>
        /// Looks up a client by name and returns one field. City, street and zip below follow the
        /// same steps. The manager field is read directly because CheckManager has just confirmed
        /// it is not null.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string PelvaTorCode(string clientName)
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            string msg;
            Client client = manager.FindClientByName(clientName, out msg);
            if (msg != "OK")
            {
                return msg;
            }

            return client.Code;
        }

        /// <summary>
        /// Same steps as PelvaTorCode, returning the client's City.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string PelvaTorCity(string clientName)
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            string msg;
            Client client = manager.FindClientByName(clientName, out msg);
            if (msg != "OK")
            {
                return msg;
            }

            return client.City;
        }

        /// <summary>
        /// Same steps as PelvaTorCode, returning the client's Street.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string PelvaTorStreet(string clientName)
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            string msg;
            Client client = manager.FindClientByName(clientName, out msg);
            if (msg != "OK")
            {
                return msg;
            }

            return client.Street;
        }

        /// <summary>
        /// Same steps as PelvaTorCode, returning the client's Zip.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string PelvaTorZip(string clientName)
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            string msg;
            Client client = manager.FindClientByName(clientName, out msg);
            if (msg != "OK")
            {
                return msg;
            }

            return client.Zip;
        }

        /// <summary>
        /// Returns the name of the client the manager currently holds, or the CheckManager error
        /// text.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalCurrentClientName()
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            return Manager.Client.Name;
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalCurrentClientCode()
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            return Manager.Client.Code;
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalCurrentFiscalYear()
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            return Manager.FiscalYear.Name;
        }

        /// <summary>
        /// The return type is object, so the cell receives either an error text or a real DateTime
        /// value, which Excel can format as a date.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalCurrentFiscalYearDateFrom()
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            return Manager.FiscalYear.DateFrom;
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalCurrentFiscalYearDateUntil()
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            return Manager.FiscalYear.DateUntil;
        }        

        /// <summary>
        /// Clears only the manager's balance cache. Cells keep their values until they recalculate
        /// or TopalRefreshSheets rebuilds the sheets.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory, Description = "Reset Accounts")]
        public static string TopalResetAccounts()
        {
            string resCheck = CheckManager(false);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            Manager.ResetBalancesCache();

            return "OK";
        }

        #region Excel AddIn

        /// <summary>
        /// Excel-DNA calls this when the add-in loads. It only chooses the language; the manager
        /// itself starts later, on its first use through CheckManager.
        /// </summary>
        public void AutoOpen()
        {
            string lang = string.Empty;

            try
            {
                string fileName = System.IO.Path.GetFileNameWithoutExtension((string)XlCall.Excel(XlCall.xlGetName));
                string customPathPrefix = "MelriNex";
                // StartsWith is case-sensitive here, so a file name whose prefix differs in case
                // falls back to the stored language setting.
                if (fileName.StartsWith(customPathPrefix))
                {
                    lang = fileName.Substring(customPathPrefix.Length);
                }
            }
            catch (Exception)
            {

            }

            // The language comes from the XLL file name after the prefix. For example,
            // "MelriNexDE" gives "DE". Without a suffix, or on any error, the stored
            // setting is used.
            MelriNex.language = string.IsNullOrEmpty(lang) ? TzTypesSettings.Language : lang;
        }

        /// <summary>
        /// Excel-DNA calls this when the add-in unloads. Nothing is done here.
        /// </summary>
        public void AutoClose()
        {
        }

        #endregion

        #region Refresh sheets

        /// <summary>
        /// Locks nest. Only the outermost LockRefresh turns off screen updating and events, and
        /// only the matching final UnlockRefresh turns them back on. Every lock must therefore be
        /// paired with an unlock in a finally block.
        /// </summary>
        internal static void LockRefresh()
        {
            if (lockerRefresh.Unlocked)
            {
                // Turning events off also stops worksheet event handlers from running while the
                // builders write many cells.
                app.ScreenUpdating = false;
                app.EnableEvents = false;
            }
            lockerRefresh.Lock();
        }

        internal static void UnlockRefresh()
        {
            lockerRefresh.Unlock();
            if (lockerRefresh.Unlocked)
            {
                app.ScreenUpdating = true;
                app.EnableEvents = true;
            }
        }

        /// <summary>
        /// Pattern shared by the sheet builders below. CheckManager(true, true) makes sure the
        /// Settings sheet exists, and the data is loaded before locking, so a load error returns
        /// without touching any sheet. The sheet is then cleared or created, headers go on row 1,
        /// and there is one row per item from row 2.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("Countries")]
        public static void TopalGetCountries()
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            TzCommandError error = Manager.LoadCountries();
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
                return;
            }
            MelriNex.LockRefresh();
            try
            {
                // This literal must equal the SheetFunction name. Otherwise TopalRefreshSheets
                // would look for a sheet this method never creates and would never rebuild it.
                Worksheet sheet = GetExcelSheet("Countries");
                if (sheet == null)
                {
                    return;
                }

                int ri = 1, ci = 1;
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(6401, "Code"), 6);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(6402, "Name"), 40);

                foreach (Country country in Manager.Countries)
                {
                    // FillRow writes cell by cell, with several COM calls per cell. The larger
                    // tables (transactions and COA values) collect their rows with CacheRow and
                    // write them with DisplayCache instead.
                    FillRow(sheet, ++ri, new object[] { country.Code, country.Name });
                }
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }


        /// <summary>
        /// Same pattern as the countries sheet. String values are forced to text by
        /// FillRowFromCell, while numeric values such as Rate and Unit are written unchanged and
        /// stay numbers.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("Currencies")]
        public static void TopalGetCurrencies()
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            TzCommandError error = Manager.LoadCurrencies();
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
                return;
            }
            MelriNex.LockRefresh();
            try
            {
                Worksheet sheet = GetExcelSheet("Currencies");
                if (sheet == null)
                {
                    return;
                }

                int ri = 1, ci = 1; ;
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(6700, "Code"), 6);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(6401, "Name"), 40);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(6704, "Rate"), 10);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(6703, "Unit"), 10);

                foreach (Currency curr in Manager.Currencies)
                {
                    FillRow(sheet, ++ri, new object[] { curr.IsoCode, curr.Name, curr.Rate, curr.Unit });
                }
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }

        /// <summary>
        /// Same pattern, with a two-column code and name table.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("Languages")]
        public static void TopalGetLanguages()
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            TzCommandError error = Manager.LoadLanguages();
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
                return;
            }
            MelriNex.LockRefresh();
            try
            {
                Worksheet sheet = GetExcelSheet("Languages");
                if (sheet == null)
                {
                    return;
                }

                int ri = 1, ci = 1; ;
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(7000, "Code"), 6);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(7001, "Name"), 40);

                foreach (Language lang in Manager.Languages)
                {
                    FillRow(sheet, ++ri, new object[] { lang.Code, lang.Name });
                }
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }

        /// <summary>
        /// Same pattern, with six bank columns from Code to Swift.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("Banks")]
        public static void TopalGetBanks()
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            TzCommandError error = Manager.LoadBanks();
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
                return;
            }
            MelriNex.LockRefresh();
            try
            {
                Worksheet sheet = GetExcelSheet("Banks");
                if (sheet == null)
                {
                    return;
                }

                int ri = 1, ci = 1;
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(7300, "Code"), 10);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(7301, "Name"), 30);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(7302, "Address"), 30);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(7304, "City"), 30);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(7305, "BankPC"), 30);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(7306, "Swift"), 30);

                foreach (Bank bank in Manager.Banks)
                {
                    FillRow(sheet, ++ri, new object[] { bank.Code, bank.Name, bank.Address, bank.City, bank.BankPC, bank.Swift });
                }
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }

        /// <summary>
        /// Same pattern. Any code values that arrive as strings are kept as text, so codes with
        /// leading zeros keep them.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("VAT")]
        public static void TopalGetVATs()
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            TzCommandError error = Manager.LoadVATCodes();
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
                return;
            }
            MelriNex.LockRefresh();
            try
            {
                Worksheet sheet = GetExcelSheet("VAT");
                if (sheet == null)
                {
                    return;
                }

                int ri = 1, ci = 1; ;
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(10200, "Code"), 6);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(10206, "Description"), 50);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(10201, "Account Code"), 16);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(10203, "Rate"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(10204, "Quote"), 10);

                foreach (VAT vat in Manager.VATCodes)
                {
                    FillRow(sheet, ++ri, new object[] { vat.Code, vat.Description, vat.AccountCode, vat.Rate, vat.Quote });
                }
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }

        /// <summary>
        /// Only column A holds a value. Columns B to E are formulas that look the account up again
        /// from A, so the sheet stays live and recalculates after TopalRefreshSheets clears the
        /// balance cache.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("Accounts")]
        public static void TopalGetAccounts()
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            TzCommandError error = Manager.LoadAccounts(-1);
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
                return;
            }
            MelriNex.LockRefresh();
            try
            {
                Worksheet sheet = GetExcelSheet("Accounts");
                if (sheet == null)
                {
                    return;
                }

                int ri = 1, ci = 1; ;
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(13941, "Code"), 6);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(13908, "Name"), 40);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(13905, "Balance"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(13915, "Currency"), 10);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(13917, "Balance FC"), 20);

                foreach (Account acc in Manager.Accounts)
                {
                    // For row 2 the cells become A2 = the code, =TopalBaeName(A2),
                    // =TopalBaeBalance(A2), =TopalBaeCurrency(A2) and =TopalBaeBalanceFC(A2).
                    FillRow(sheet, ++ri, new object[] { 
                            acc.Code,
                            string.Format("=TopalBaeName(A{0})", ri, formulaSeparator),
                            string.Format("=TopalBaeBalance(A{0})", ri, formulaSeparator),
                            string.Format("=TopalBaeCurrency(A{0})", ri, formulaSeparator),
                            string.Format("=TopalBaeBalanceFC(A{0})", ri, formulaSeparator),
                    });
                }
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }

        /// <summary>
        /// Unlike the Accounts sheet, this computes every value now and stores it, without
        /// formulas, and writes all rows in one block through DisplayCache.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("COA")]
        public static void TopalGetCOATree()
        {
            try
            {
                if (CheckManager(true, true) != "OK")
                {
                    return;
                }

                // The tree for the current fiscal year is loaded first, and a load error returns
                // before any lock is taken or any sheet is touched.
                TzCommandError error = LoadCOABalance(Manager.FiscalYear.DateFrom, Manager.FiscalYear.DateUntil);
                if (error != TzCommandError.SUCCESS)
                {
                    MessageBox.Show(Manager.GetErrorMessage(error));
                    return;
                }

                MelriNex.LockRefresh();
                try
                {
                    Worksheet sheet = GetExcelSheet("COA");
                    if (sheet == null)
                    {
                        return;
                    }

                    int ri = 1, ci = 1;
                    List<object[]> cache = new List<object[]>();
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(13941, "Code"), 6);
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(13908, "Name"), 40);
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(13905, "Balance"), 20);
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(13915, "Currency"), 10);
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(13917, "Balance FC"), 20);

                    // Only the first COA tree is used.
                    foreach (COATreeView item in Manager.COAs[0].TreeItems)
                    {
                        // Only account items get currency and FC balance. Every other item type
                        // leaves those two cells null.
                        if (item.Type != (int)TzTreeItemType.ACCOUNT)
                        {
                            CacheRow(cache,
                                item.Code,
                                TopalBaeName(item.Code),
                                TopalBaeBalance(item.Code),
                                null,
                                null);
                        }
                        else
                        {
                            CacheRow(cache,
                                item.Code,
                                TopalBaeName(item.Code),
                                TopalBaeBalance(item.Code),
                                TopalBaeCurrency(item.Code),
                                TopalBaeBalanceFC(item.Code));
                        }
                    }

                    DisplayCache(sheet, ri, cache);
                }
                finally
                {
                    MelriNex.UnlockRefresh();
                }
            }
            catch (Exception ex)
            {
                // Errors from any step, including those inside the lock, end up here after the
                // inner finally has unlocked, and are shown with an "Exception:" prefix.
                MessageBox.Show("Exception: " + ex.Message);
               
            }
            
        }

        /// <summary>
        /// The four entry points cover each combination of withFormulas and isBudget, each writing
        /// to its own sheet. TopalRefreshSheets invokes each one that has no parameters and whose
        /// sheet exists.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("COA Data")]
        public static string TopalGetCustomCOAReport()
        {
            return TopalGetCustomCOAReportCore("COA Data", false, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("COA Formulas Data")]
        public static string TopalGetFormulasCustomCOAReport()
        {
            return TopalGetCustomCOAReportCore("COA Formulas Data", true, false);
        }


        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("COA Budget Data")]
        public static string TopalGetCustomCOABudgetReport()
        {
            return TopalGetCustomCOAReportCore("COA Budget Data", false, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("COA Budget Formulas Data")]
        public static string TopalGetFormulasCustomCOABudgetReport()
        {
            return TopalGetCustomCOAReportCore("COA Budget Formulas Data", true, true);
        }

        /// <summary>
        /// GetCellValue takes (row, column), so (4,2) is B4, (4,3) is C4, (6,2) is B6 and (6,3) is
        /// C6. Any of these cells that is empty or not a date falls back to the current fiscal year
        /// bounds.
        /// </summary>
        private static string TopalGetCustomCOAReportCore(string sheetName, bool withFormulas, bool isBudget)
        {
            // Only "#error" is returned here, because CheckManager(true) has already shown the
            // reason in a message box.
            if (CheckManager(true, true) != "OK")
            {
                return "#error";
            }

            // These are starting values only. TryParse sets its out argument to DateTime.MinValue
            // when parsing fails, which is why each failed parse below assigns the fiscal year
            // bound again.
            DateTime fyFrom = manager.FiscalYear.DateFrom;
            DateTime fyUntil = manager.FiscalYear.DateUntil;
            DateTime prevFyFrom = manager.FiscalYear.DateFrom;
            DateTime prevFyUntil = manager.FiscalYear.DateUntil;

            // With autoCreate false a missing Settings sheet yields "Sheet error" instead of a new
            // sheet. CheckManager above runs CheckSheetSettings, which builds the sheet when it is
            // absent.
            Worksheet sheetSettings = GetExcelSheet(strSheetSettings, false);
            if (sheetSettings == null)
            {
                return "Sheet error";
            }
            
            // get_Value returns a DateTime for a date cell and a string for the text produced by
            // TopalGetFiscalYearDateFrom. Both ToString forms parse under the current culture.
            object val = GetCellValue(sheetSettings, 4, 2);
            if (val == null || !DateTime.TryParse(val.ToString(), out fyFrom))
            {
                fyFrom = manager.FiscalYear.DateFrom;
            }
            val = GetCellValue(sheetSettings, 4, 3);
            if (val == null || !DateTime.TryParse(val.ToString(), out fyUntil))
            {
                fyUntil = manager.FiscalYear.DateUntil;
            }

            // The previous range falls back to the current year's bounds, so if B6 or C6 cannot be
            // parsed, that bound becomes equal to the current one.
            val = GetCellValue(sheetSettings, 6, 2);
            if (val == null || !DateTime.TryParse(val.ToString(), out prevFyFrom))
            {
                prevFyFrom = manager.FiscalYear.DateFrom;
            }
            val = GetCellValue(sheetSettings, 6, 3);
            if (val == null || !DateTime.TryParse(val.ToString(), out prevFyUntil))
            {
                prevFyUntil = manager.FiscalYear.DateUntil;
            }

            return TopalGetCustomCOAReportByDates(sheetName, fyFrom, fyUntil, prevFyFrom, prevFyUntil, withFormulas, isBudget);
        }

        /// <summary>
        /// Also a worksheet function that takes explicit ranges. Its SheetFunction entry has
        /// parameters, so TopalRefreshSheets never invokes it directly, only through the four core
        /// wrappers.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("COA Custom Data")]
        public static string TopalGetCustomCOAReportByDates(string sheetName, DateTime dateFrom, DateTime dateUntil, DateTime prevDateFrom, DateTime prevDateUntil, bool withFormulas, bool isBudget)
        {
            // showMessage is false, so every failure from here on comes back as the returned text
            // instead of a message box.
            string resCheck = CheckManager(false, true);
            if (resCheck != "OK")
            {
                return resCheck;
            }

            List<object[]> cache = new List<object[]>();
            // The target sheet is created or cleared, then activated, before the dates are
            // checked. An invalid range therefore still leaves an empty target sheet.
            Worksheet sheet = GetExcelSheet(sheetName);
            if (sheet == null)
            {
                return "Sheet error";
            }

            Worksheet sheetSettings = GetExcelSheet(strSheetSettings, false);
            if (sheetSettings == null)
            {
                return "Sheet error";
            }
            
            // The lock starts only after both sheets have been obtained, so the early returns
            // above do not need an unlock.
            MelriNex.LockRefresh();
            try
            {
                int ri = 1, ci = 1; ;
                sheet.Cells.Clear();
                // The fixed headers fill columns A to K. The account code goes in column F, the
                // sixth, which every generated formula in a row refers to as F followed by the row
                // number.
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301500, "Fiscal Year"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301501, "COA Type"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301502, "Has a Mirror"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301503, "Account Type"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301504, "Active"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301505, "Code"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301506, "Cost Center"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301507, "Name"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301508, "Name 2"), 20);
                if (isBudget)
                {
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301509, "Budget"), 20);
                }
                else
                {
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301510, "Balance"), 20);
                }
                if (isBudget)
                {
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301511, "Budget CF"), 20);
                }
                else
                {
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301512, "Balance CF"), 20);
                }

                // Only the current range is checked with CheckDates. The previous range goes
                // straight to LoadCOABalance.
                resCheck = CheckDates(manager.Client, dateFrom, dateUntil);
                if (resCheck != "OK")
                {
                    return resCheck;
                }

                // Both ranges are loaded before the loop, so IsEmpty and the value-mode lookups
                // can find items for either range.
                TzCommandError error = LoadCOABalance(dateFrom, dateUntil);
                if (error != TzCommandError.SUCCESS)
                {
                    return "#error" + Manager.GetErrorMessage(error);
                }
                error = LoadCOABalance(prevDateFrom, prevDateUntil);
                if (error != TzCommandError.SUCCESS)
                {
                    return "#error" + Manager.GetErrorMessage(error);
                }
                
                // GetDateColumns returns [start, end] pairs. A pair whose start is
                // DateTime.MinValue gets no header here and an empty value in
                // FillFiscalYearMonths.
                List<DateTime[]> fyDates = DateHelper.GetDateColumns(dateFrom, dateUntil);
                List<DateTime[]> prevFyDates = DateHelper.GetDateColumns(prevDateFrom, prevDateUntil);
                // Current-period headers follow column K, one for each pair whose start is not
                // DateTime.MinValue. Each header is "start-end" in short date form.
                foreach (DateTime[] dates in fyDates)
                {
                    if (dates[0] != DateTime.MinValue)
                    {
                        FillColumnCell(sheet, ri, ci++, string.Format("{0}-{1}", dates[0].ToShortDateString(), dates[1].ToShortDateString()), 20);
                    }
                }
                // An empty header cell separates the current block from the previous-year block.
                // Each data row puts string.Empty in the same position.
                FillColumnCell(sheet, ri, ci++, string.Empty, 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301513, "Prev Fiscal Year"), 20);
                if (isBudget)
                {
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301514, "Prev Budget"), 20);
                }
                else
                {
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301515, "Prev Balance"), 20);
                }
                if (isBudget)
                {
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301516, "Prev Budget CF"), 20);
                }
                else
                {
                    FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301517, "Prev Balance CF"), 20);
                }

                foreach (DateTime[] dates in prevFyDates)
                {
                    if (dates[0] != DateTime.MinValue)
                    {
                        FillColumnCell(sheet, ri, ci++, string.Format("{0}-{1}", dates[0].ToShortDateString(), dates[1].ToShortDateString()), 20);
                    }
                }

                // Items judged empty and mirror items get no row.
                foreach (COATreeView item in manager.COAs[0].TreeItems)
                {
                    // IsEmpty runs for every tree item, mirrors included. An error aborts the
                    // whole report. In formula mode the rows already written stay on the sheet,
                    // while in value mode nothing has been written yet, because the rows are only
                    // cached.
                    bool empty = IsEmpty(item.Code, dateFrom, dateUntil, prevDateFrom, prevDateUntil, out resCheck);
                    if (resCheck != "OK")
                    {
                        return "#error: " + resCheck;
                    }

                    if (!empty && item.Type != (int)TzTreeItemType.MIRROR)
                    {
                        // ri moves on only for rows that are actually written, so each formula
                        // refers to the F cell of its own row.
                        ri++;
                        string code = item.Code;
                        // In formula mode each cell refers to Settings and to the account code in
                        // column F of the same row, so the sheet recalculates by itself. In value
                        // mode everything is computed once, right here.
                        object fyName = withFormulas ? "=Settings!B3" : GetCellValue(sheetSettings, 3, 2);
                        // In formula mode a formula text is stored and Excel evaluates it later.
                        // In value mode the function is called now, and its value or error text is
                        // stored.
                        object coaTypeCode = withFormulas ? string.Format("=TopalBaeCOATypeCode(F{0})", ri, formulaSeparator) : TopalBaeCOATypeCode(code);
                        object coaMirror = withFormulas ? string.Format("=TopalBaeCOAHasMirror(F{0})", ri, formulaSeparator) : TopalBaeCOAHasMirror(code);
                        object accTypeCode = string.Empty;
                        object isActive = string.Empty;
                        object accCode = string.Empty;
                        object accName = withFormulas ? string.Format("=TopalBaeName(F{0})", ri, formulaSeparator) : TopalBaeName(code);
                        object accName2 = withFormulas ? string.Format("=TopalBaeName2(F{0})", ri, formulaSeparator) : TopalBaeName2(code);
                        object accBal = 0;
                        object accBalCF = 0;
                        object prevAccBal = 0;
                        object prevAccBalCF = 0;
                        if (isBudget)
                        {
                            // Example in formula mode for row 7 with a comma separator:
                            // =TopalBaeBudgetByDates(F7,Settings!B4,Settings!C4). The B4 and C4
                            // references make the cell follow later edits of the Settings dates,
                            // while value mode keeps the dates that were passed in.
                            accBal = withFormulas ? string.Format("=TopalBaeBudgetByDates(F{0}{1}Settings!B4{1}Settings!C4)", ri, formulaSeparator) : TopalBaeBudgetByDates(code, dateFrom, dateUntil); ;
                            accBalCF = withFormulas ? string.Format("=TopalBaeBudgetCFByDates(F{0}{1}Settings!B4{1}Settings!C4)", ri, formulaSeparator) : TopalBaeBudgetCFByDates(code, dateFrom, dateUntil);
                            prevAccBal = withFormulas ? string.Format("=TopalBaeBudgetByDates(F{0}{1}Settings!B6{1}Settings!C6)", ri, formulaSeparator) : TopalBaeBudgetByDates(code, prevDateFrom, prevDateUntil);
                            prevAccBalCF = withFormulas ? string.Format("=TopalBaeBudgetCFByDates(F{0}{1}Settings!B6{1}Settings!C6)", ri, formulaSeparator) : TopalBaeBudgetCFByDates(code, prevDateFrom, prevDateUntil);
                        }
                        else
                        {
                            accBal = withFormulas ? string.Format("=TopalBaeBalanceByDates(F{0}{1}Settings!B4{1}Settings!C4)", ri, formulaSeparator) : TopalBaeBalanceByDates(code, dateFrom, dateUntil);
                            accBalCF = withFormulas ? string.Format("=TopalBaeBalanceCFByDates(F{0}{1}Settings!B4{1}Settings!C4)", ri, formulaSeparator) : TopalBaeBalanceCFByDates(code, dateFrom, dateUntil);
                            // Previous-year figures use Settings row 6 in formula mode and the
                            // prev arguments in value mode. When the report starts from
                            // TopalGetCustomCOAReportCore, both come from the same cells.
                            prevAccBal = withFormulas ? string.Format("=TopalBaeBalanceByDates(F{0}{1}Settings!B6{1}Settings!C6)", ri, formulaSeparator) : TopalBaeBalanceByDates(code, prevDateFrom, prevDateUntil);
                            prevAccBalCF = withFormulas ? string.Format("=TopalBaeBalanceCFByDates(F{0}{1}Settings!B6{1}Settings!C6)", ri, formulaSeparator) : TopalBaeBalanceCFByDates(code, prevDateFrom, prevDateUntil);
                        }


                        // In value mode B5 must hold a value. A null cell makes ToString throw,
                        // and the catch turns that into an "#error:" result.
                        object prevFyName = withFormulas ? "=Settings!B5" : GetCellValue(sheetSettings, 5, 2).ToString();
                        // Groups and other item types keep the defaults set above: an empty
                        // account type and an empty active cell.
                        switch (item.Type)
                        {
                            case (int)TzTreeItemType.ACCOUNT:
                                accTypeCode = withFormulas ? string.Format("=TopalBaeAccountTypeCode(F{0})", ri, formulaSeparator) : TopalBaeAccountTypeCode(code);
                                isActive = withFormulas ? string.Format("=TopalBaeActive(F{0})", ri, formulaSeparator) : TopalBaeActive(code);
                                break;
                            case (int)TzTreeItemType.MIRROR:

                                accTypeCode = withFormulas ? string.Format("=TopalBaeMirrorAccountTypeCode(F{0})", ri, formulaSeparator) : TopalBaeMirrorAccountTypeCode(code);
                                coaTypeCode = withFormulas ? string.Format("=TopalBaeMirrorCOATypeCode(F{0})", ri, formulaSeparator) : TopalBaeMirrorCOATypeCode(code);
                                accName = withFormulas ? string.Format("=TopalBaeMirrorName(F{0})", ri, formulaSeparator) : TopalBaeMirrorName(code);
                                accName2 = withFormulas ? string.Format("=TopalBaeMirrorName2(F{0})", ri, formulaSeparator) : TopalBaeMirrorName2(code);
                                if (isBudget)
                                {
                                    accBal = withFormulas ? string.Format("=TopalBaeMirrorBudgetByDates(F{0}{1}Settings!B4{1}Settings!C4)", ri, formulaSeparator) : TopalBaeMirrorBudgetByDates(code, dateFrom, dateUntil);
                                    accBalCF = withFormulas ? string.Format("=TopalBaeMirrorBudgetCFByDates(F{0}{1}Settings!B4{1}Settings!C4)", ri, formulaSeparator) : TopalBaeMirrorBudgetCFByDates(code, dateFrom, dateUntil);
                                    prevAccBal = withFormulas ? string.Format("=TopalBaeMirrorBudgetByDates(F{0}{1}Settings!B6{1}Settings!C6)", ri, formulaSeparator) : TopalBaeMirrorBudgetByDates(code, prevDateFrom, prevDateUntil);
                                    prevAccBalCF = withFormulas ? string.Format("=TopalBaeMirrorBudgetByDates(F{0}{1}Settings!B6{1}Settings!C6)", ri, formulaSeparator) : TopalBaeMirrorBudgetByDates(code, prevDateFrom, prevDateUntil);
                                }
                                else
                                {
                                    accBal = withFormulas ? string.Format("=TopalBaeMirrorBalanceByDates(F{0}{1}Settings!B4{1}Settings!C4)", ri, formulaSeparator) : TopalBaeMirrorBalanceByDates(code, dateFrom, dateUntil);                                    
                                    accBalCF = withFormulas ? string.Format("=TopalBaeMirrorBalanceCFByDates(F{0}{1}Settings!B4{1}Settings!C4)", ri, formulaSeparator) : TopalBaeMirrorBalanceCFByDates(code, dateFrom, dateUntil);
                                    prevAccBal = withFormulas ? string.Format("=TopalBaeMirrorBalanceByDates(F{0}{1}Settings!B6{1}Settings!C6)", ri, formulaSeparator) : TopalBaeMirrorBalanceByDates(code, prevDateFrom, prevDateUntil);
                                    prevAccBalCF = withFormulas ? string.Format("=TopalBaeMirrorBalanceByDates(F{0}{1}Settings!B6{1}Settings!C6)", ri, formulaSeparator) : TopalBaeMirrorBalanceByDates(code, prevDateFrom, prevDateUntil);
                                }
                                isActive = withFormulas ? string.Format("=TopalBaeActive(F{0})", ri, formulaSeparator) : TopalBaeActive(code);
                                break;
                        }
                        // objs now holds columns A to K in header order. Column G is written as an
                        // empty string.
                        List<object> objs = new List<object>(
                            new object[] { 
                                fyName,
                                coaTypeCode,
                                coaMirror,
                                accTypeCode,
                                isActive,
                                item.Code,
                                "",
                                accName,
                                accName2,
                                accBal,
                                accBalCF });

                        // Appends one entry for each pair in fyDates, in the same order as the
                        // headers, so the period values follow column K.
                        FillFiscalYearMonths(item, fyDates, objs, ri, dateFrom, dateUntil, withFormulas, isBudget);

                        // Adds the separator column, the previous year's name and its two
                        // balances, and then the previous-year period columns.
                        objs.AddRange(new object[] { string.Empty, prevFyName, prevAccBal, prevAccBalCF });
                        FillFiscalYearMonths(item, prevFyDates, objs, ri, prevDateFrom, prevDateUntil, withFormulas, isBudget);
                        
                        if (withFormulas)
                        {
                            // Formula rows are written cell by cell as they are produced. Value
                            // rows are collected and written in one block by DisplayCache.
                            FillRow(sheet, ri, Color.Empty, objs.ToArray());
                        }
                        else
                        {
                            // Every cached row has the same length: 11 fixed cells, plus one for
                            // each current pair, plus 4, plus one for each previous pair.
                            // DisplayCache relies on this, because it takes the array width from
                            // the first row.
                            CacheRow(cache, objs.ToArray());
                        }
                    }
                }

                if (!withFormulas)
                {
                    DisplayCache(sheet, ri, cache);
                }
            }
            catch (Exception ex)
            {
                // Errors become the function's result text, and the finally block still releases
                // the lock.
                return "#error: " + ex.Message;
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }

            return "OK";
        }

        /// <summary>
        /// This returns true only for an inactive account whose balance is zero and which has no
        /// postings in both the current and the previous range. Group items are never empty. A code
        /// that is missing from either range sets an error message and returns false.
        /// </summary>
        private static bool IsEmpty(string code, DateTime dateFrom, DateTime dateUntil, DateTime prevdateFrom, DateTime prevDateUntil, out string msg)
        {
            // CheckManager is called once for each tree item, because the report calls this method
            // for every item.
            msg = MelriNex.CheckManager(false);
            if (msg != "OK")
            {
                return false;
            }

            try
            {
                // This uses the manager's own FindCOAItem with a date range and no client id, not
                // this class's private FindCOAItem, which always uses the client's fiscal year.
                COATreeView item = Manager.FindCOAItem(code, dateFrom, dateUntil);
                COATreeView prevItem = Manager.FindCOAItem(code, prevdateFrom, prevDateUntil);
                if (item == null || prevItem == null)
                {
                    msg = "#error: Please enter valid Code";
                    return false;
                }

                if (item.Account != null)
                {
                    // Example: an inactive account with a zero balance and 0 postings in the
                    // current range but 3 postings in the previous range is not empty, so it keeps
                    // its row.
                    return item.Account.IsInactiv &&
                        item.Account.Balance == decimal.Zero &&
                        item.Account.PostingsCount == 0 &&
                        prevItem.Account.Balance == decimal.Zero &&
                        prevItem.Account.PostingsCount == 0;
                }

                return false;

            }
            catch (Exception ex)
            {
                msg = "#error: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Each period column holds a cumulative figure up to the period end, minus the cumulative
        /// figure up to the day before the period starts. For example, with monthly columns the
        /// February cell is Bal(dateFrom..28 Feb) - Bal(dateFrom..31 Jan). The first real column
        /// instead subtracts the carried-forward (CF) figure over the whole range. A lookup that
        /// returns an error string makes decimal.Parse throw, so the cell becomes null.
        /// </summary>
        private static void FillFiscalYearMonths(COATreeView item, List<DateTime[]> dates, List<object> values, int rowIndex, DateTime dateFrom, DateTime dateUntil, bool withFormulas, bool isBudget)
        {
            bool first = true;
            foreach (DateTime[] dt in dates)
            {
                if (dt[0] == DateTime.MinValue)
                {
                    values.Add(string.Empty);
                    continue;
                }

                // Mirror and non-mirror items use the same arithmetic. Only the function names
                // differ, with the Mirror forms used for mirror items.
                if (item.Type == (int)TzTreeItemType.MIRROR)
                {
                    if (!first)
                    {
                        if (withFormulas)
                        {
                            if (isBudget)
                            {
                                values.Add(string.Format("=TopalBaeMirrorBudgetByDates(F{0}{1}\"{2}\"{1}\"{3}\")-TopalBaeMirrorBudgetByDates(F{0}{1}\"{2}\"{1}\"{4}\")", rowIndex, formulaSeparator, dateFrom.ToShortDateString(), dt[1].ToShortDateString(), dt[0].AddDays(-1).ToShortDateString()));
                            }
                            else
                            {
                                values.Add(string.Format("=TopalBaeMirrorBalanceByDates(F{0}{1}\"{2}\"{1}\"{3}\")-TopalBaeMirrorBalanceByDates(F{0}{1}\"{2}\"{1}\"{4}\")", rowIndex, formulaSeparator, dateFrom.ToShortDateString(), dt[1].ToShortDateString(), dt[0].AddDays(-1).ToShortDateString()));
                            }
                        }
                        else
                        {
                            try
                            {
                                if (isBudget)
                                {
                                    // decimal.Parse reads the text of the returned decimal under
                                    // the current culture, the same culture ToString used to
                                    // produce it, so a numeric result round-trips exactly.
                                    values.Add(decimal.Parse(TopalBaeMirrorBudgetByDates(item.Code, dateFrom, dt[1]).ToString()) - decimal.Parse(TopalBaeMirrorBudgetByDates(item.Code, dateFrom, dt[0].AddDays(-1)).ToString()));
                                }
                                else
                                {
                                    values.Add(decimal.Parse(TopalBaeMirrorBalanceByDates(item.Code, dateFrom, dt[1]).ToString()) - decimal.Parse(TopalBaeMirrorBalanceByDates(item.Code, dateFrom, dt[0].AddDays(-1)).ToString()));
                                }
                            }
                            catch
                            {
                                values.Add(null);
                            }
                        }
                    }
                    else
                    {
                        if (withFormulas)
                        {
                            if (isBudget)
                            {
                                values.Add(string.Format("=TopalBaeMirrorBudgetByDates(F{0}{1}\"{2}\"{1}\"{3}\")-TopalBaeMirrorBudgetCFByDates(F{0}{1}\"{2}\"{1}\"{4}\")", rowIndex, formulaSeparator, dateFrom.ToShortDateString(), dt[1].ToShortDateString(), dateUntil.ToShortDateString()));
                            }
                            else
                            {
                                values.Add(string.Format("=TopalBaeMirrorBalanceByDates(F{0}{1}\"{2}\"{1}\"{3}\")-TopalBaeMirrorBalanceCFByDates(F{0}{1}\"{2}\"{1}\"{4}\")", rowIndex, formulaSeparator, dateFrom.ToShortDateString(), dt[1].ToShortDateString(), dateUntil.ToShortDateString()));
                            }
                        }
                        else
                        {
                            try
                            {
                                if (isBudget)
                                {
                                    values.Add(decimal.Parse(TopalBaeMirrorBudgetByDates(item.Code, dateFrom, dt[1]).ToString()) - decimal.Parse(TopalBaeMirrorBudgetCFByDates(item.Code, dateFrom, dateUntil).ToString()));
                                }
                                else
                                {
                                    values.Add(decimal.Parse(TopalBaeMirrorBalanceByDates(item.Code, dateFrom, dt[1]).ToString()) - decimal.Parse(TopalBaeMirrorBalanceCFByDates(item.Code, dateFrom, dateUntil).ToString()));
                                }
                            }
                            catch
                            {
                                values.Add(null);
                            }
                        }
                    }
                }
                else
                {
                    if (!first)
                    {
                        if (withFormulas)
                        {
                            if (isBudget)
                            {
                                values.Add(string.Format("=TopalBaeBudgetByDates(F{0}{1}\"{2}\"{1}\"{3}\")-TopalBaeBudgetByDates(F{0}{1}\"{2}\"{1}\"{4}\")", rowIndex, formulaSeparator, dateFrom.ToShortDateString(), dt[1].ToShortDateString(), dt[0].AddDays(-1).ToShortDateString()));
                            }
                            else
                            {
                                values.Add(string.Format("=TopalBaeBalanceByDates(F{0}{1}\"{2}\"{1}\"{3}\")-TopalBaeBalanceByDates(F{0}{1}\"{2}\"{1}\"{4}\")", rowIndex, formulaSeparator, dateFrom.ToShortDateString(), dt[1].ToShortDateString(), dt[0].AddDays(-1).ToShortDateString()));
                            }
                        }
                        else
                        {
                            try
                            {
                                if (isBudget)
                                {
                                    values.Add(decimal.Parse(TopalBaeBudgetByDates(item.Code, dateFrom, dt[1]).ToString()) - decimal.Parse(TopalBaeBudgetByDates(item.Code, dateFrom, dt[0].AddDays(-1)).ToString()));
                                }
                                else
                                {
                                    values.Add(decimal.Parse(TopalBaeBalanceByDates(item.Code, dateFrom, dt[1]).ToString()) - decimal.Parse(TopalBaeBalanceByDates(item.Code, dateFrom, dt[0].AddDays(-1)).ToString()));
                                }
                            }
                            catch
                            {
                                values.Add(null);
                            }
                        }
                    }
                    else
                    {
                        // Worked example for monthly columns starting at dateFrom: January gives
                        // Bal(dateFrom to 31 Jan) minus BalCF(dateFrom to dateUntil). If those are
                        // 500 and 100, the January cell shows 400. February then gives
                        // Bal(dateFrom to end of February) minus Bal(dateFrom to 31 Jan).
                        if (withFormulas)
                        {
                            if (isBudget)
                            {
                                values.Add(string.Format("=TopalBaeBudgetByDates(F{0}{1}\"{2}\"{1}\"{3}\")-TopalBaeBudgetCFByDates(F{0}{1}\"{2}\"{1}\"{4}\")", rowIndex, formulaSeparator, dateFrom.ToShortDateString(), dt[1].ToShortDateString(), dateUntil.ToShortDateString()));
                            }
                            else
                            {
                                values.Add(string.Format("=TopalBaeBalanceByDates(F{0}{1}\"{2}\"{1}\"{3}\")-TopalBaeBalanceCFByDates(F{0}{1}\"{2}\"{1}\"{4}\")", rowIndex, formulaSeparator, dateFrom.ToShortDateString(), dt[1].ToShortDateString(), dateUntil.ToShortDateString()));
                            }
                        }
                        else
                        {
                            try
                            {
                                if (isBudget)
                                {
                                    values.Add(decimal.Parse(TopalBaeBudgetByDates(item.Code, dateFrom, dt[1]).ToString()) - decimal.Parse(TopalBaeBudgetCFByDates(item.Code, dateFrom, dateUntil).ToString()));
                                }
                                else
                                {
                                    values.Add(decimal.Parse(TopalBaeBalanceByDates(item.Code, dateFrom, dt[1]).ToString()) - decimal.Parse(TopalBaeBalanceCFByDates(item.Code, dateFrom, dateUntil).ToString()));
                                }
                            }
                            catch
                            {
                                values.Add(null);
                            }
                        }
                    }
                }

                // Placeholder columns skip this line through the continue above, so first stays
                // true until the first real period column has been written.
                first = false;
            }
        }

        /// <summary>
        /// Writes two lookup tables for the numeric codes the COA reports show: every
        /// TzAccountTypeEnum value, then every TzTreeItemType value. No data is loaded from the
        /// manager here.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("COA Legend")]
        public static void TopalCOALegend()
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            MelriNex.LockRefresh();
            try
            {
                Worksheet sheet = GetExcelSheet("COA Legend");
                if (sheet == null)
                {
                    return;
                }

                int ri = 1, ci = 1;
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301518, "Account Type"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301519, "Account Type Name"), 40);

                // SortedSet orders the enum values by their underlying number and drops names that
                // share a value, so each number appears once.
                foreach (TzAccountTypeEnum at in new SortedSet<TzAccountTypeEnum>((TzAccountTypeEnum[])Enum.GetValues(typeof(TzAccountTypeEnum))))
                {
                    FillRow(sheet, ++ri, new object[] { (int)at, TzLocalization.GetEnumText(at) });
                }

                // After the first table ri is its last row, so the next header lands on ri + 3,
                // leaving two empty rows between the tables.
                ri += 3;
                ci = 1;
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301520, "COA Item Type"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(301521, "COA Item Type Name"), 40);

                foreach (TzTreeItemType tit in new SortedSet<TzTreeItemType>((TzTreeItemType[])Enum.GetValues(typeof(TzTreeItemType))))
                {
                    FillRow(sheet, ++ri, new object[] { (int)tit, TzLocalization.GetEnumText(tit) });
                }
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }

        /// <summary>
        /// Worksheet function that only loads the COA tree for the given range through
        /// LoadCOABalance and returns "OK" or an error text. It writes nothing to any sheet.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalCacheMonthlyBalances(DateTime dateFrom, DateTime dateUntil)
        {
            if (CheckManager(true, true) != "OK")
            {
                return "#error";
            }

            MelriNex.LockRefresh();
            try
            {
                string resCheck = CheckDates(manager.Client, dateFrom, dateUntil);
                if (resCheck != "OK")
                {
                    return resCheck;
                }

                // A load error shows a message box and also returns "#error", so both the user and
                // the cell see the failure.
                TzCommandError error = LoadCOABalance(dateFrom, dateUntil);
                if (error != TzCommandError.SUCCESS)
                {
                    MessageBox.Show(Manager.GetErrorMessage(error));
                    return "#error";
                }
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }

            return "OK";
        }

        /// <summary>
        /// Same pattern as the other list builders, with eight party columns.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("Parties")]
        public static void TopalGetParties()
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            TzCommandError error = Manager.LoadParties();
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
                return;
            }
            MelriNex.LockRefresh();
            try
            {
                Worksheet sheet = GetExcelSheet("Parties");
                if (sheet == null)
                {
                    return;
                }

                int ri = 1, ci = 1; ;
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(26800, "Party#"), 10);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(26801, "Short Name"), 30);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(26802, "Name"), 30);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(26808, "Country Code"), 16);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(26809, "Zip"), 30);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(26810, "City"), 30);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(26811, "Address1"), 30);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(26812, "Address2"), 30);

                foreach (Party party in Manager.Parties)
                {
                    FillRow(sheet, ++ri, new object[] { 
                            party.PartyNum,
                            party.ShortName,
                            party.Name,
                            party.CountryCode,
                            party.Zip,
                            party.City,
                            party.Address1,
                            party.Address2
                    });
                }
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }



        /// <summary>
        /// The four wrappers share TopalGetInvoices and use the fiscal year end as the value date.
        /// The sheet name built there must match these SheetFunction names, so that
        /// TopalRefreshSheets rebuilds the same sheet.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("Receivables Open Invoices")]
        public static void TopalGetOpenReceivables()
        {
            // Manager.FiscalYear is read before TopalGetInvoices runs CheckManager, so this line
            // may start the manager thread before any Excel binding or login check.
            TopalGetInvoices(true, true, Manager.FiscalYear.DateUntil);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("Receivables Invoices")]
        public static void TopalGetAllReceivables()
        {
            TopalGetInvoices(false, true, Manager.FiscalYear.DateUntil);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("Payables Open Invoices")]
        public static void TopalGetOpenPayables()
        {
            TopalGetInvoices(true, false, Manager.FiscalYear.DateUntil);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("Payables Invoices")]
        public static void TopalGetAllPayables()
        {
            TopalGetInvoices(false, false, Manager.FiscalYear.DateUntil);
        }

        /// <summary>
        /// Parameterised general form. It has no SheetFunction attribute, so TopalRefreshSheets
        /// rebuilds invoice sheets only through the four wrappers above.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static void TopalGetInvoices(bool isOpen, bool isDebtor, DateTime valueDate)
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            TzCommandError error = Manager.LoadInvoicesByValueDate(valueDate, isDebtor, isOpen);
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
                return;
            }
            MelriNex.LockRefresh();
            try
            {
                // Example: isDebtor false and isOpen false give "Payables Invoices", and isDebtor
                // true and isOpen true give "Receivables Open Invoices".
                Worksheet sheet = GetExcelSheet((isDebtor ? "Receivables" : "Payables") + (isOpen ? " Open" : "") + " Invoices");
                if (sheet == null)
                {
                    return;
                }

                int ri = 1, ci = 1; ;
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(46500, "Invoice#"), 12);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(46515, "Free Invoice#"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(46502, "Party#"), 12);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(46574, "Party Name"), 30);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(46503, "Invoice Date"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(46509, "Total Amount"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(46510, "Total Amount FC"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(46511, "Balance"), 20);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(46512, "Balance FC"), 20);

                foreach (Invoice invoice in Manager.Invoices)
                {

                    FillRow(sheet, ++ri, new object[] { 
                            invoice.InvoiceNum, 
                            invoice.FreeInvoiceNum, 
                            invoice.PartyNum, 
                            invoice.PartyName, 
                            invoice.InvoiceDate, 
                            invoice.TotalAmount, 
                            invoice.TotalAmountFC,
                            invoice.Balance, 
                            invoice.BalanceFC  
                    });
                }
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }

        /// <summary>
        /// Writes one row per posting, each repeating the three document columns, then writes all
        /// rows in one block and adds an AutoFilter on the header row.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("Transactions")]
        public static void TopalGetTransactions()
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            TzCommandError error = Manager.LoadTransactions();
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
                return;
            }
            MelriNex.LockRefresh();
            try
            {
                Worksheet sheet = GetExcelSheet("Transactions");
                if (sheet == null)
                {
                    return;
                }

                int ri = 1, ci = 1; ;
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(34602, "Doc Date"), 10);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(34600, "Doc Type"), 10);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(34601, "Doc#"), 10);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(34605, "Text"), 50);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(34603, "Acc. Code"), 12);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(34606, "Debit"), 12);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(34607, "Credit"), 12);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(34611, "Currency"), 15);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(34612, "FC Amount"), 12);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(34613, "Exch.Rate"), 15);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(34608, "VAT Amount"), 12);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(258004, "VAT FCAmount"), 15);
                FillColumnCell(sheet, ri, ci++, TzLocalization.CreateText(34609, "VAT Code"), 12);

                List<object[]> cache = new List<object[]>();

                foreach (Transaction tran in Manager.Transactions)
                {
                    List<object> values = new List<object>();
                    values.AddRange(new object[]
                        {                             
                            tran.DocDate, 
                            tran.DocType, 
                            tran.DocNum 
                        });
                    
                    // A transaction with no postings still gets one row: three document cells plus
                    // ten nulls, matching the thirteen headers.
                    if (tran.Postings.Count == 0)
                    {
                        ri++;
                        values.AddRange(new object[10]);
                        CacheRow(cache, values.ToArray());
                        continue;
                    }
                    Color color = Color.LightGray;
                    bool subrow = false;
                    foreach (Posting posting in tran.Postings)
                    {
                        ri++;
                        // The first posting extends the list that already holds the document
                        // columns. Later postings start a new list, so every row repeats date,
                        // type and number.
                        if (subrow)
                        {
                            values = new List<object>();
                            values.AddRange(new object[]
                            {                             
                                tran.DocDate, 
                                tran.DocType, 
                                tran.DocNum 
                            });
                        }

                        // Debit and credit are split by IsDebit. A zero VAT amount is shown blank.
                        // An exchange rate of exactly 1 counts as domestic, so the FC amount and
                        // the VAT FC amount are blanked.
                        object debit = posting.IsDebit ? (object)posting.Amount : null;
                        object credit = posting.IsDebit ? null : (object)posting.Amount;
                        object vatAmount = posting.VatAmount == decimal.Zero ? null : (object)posting.VatAmount;
                        object vatFcAmount = posting.VatFcAmount == decimal.Zero ? null : (object)posting.VatFcAmount;
                        object exchRate = posting.ExchangeRate == decimal.One ? null : (object)posting.ExchangeRate;
                        object fcAmount = exchRate == null ? null : (object)posting.FcAmount;
                        if (exchRate == null)
                        {
                            vatFcAmount = null;
                        }

                        // These ten posting cells complete the thirteen columns. Account, currency
                        // and VAT code come from the posting indexer with TzPostingFrnFilter keys,
                        // read through StringValue.
                        values.AddRange(new object[]
                        {
                            posting.Text,
                            posting[TzPostingFrnFilter.AccFrnFilter].StringValue,
                            debit,                            
                            credit,
                            posting[TzPostingFrnFilter.CurrFrnFilter].StringValue,
                            fcAmount,
                            exchRate,
                            vatAmount,
                            vatFcAmount,
                            posting[TzPostingFrnFilter.VatFrnFilter].StringValue
                        });

                        CacheRow(cache, values.ToArray());
                        color = Color.Empty;
                        subrow = true;
                    }
                }

                // DisplayCache takes each column's format from the first cached row. If the first
                // transaction has no postings, its nulls make columns D to M text-formatted for
                // every row.
                DisplayCache(sheet, ri, cache);
                // Applied after the data is written, so the filter covers the rows just filled.
                AutoFilter(sheet);
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }

        /// <summary>
        /// Builds a two-sided list. The posting with index 1 gives a header row, and each later
        /// posting gives a row that pairs its own account with the index-1 account on the other
        /// side. Three total rows with formulas follow the data.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        [SheetFunction("SimplifiedTransactions")]
        public static void TopalGetSimplifiedTransactions()
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            TzCommandError error = Manager.LoadTransactions();
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
                return;
            }
            MelriNex.LockRefresh();
            try
            {
                Worksheet sheet = GetExcelSheet("SimplifiedTransactions");
                if (sheet == null)
                {
                    return;
                }

                int ri = 1, ci = 1; ;
                decimal netdanniiS = default(decimal);
                decimal netdanniiES = default(decimal);
                // The headers are fixed literal texts, not localized ones. The headers of columns
                // L and M equal the two VAT code strings that are compared below.
                FillColumnCell(sheet, ri, ci++, "Дата", 10);
                FillColumnCell(sheet, ri, ci++, "Док. №", 10);
                FillColumnCell(sheet, ri, ci++, "Ном. в выписке", 20);
                FillColumnCell(sheet, ri, ci++, "Текст", 50);
                FillColumnCell(sheet, ri, ci++, "Дебет", 12);
                FillColumnCell(sheet, ri, ci++, "Кредит", 12);
                FillColumnCell(sheet, ri, ci++, "Сумма", 12);
                FillColumnCell(sheet, ri, ci++, "Валюта", 15);
                FillColumnCell(sheet, ri, ci++, "Сумма валюта", 12);
                FillColumnCell(sheet, ri, ci++, "Курс", 15);
                FillColumnCell(sheet, ri, ci++, "Налог", 12);
                FillColumnCell(sheet, ri, ci++, "ВД", 12);
                FillColumnCell(sheet, ri, ci++, "ВР", 12);

                List<object[]> cache = new List<object[]>();

                foreach (Transaction tran in Manager.Transactions)
                {
                    List<object> values = new List<object>();

                    if (tran.Postings.Count == 0)
                    {
                        FillRow(sheet, ++ri, values.ToArray());
                        continue;
                    }
                    Color color = Color.LightGray;
                    values = new List<object>();
                    // debit and credit keep their values across the postings of one transaction.
                    // debit holds the index-1 account, and credit holds the latest VAT code text,
                    // which is cleared after each non-index-1 row.
                    object debit = null;
                    object credit = null;
                    foreach (Posting posting in tran.Postings)
                    {
                        ri++;
                        values = new List<object>();
                        // The posting with index 1 supplies the account code that the following
                        // postings of the same transaction use as their counterpart.
                        if (posting.PostingIndex == 1)
                        {
                            debit = posting[TzPostingFrnFilter.AccFrnFilter].StringValue;

                            // The VAT code text is taken only when VatFID is not -1. Otherwise
                            // credit keeps whatever it held before.
                            if (posting.VatFID != -1)
                            {
                                credit = posting[TzPostingFrnFilter.VatFrnFilter].StringValue;
                            }
                            // The header row has thirteen cells: date, number, free code and text,
                            // followed by nine nulls for E to M.
                            values.AddRange(
                            new object[] { tran.DocDate, tran.DocNum, posting.FreeCode, posting.Text, null, null, null, null, null, null, null, null, null });
                        }
                        else
                        {
                            values.AddRange(
                            new object[] { null, null });
                            object postingDebit = null;
                            object postingCredit = null;
                            // Example: a credit posting on account X in a transaction whose
                            // index-1 account is Y gives Debit Y and Credit X. A debit posting on
                            // X gives Debit X and Credit Y.
                            if (posting.IsDebit == true)
                            {
                                postingDebit = posting[TzPostingFrnFilter.AccFrnFilter].StringValue;
                                postingCredit = debit;
                            }
                            else
                            {
                                postingCredit = posting[TzPostingFrnFilter.AccFrnFilter].StringValue;
                                postingDebit = debit;
                            }
                            object amount = posting.Amount;
                            object currency = posting[TzPostingFrnFilter.CurrFrnFilter].StringValue;
                            // As in TopalGetTransactions, an exchange rate of exactly 1 leaves the
                            // rate and FC amount blank.
                            object exchRate = posting.ExchangeRate == decimal.One ? null : (object)posting.ExchangeRate;
                            object amountfc = posting.ExchangeRate == decimal.One ? null : (object)posting.FcAmount;
                            if (posting.VatFID != -1)
                            {
                                credit = posting[TzPostingFrnFilter.VatFrnFilter].StringValue;
                            }

                            object vatD = null;
                            object vatD2 = null;
                            // The VAT code text decides the extra amount column. The code equal to
                            // column M's header fills M, the code equal to column L's header fills
                            // L, and any other code leaves both blank.
                            if (credit != null)
                            {
                                if (credit.ToString() == "ВР")
                                {
                                    vatD2 = posting.Amount;
                                    netdanniiES = netdanniiES + posting.Amount;
                                }
                                if (credit.ToString() == "ВД")
                                {
                                    vatD = posting.Amount;
                                    netdanniiS = netdanniiS + posting.Amount;
                                }
                            }
                            values.AddRange(new object[]{   
                                posting.FreeCode, 
                                posting.Text,
                                postingDebit,
                                postingCredit,
                                amount,
                                currency,
                                amountfc,
                                exchRate,
                                credit,
                                vatD,
                                vatD2
                        });

                            // Clearing credit means a VAT code taken from the index-1 posting
                            // applies only to the first posting after it, unless that posting
                            // brings its own code.
                            credit = null;
                        }
                        CacheRow(cache, values.ToArray());
                    }

                }

                DisplayCache(sheet, ri, cache);
                // ri is the last data row, since each posting incremented it, so the totals start
                // two rows below the data.
                FillRow(sheet, ri + 2, new object[] { null, null, null, null, null, null, null, null, null, null, "Итого:", string.Format("=SUM(L2:L{0})", ri), string.Format("=SUM(M2:M{0})", ri) });
                // Example with data ending on row 10: L12 =SUM(L2:L10) and M12 =SUM(M2:M10), then
                // L13 =L12-M12, and L14 =L13/100*21.
                FillRow(sheet, ri + 3, new object[] { null, null, null, null, null, null, null, null, null, null, "Чистый доход:", string.Format("=L{0}-M{0}", (ri + 2)), null });
                FillRow(sheet, ri + 4, new object[] { null, null, null, null, null, null, null, null, null, null, "Налог:", string.Format("=L{0}/100*21", (ri + 3)), null });
                AutoFilter(sheet);
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }

        /// <summary>
        /// Writes one row per account with a balance formula for each month end of the current
        /// fiscal year. It has no SheetFunction attribute, so TopalRefreshSheets re-enters this
        /// sheet's formulas instead of rebuilding it.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static void TopalSheetAccountsBalance()
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            TzCommandError error = Manager.LoadAccounts(-1);
            if (error != TzCommandError.SUCCESS)
            {
                MessageBox.Show(Manager.GetErrorMessage(error));
                return;
            }
            MelriNex.LockRefresh();
            try
            {
                Worksheet sheet = GetExcelSheet("AccountsBalance");
                if (sheet == null)
                {
                    return;
                }

                int ri = 1, ci = 1;

                List<DateTime> dates = new List<DateTime>();
                // This collects month-end dates from the month of DateFrom up to and including the
                // month of DateUntil. For example, a year running 1 Jan to 31 Dec gives 31 Jan
                // through 31 Dec, 12 dates, and a start of 15 Mar gives 31 Mar first.
                DateTime next = Manager.FiscalYear.DateFrom;
                while (next < Manager.FiscalYear.DateUntil)
                {
                    // Each step snaps next to the first day of its month, moves one month ahead,
                    // and takes the day before. The loop ends once the first day of a month
                    // reaches DateUntil or later.
                    DateTime curr = new DateTime(next.Year, next.Month, 1);
                    next = curr.AddMonths(1);
                    curr = next.AddDays(-1);
                    dates.Add(curr);
                }

                FillColumnCell(sheet, ri, ci++, "Code", 6);
                FillColumnCell(sheet, ri, ci++, "Name", 40);
                FillColumnCell(sheet, ri, ci++, "Currency", 10);
                foreach(DateTime dt in dates)
                {
                    // The header cells hold real DateTime values, and the formulas below read them
                    // as their date argument.
                    FillColumnCell(sheet, ri, ci++, dt, 10);
                }

                foreach (Account acc in Manager.Accounts)
                {
                    ri++;
                    List<object> objs = new List<object>();
                    objs.Add(acc.Code);
                    objs.Add(string.Format("=TopalBaeName(A{0})", ri));
                    objs.Add(string.Format("=TopalBaeCurrency(A{0})", ri));
                    // The column letter starts at D and increments as a char, so only letters D to
                    // Z (23 month columns) form valid references.
                    char cc = 'D';
                    // Example for row 2 with a comma separator: the first month gives
                    // =TopalBaeBalanceByDate(A2,D1) and the second gives
                    // =TopalBaeBalanceByDate(A2,E1).
                    foreach (DateTime dt in dates)
                    {
                        // Each formula takes the account code from column A and the date from the
                        // header cell in row 1 of its own column.
                        objs.Add(string.Format("=TopalBaeBalanceByDate(A{0}{2}{1}1)", ri, cc, formulaSeparator));
                        cc++;
                    }

                    FillRow(sheet, ri, objs.ToArray());
                }
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }

        /// <summary>
        /// This finds every public static method tagged SheetFunction and, if it takes no
        /// parameters, re-runs it when its sheet
        /// exists. Every other sheet has its formulas re-entered so the cells recalculate against
        /// the cleared balance cache. A TargetInvocationException from any sheet function is
        /// reported and the refresh goes on with the next sheet.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static void TopalRefreshSheets()
        {
            if (CheckManager(true, true) != "OK")
            {
                return;
            }

            // The balance cache is cleared first, so the regenerated sheets and recalculated
            // formulas fetch fresh data.
            manager.ResetBalancesCache();

            // Every SheetFunction sheet name is collected, whether the sheet exists or not, so
            // none of those sheets get the formula re-entry below.
            HashSet<string> sheets = new HashSet<string>();
            MelriNex.LockRefresh();
            try
            {
                // The order in which GetMethods returns methods is not guaranteed, so the sheets
                // may be rebuilt in any order. Each builder takes its own nested lock inside this
                // one.
                MethodInfo[] methodInfos = typeof(MelriNex).GetMethods(BindingFlags.Public | BindingFlags.Static);
                Dictionary<string, MethodInfo> methodsInfo = new Dictionary<string, MethodInfo>();

                foreach (MethodInfo mi in methodInfos)
                {
                    object[] attributes = mi.GetCustomAttributes(typeof(SheetFunctionAttribute), false);

                    if (attributes == null || attributes.Length == 0)
                    {
                        continue;
                    }

                    // Only the first SheetFunction attribute on a method is read.
                    string sn = (attributes[0] as SheetFunctionAttribute).SheetName;

                    // autoCreate is false here, so a sheet that is missing is not created and its
                    // function is not run.
                    if (mi.GetParameters().Length == 0 && GetExcelSheet(sn, false) != null)
                    {
                        try
                        {
                            // The target is null because every builder is static. Exceptions
                            // thrown inside the builder arrive wrapped in
                            // TargetInvocationException.
                            mi.Invoke(null, null);
                        }
                        catch (TargetInvocationException ex)
                        {
                            OnException(ex.InnerException ?? ex);
                        }
                    }

                    if (!sheets.Contains(sn))
                    {
                        sheets.Add(sn);
                    }
                }

                if (app.ActiveWorkbook != null)
                {
                    // Application.Worksheets refers to the active workbook's worksheets, the same
                    // workbook that GetExcelSheet and FindSheet work on.
                    foreach (Worksheet sheet in app.Worksheets)
                    {
                        if (!sheets.Contains(sheet.Name))
                        {
                            // Assigning the formulas back to themselves makes Excel re-enter the
                            // cells, which forces the add-in functions to run again.
                            sheet.UsedRange.Formula = sheet.UsedRange.Formula;
                            // Calculate recalculates only this worksheet, so the add-in functions
                            // in its re-entered cells run again against the cleared cache.
                            sheet.Calculate();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "XLL Exception", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                MelriNex.UnlockRefresh();
            }
        }

        #endregion

        #region Cache functions

        /// <summary>
        /// Appends the params array itself as one row. A caller that passes an object[] directly
        /// has that same array stored, not a copy.
        /// </summary>
        public static void CacheRow(List<object[]> cache, params object[] values)
        {
            cache.Add(values);
        }

        /// <summary>
        /// All cached rows are written in one assignment starting at row 2. Each column's number
        /// format comes from the type of the first row's value: DateTime gets dd.MM.yyyy and
        /// everything else gets text "@". For example, 3 cached rows of 4 values fill A2:D4.
        /// </summary>
        public static void DisplayCache(Worksheet sheet, int rowIndex, List<object[]> cache)
        {
            if (cache.Count == 0)
            {
                return;
            }

            List<Type> types = new List<Type>();

            // Rows 2 to m are filled, so m is one more than the number of cached rows.
            int m = cache.Count + 1;
            int n = cache[0].Length;
            // The array width comes from the first row, so a later row longer than the first fails
            // in SetValue. Shorter rows leave their remaining cells null.
            Array values = new object[m - 1, n];
            for (int i = 0; i < cache.Count; i++)
            {
                object[] objs = cache[i];
                for (int j = 0; j < objs.Length; j++)
                {
                    // Only the value types of the first row are recorded. A null there makes the
                    // whole column text-formatted, even if later rows hold dates or numbers.
                    if (i == 0)
                    {
                        object val = objs[j];
                        Type type = typeof(string);
                        if (val != null)
                        {
                            type = val.GetType();
                        }
                        types.Add(type);
                    }
                    values.SetValue(objs[j], i, j);
                }
            }

            for (int k = 0; k < types.Count; k++)
            {
                string format = "@";
                if (types[k] == typeof(DateTime))
                {
                    format = "dd.MM.yyyy";
                }
                // The number formats are set before the values are assigned, so text columns keep
                // values such as codes with leading zeros exactly as written.
                sheet.Range[sheet.Cells[2, k + 1], sheet.Cells[m, k + 1]].NumberFormat = format;
            }

            // A single assignment of the two-dimensional array writes the whole block, far fewer
            // COM calls than writing cell by cell with FillRow.
            sheet.Range[sheet.Cells[2, 1], sheet.Cells[m, n]].Value2 = values;
        }

        #endregion

        #region Fill common

        /// <summary>
        /// Header cell: bold, centred, dark grey fill, black borders and a fixed column width.
        /// </summary>
        public static void FillColumnCell(Worksheet sheet, int rowIndex, int colIndex, object value, int width)
        {            
            // value may be text or a DateTime, as in TopalSheetAccountsBalance, where date headers
            // are written through this method.
            Range cell = sheet.Cells[rowIndex, colIndex] as Range;
            cell.set_Value(Type.Missing, value);
            cell.Font.Bold = true;
            cell.ColumnWidth = width;
            cell.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            cell.Interior.Color = System.Drawing.Color.DarkGray.ToArgb();
            cell.Borders.Color = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Black);
        }

        /// <summary>
        /// Returns get_Value of one cell: null for an empty cell, otherwise the type Excel holds,
        /// such as a string, a double or a DateTime.
        /// </summary>
        public static object GetCellValue(Worksheet sheet, int rowIndex, int colIndex)
        {
            Range range = sheet.Cells[rowIndex, colIndex] as Range;
            return range.get_Value(Type.Missing);
        }

        /// <summary>
        /// Starts at column A and applies no fill or borders.
        /// </summary>
        public static void FillRow(Worksheet sheet, int rowIndex, params object[] values)
        {
            FillRow(sheet, rowIndex, Color.Empty, values);
        }

        public static void FillRow(Worksheet sheet, int rowIndex, Color color, params object[] values)
        {
            int colIndex = 1;
            FillRowFromCell(sheet, rowIndex, colIndex, color, values);
        }

        /// <summary>
        /// Starts at the given column, with no fill or borders. FillProperties uses it to write
        /// columns B and C.
        /// </summary>
        public static void FillRowFromCell(Worksheet sheet, int rowIndex, int colIndex, params object[] values)
        {
            FillRowFromCell(sheet, rowIndex, colIndex, Color.Empty, values);
        }

        /// <summary>
        /// A plain (non-formula) string is given text format and then written again, so Excel keeps
        /// it as typed instead of converting it to a number or date. Strings starting with "=" are
        /// left as formulas.
        /// </summary>
        private static void FillRowFromCell(Worksheet sheet, int rowIndex, int colIndex, Color color, object[] values)
        {
            foreach (object value in values)
            {
                Range range = sheet.Cells[rowIndex, colIndex++] as Range;
                // Color.Empty means no fill and no borders.
                if (color != Color.Empty)
                {
                    range.Interior.Color = ColorTranslator.ToOle(color);
                    range.Borders.Color = ColorTranslator.ToOle(Color.DarkGray);
                }
                range.set_Value(Type.Missing, value);

                if (value is string)
                {
                    string valueStr = value.ToString();
                    if (!string.IsNullOrEmpty(valueStr) && !valueStr.StartsWith("="))
                    {
                        range.NumberFormat = "@";
                        range.Formula = value;
                    }
                }

            }
        }

        private static void AutoFilter(Worksheet sheet)
        {
            (sheet.Cells[1, Type.Missing] as Range).AutoFilter(1, Type.Missing, XlAutoFilterOperator.xlAnd, Type.Missing, Type.Missing);
        }

        #endregion

        #region COA Data

        /// <summary>
        /// The private (clientName, code, isMirror) overloads back the public TopalBae wrappers.
        /// Each checks the manager, resolves the item through the private FindCOAItem, and returns
        /// one field or the error text.
        /// </summary>
        private static string TopalBaeName(string clientName, string code, bool isMirror)
        {
            string res = CheckManager(false);
            if (res != "OK")
            {
                return res;
            }

            COATreeView item = FindCOAItem(code, isMirror, clientName, out res);
            if (res != "OK")
            {
                return res;
            }

            return item.Name;
        }

        private static string TopalBaeName2(string clientName, string code, bool isMirror)
        {
            string res = CheckManager(false);
            if (res != "OK")
            {
                return res;
            }

            COATreeView item = FindCOAItem(code, isMirror, clientName, out res);
            if (res != "OK")
            {
                return res;
            }

            return item.Name2;
        }

        private static string TopalBaeParentCode(string clientName, string code, bool isMirror)
        {
            string res = CheckManager(false);
            if (res != "OK")
            {
                return res;
            }

            COATreeView item = FindCOAItem(code, isMirror, clientName, out res);
            if (res != "OK")
            {
                return res;
            }

            // Group is the parent item. An item without a parent returns its own code.
            if (item.Group != null)
            {
                return item.Group.Code;
            }

            return item.Code;
        }

        /// <summary>
        /// Returns item.Type as a boxed int, so the cell shows the numeric tree item type that
        /// TopalCOALegend lists.
        /// </summary>
        private static object TopalBaeCOATypeCode(string clientName, string code, bool isMirror)
        {
            string res = CheckManager(false);
            if (res != "OK")
            {
                return res;
            }

            COATreeView item = FindCOAItem(code, isMirror, clientName, out res);
            if (res != "OK")
            {
                return res;
            }

            return item.Type;

        }

        private static string TopalBaeCOAType(string clientName, string code, bool isMirror)
        {
            string res = CheckManager(false);
            if (res != "OK")
            {
                return res;
            }

            COATreeView item = FindCOAItem(code, isMirror, clientName, out res);
            if (res != "OK")
            {
                return res;
            }

            return ((TzTreeItemType)item.Type).ToString();
        }

        /// <summary>
        /// Returns the account type's enum name as text. UNDEFINED gives null, and an item without
        /// an Account makes GetAccountType throw, which the catch turns into an error text.
        /// </summary>
        private static object TopalBaeAccountType(string clientName, string code, bool isMirror)
        {
            string res = CheckManager(false);
            if (res != "OK")
            {
                return res;
            }

            try
            {
                COATreeView item = FindCOAItem(code, isMirror, clientName, out res);
                if (res != "OK")
                {
                    return res;
                }

                // The type comes from the item's own Type, so a mirror item found when isMirror is
                // true is inverted inside GetAccountType.
                TzAccountTypeEnum type = GetAccountType(item, false);
                if (type == TzAccountTypeEnum.UNDEFINED)
                {
                    return null;
                }

                return type.ToString();
            }
            catch (Exception ex)
            {
                return "#error: " + ex.Message;
            }
        }

        /// <summary>
        /// Same lookup as the name form, but it returns the numeric account type that
        /// TopalCOALegend lists.
        /// </summary>
        private static object TopalBaeAccountTypeCode(string clientName, string code, bool isMirror)
        {
            string res = CheckManager(false);
            if (res != "OK")
            {
                return res;
            }

            try
            {
                COATreeView item = FindCOAItem(code, isMirror, clientName, out res);
                if (res != "OK")
                {
                    return res;
                }

                TzAccountTypeEnum type = GetAccountType(item, false);
                if (type == TzAccountTypeEnum.UNDEFINED)
                {
                    return null;
                }

                return (int)type;
            }
            catch (Exception ex)
            {
                return "#error: " + ex.Message;
            }
        }

        /// <summary>
        /// For a mirror item the account type is inverted: PASIV and ACTIV swap, and EXPENSES and
        /// INCOMES swap. Any other type, or any other item type, gives UNDEFINED. A null item or a
        /// null account throws.
        /// </summary>
        private static TzAccountTypeEnum GetAccountType(COATreeView item, bool isMirror)
        {
            if (item == null)
            {
                throw new Exception("item is null");
            }

            if (item.Account == null)
            {
                throw new Exception("item.Account is null");
            }

            if (item.Type == (int)TzTreeItemType.ACCOUNT)
            {
                // For accounts the stored AccTypeFID is cast directly, so any value passes
                // through, including one the enum does not name.
                return (TzAccountTypeEnum)item.Account.AccTypeFID;
            }

            if (item.Type == (int)TzTreeItemType.MIRROR)
            {
                switch (item.Account.AccTypeFID)
                {
                    case (int)TzAccountTypeEnum.PASIV:                        
                        return TzAccountTypeEnum.ACTIV;

                    case (int)TzAccountTypeEnum.EXPENSES:
                        return TzAccountTypeEnum.INCOMES;

                    case (int)TzAccountTypeEnum.INCOMES:
                        return TzAccountTypeEnum.EXPENSES;

                    case (int)TzAccountTypeEnum.ACTIV:
                        return TzAccountTypeEnum.PASIV;
                }

            }

            return TzAccountTypeEnum.UNDEFINED;
        }

        /// <summary>
        /// This returns either the tree item or an error string, so callers must check msg before
        /// casting. A date of DateTime.MinValue is replaced by the matching bound of the client's
        /// fiscal year.
        /// </summary>
        private static object TopalBaeGetItem(string clientName, string code, ref DateTime dateFrom, ref DateTime dateUntil, out string msg, out Client client)
        {
            // client is set to null first, so the out parameter is assigned on every path,
            // including the early returns.
            client = null;
            try
            {
                msg = MelriNex.CheckManager(false);
                if (msg != "OK")
                {
                    return msg;
                }

                client = Manager.FindClientByName(clientName, out msg);
                if (msg != "OK")
                {
                    return msg;
                }

                if (dateFrom == DateTime.MinValue)
                {
                    dateFrom = client.FiscalYear.DateFrom;
                }
                if (dateUntil == DateTime.MinValue)
                {
                    dateUntil = client.FiscalYear.DateUntil;
                }

                msg = CheckDates(client, dateFrom, dateUntil);
                if (msg != "OK")
                {
                    return msg;
                }

                // The tree for this exact range and client is loaded before the code is looked up.
                // After this call the dates hold any fiscal year bounds substituted for
                // DateTime.MinValue.
                TzCommandError error = LoadCOABalance(dateFrom, dateUntil, client.ID);
                if (error != TzCommandError.SUCCESS)
                {
                    return Manager.GetErrorMessage(error);
                }

                COATreeView item = Manager.FindCOAItem(code, dateFrom, dateUntil, client.ID);
                if (item == null)
                {
                    msg = "#error: Please enter valid Code";
                    return msg;
                }

                return item;
            }
            catch (Exception ex)
            {
                msg = "#error: " + ex.Message;
                return msg;
            }
        }

        /// <summary>
        /// Among the items sharing the code in the client's current fiscal year, this takes the
        /// first mirror item when isMirror is set, otherwise the first non-mirror item.
        /// </summary>
        private static COATreeView FindCOAItem(string code, bool isMirror, string clientName, out string msg)
        {
            msg = null;
            COATreeView res = null;
            try
            {
                msg = MelriNex.CheckManager(false);
                if (msg != "OK")
                {
                    return res;
                }

                Client client = Manager.FindClientByName(clientName, out msg);
                if (msg != "OK")
                {
                    return res;
                }

                // This always uses the client's current fiscal year range, whatever range the
                // caller works with elsewhere.
                DateTime dateFrom = client.FiscalYear.DateFrom, dateUntil = client.FiscalYear.DateUntil;

                TzCommandError error = LoadCOABalance(dateFrom, dateUntil, client.ID);
                if (error != TzCommandError.SUCCESS)
                {
                    msg = "#error: " + Manager.GetErrorMessage(error);
                    return res;
                }

                // Several items can share one code. The loop below tells them apart by whether
                // their Type is MIRROR.
                COATreeView[] items = Manager.FindCOAItems(code, dateFrom, dateUntil, client.ID);
                if (items != null)
                {
                    foreach (COATreeView item in items)
                    {
                        if (isMirror)
                        {

                            if (item.Type == (int)TzTreeItemType.MIRROR)
                            {
                                res = item;
                                return res;
                            }
                        }
                        else
                        {
                            if (item.Type != (int)TzTreeItemType.MIRROR)
                            {
                                res = item;
                                return res;
                            }
                        }
                    }
                }

                msg = "#error: Please enter valid Code";

                return res;
            }
            catch (Exception ex)
            {
                msg = "#error: " + ex.Message;
                return res;
            }
            finally
            {
                // This guarantees that a null result always comes with a non-empty message.
                if (res == null && string.IsNullOrEmpty(msg))
                {
                    msg = "#error: Unknown error";
                }
            }
        }

        /// <summary>
        /// Dates are checked only against the start of FiscalYears[0], and there is no upper bound.
        /// For example, with the first year starting 1 Jan 2019, a range of 1 Mar 2018 to 31 Dec
        /// 2019 fails on dateFrom.
        /// </summary>
        private static string CheckDates(Client client, DateTime dateFrom, DateTime dateUntil)
        {
            
            if (dateFrom < client.FiscalYears[0].DateFrom)
            {
                return "#error: dateFrom < FY.DateFrom";
            }

            if (dateUntil < client.FiscalYears[0].DateFrom)
            {
                return "#error: dateUntil < FY.DateFrom";
            }

            if (dateUntil < dateFrom)
            {
                return "#error: dateUntil < dateFrom";
            }
            
            return "OK";
        }
        
        /// <summary>
        /// clientFID is -1 when no client id is given. The callers that have resolved a client pass
        /// client.ID.
        /// </summary>
        private static TzCommandError LoadCOABalance(DateTime dateFrom, DateTime dateUntil, int clientFID = -1)
        {
            return Manager.LoadCOATreeByDates(dateFrom, dateUntil, clientFID);
        }


        /// <summary>
        /// The single-argument forms pass null as clientName. The ByClient forms pass the name
        /// through to FindClientByName unchanged.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeName(string code)
        {
            return TopalBaeName(null, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeNameByClient(string clientName, string code)
        {
            return TopalBaeName(clientName, code, false);
        }

        /// <summary>
        /// The Mirror forms set isMirror, so the private FindCOAItem returns the first mirror item
        /// for the code.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeMirrorName(string code)
        {
            return TopalBaeName(null, code, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeMirrorNameByClient(string clientName, string code)
        {
            return TopalBaeName(clientName, code, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeName2(string code)
        {
            return TopalBaeName2(null, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeName2ByClient(string clientName, string code)
        {
            return TopalBaeName2(clientName, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeMirrorName2(string code)
        {
            return TopalBaeName2(null, code, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeMirrorName2ByClient(string clientName, string code)
        {
            return TopalBaeName2(clientName, code, true);
        }

        /// <summary>
        /// Returns the code of the item's parent group, or the item's own code when it has no
        /// parent.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeParentCode(string code)
        {
            return TopalBaeParentCode(null, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeParentCodeByClient(string clientName, string code)
        {
            return TopalBaeParentCode(clientName, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeMirrorParentCode(string code)
        {
            return TopalBaeParentCode(null, code, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeMirrorParentCodeByClient(string clientName, string code)
        {
            return TopalBaeParentCode(clientName, code, true);
        }

        /// <summary>
        /// Numeric tree item type of the first non-mirror item with the code. The Mirror forms
        /// below return the type of the mirror item.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeCOATypeCode(string code)
        {
            return TopalBaeCOATypeCode(null, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeCOATypeCodeByClient(string clientName, string code)
        {
            return TopalBaeCOATypeCode(clientName, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorCOATypeCode(string code)
        {
            return TopalBaeCOATypeCode(null, code, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorCOATypeCodeByClient(string clientName, string code)
        {
            return TopalBaeCOATypeCode(clientName, code, true);
        }

        /// <summary>
        /// Returns true or false, null when the tree cannot be loaded, or an error text.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeCOAHasMirror(string code)
        {
            return TopalBaeCOAHasMirrorByClient(null, code);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeCOAHasMirrorByClient(string clientName, string code)
        {
            string res = CheckManager(false);
            if (res != "OK")
            {
                return res;
            }

            Client client = Manager.FindClientByName(clientName, out res);
            if (res != "OK")
            {
                return res;
            }

            if (LoadCOABalance(client.FiscalYear.DateFrom, client.FiscalYear.DateUntil, client.ID) != TzCommandError.SUCCESS)
            {
                return null;
            }

            COATreeView[] items = Manager.FindCOAItems(code, client.FiscalYear.DateFrom, client.FiscalYear.DateUntil, client.ID);
            // A code counts as having a mirror when more than one tree item shares it.
            return items != null && items.Length > 1;
        }

        /// <summary>
        /// Text name of the tree item type, produced by casting to TzTreeItemType and calling
        /// ToString.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeCOAType(string code)
        {
            return TopalBaeCOAType(null, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeCOATypeByClient(string clientName, string code)
        {
            return TopalBaeCOAType(clientName, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeMirrorCOAType(string code)
        {
            return TopalBaeCOAType(null, code, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeMirrorCOATypeByClient(string clientName, string code)
        {
            return TopalBaeCOAType(clientName, code, true);
        }

        /// <summary>
        /// Account type as text. The Mirror forms return the inverted type.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeAccountType(string code)
        {
            return TopalBaeAccountType(null, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeAccountTypeByClient(string clientName, string code)
        {
            return TopalBaeAccountType(clientName, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorAccountType(string code)
        {
            return TopalBaeAccountType(null, code, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorAccountTypeByClient(string clientName, string code)
        {
            return TopalBaeAccountType(clientName, code, true);
        }

        /// <summary>
        /// Account type as a number. The Mirror forms return the inverted number.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeAccountTypeCode(string code)
        {
            return TopalBaeAccountTypeCode(null, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeAccountTypeCodeByClient(string clientName, string code)
        {
            return TopalBaeAccountTypeCode(clientName, code, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorAccountTypeCode(string code)
        {
            return TopalBaeAccountTypeCode(null, code, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorAccountTypeCodeByClient(string clientName, string code)
        {
            return TopalBaeAccountTypeCode(clientName, code, true);
        }

        /// <summary>
        /// Items without an Account count as active.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeActive(string code)
        {
            return TopalBaeActiveByClient(null, code);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeActiveByClient(string clientName, string code)
        {
            string res = CheckManager(false);
            if (res != "OK")
            {
                return res;
            }

            try
            {
                Client client = Manager.FindClientByName(clientName, out res);
                if (res != "OK")
                {
                    return res;
                }

                // There is no LoadCOABalance call before this lookup. It uses the client's current
                // fiscal year range.
                COATreeView item = Manager.FindCOAItem(code, client.FiscalYear.DateFrom, client.FiscalYear.DateUntil, client.ID);
                if (item == null)
                {
                    return "#error: Please enter valid Code";
                }

                return item.Account == null ? true : !item.Account.IsInactiv;
            }
            catch (Exception ex)
            {
                return "#error: " + ex.Message;
            }
        }

        /// <summary>
        /// Looks the account up with Manager.FindAccount for the client's current fiscal year and
        /// returns its currency code.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeCurrency(string code)
        {
            return TopalBaeCurrencyByClient(null, code);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static string TopalBaeCurrencyByClient(string clientName, string code)
        {
            string res = CheckManager(false);
            if (res != "OK")
            {
                return res;
            }

            Client client = Manager.FindClientByName(clientName, out res);
            if (res != "OK")
            {
                return res;
            }

            Account acc = Manager.FindAccount(code, client.FiscalYear.DateFrom, client.FiscalYear.DateUntil, client.ID);
            if (acc == null)
            {
                return "#error: Please enter valid Code";
            }

            return acc.CurrencyCode;
        }

        /// <summary>
        /// Core of every balance wrapper. isFC selects the foreign-currency figure, isMirror
        /// selects the mirror item and isCF the carried-forward figure. The ref dates come back
        /// from TopalBaeGetItem with any DateTime.MinValue replaced by the client's fiscal year
        /// bounds, and those values are used below.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceBy(string clientName, string code, DateTime dateFrom, DateTime dateUntil, bool isFC, bool isMirror, bool isCF)
        {
            
            try
            {
                string msg;
                Client client;
                object resRet = TopalBaeGetItem(clientName, code, ref dateFrom, ref dateUntil, out msg, out client);
                if (msg != "OK")
                {
                    return msg;
                }

                // msg is "OK" only when resRet is the tree item, so this cast gives a COATreeView
                // here.
                COATreeView item = resRet as COATreeView;

                // For account and mirror codes the variant the caller asked for is picked from all
                // items with that code. Groups, and codes without the requested variant, fall
                // through to the item found first.
                if (item.Type == (int)TzTreeItemType.ACCOUNT || item.Type == (int)TzTreeItemType.MIRROR)
                {
                    COATreeView[] items = Manager.FindCOAItems(code, dateFrom, dateUntil, client.ID);
                    if (items.Length == 0)
                    {
                        return "#error: Please enter valid Code";
                    }

                    foreach (COATreeView it in items)
                    {
                        if (isMirror)
                        {
                            if (it.Type == (int)TzTreeItemType.MIRROR)
                            {
                                return isCF ? it.BalanceCF : it.Balance;
                            }
                        }
                        else
                        {
                            if (it.Type == (int)TzTreeItemType.ACCOUNT)
                            {
                                // Accounts are reloaded for this exact range before the FC figures
                                // are read.
                                TzCommandError error = Manager.LoadAccountsByDates(dateFrom, dateUntil, client.ID);
                                if (error != TzCommandError.SUCCESS)
                                {
                                    return Manager.GetErrorMessage(error);
                                }
                                if (isFC)
                                {
                                    Account acc = Manager.FindAccount(code, dateFrom, dateUntil, client.ID);
                                    if (acc == null)
                                    {
                                        return "#error: Please enter valid Code";
                                    }
                                    // The FC balance takes its sign from the domestic balance and
                                    // its size from the FC amount. For example, Balance -100 with
                                    // BalanceFC 80 gives -80. A zero domestic balance counts as
                                    // positive.
                                    int sign = acc.Balance >= decimal.Zero ? 1 : -1;
                                    int signCF = acc.BalanceCF >= decimal.Zero ? 1 : -1;
                                    return isCF ? signCF * Math.Abs(acc.BalanceCFFC) : sign * Math.Abs(acc.BalanceFC);
                                }
                                else
                                {
                                    return isCF ? it.BalanceCF : it.Balance;
                                }
                            }
                        }
                    }
                }

                // Reached for groups, and for account or mirror codes whose list has no item of
                // the requested kind. The FC conversion is not applied on this path.
                return isCF ? item.BalanceCF : item.Balance;

            }
            catch (Exception ex)
            {
                return "#error: " + ex.Message;
            }
        }

        /// <summary>
        /// Delegates to Manager.GetCCAmounts and returns balFcAmount or balAmount. The dates are
        /// passed as given, without the DateTime.MinValue substitution or the CheckDates test that
        /// TopalBaeBalanceBy applies.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeCCBalance(string clientName, string code, string ccCode, DateTime dateFrom, DateTime dateUntil, bool isFC)
        {
            try
            {
                string res = CheckManager(false);
                if (res != "OK")
                {
                    return res;
                }

                CCDataAmount amounts = Manager.GetCCAmounts(clientName, code, ccCode, dateFrom, dateUntil, out res);
                if (res != "OK")
                {
                    return res;
                }

                return isFC ? amounts.balFcAmount : amounts.balAmount;
            }
            catch (Exception ex)
            {
                return "#error: " + ex.Message;
            }
        }

        /// <summary>
        /// Unlike the other wrappers, this passes the manager's current fiscal year dates
        /// explicitly, so it checks the manager first in order to read them.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalance(string code)
        {
            string res = CheckManager(false);
            if (res != "OK")
            {
                return res;
            }

            return TopalBaeBalanceBy(null, code, manager.FiscalYear.DateFrom, manager.FiscalYear.DateUntil, false, false, false);
        }

        /// <summary>
        /// DateTime.MinValue for both dates makes TopalBaeGetItem use the named client's fiscal
        /// year bounds.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceByClient(string clientName, string code)
        {
            return TopalBaeBalanceBy(clientName, code, DateTime.MinValue, DateTime.MinValue, false, false, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceCF(string code)
        {
            return TopalBaeBalanceBy(null, code, DateTime.MinValue, DateTime.MinValue, false, false, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceCFByClient(string clientName, string code)
        {
            return TopalBaeBalanceBy(clientName, code, DateTime.MinValue, DateTime.MinValue, false, false, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceFC(string code)
        {
            return TopalBaeBalanceBy(null, code, DateTime.MinValue, DateTime.MinValue, true, false, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceFCByClient(string clientName, string code)
        {
            return TopalBaeBalanceBy(clientName, code, DateTime.MinValue, DateTime.MinValue, true, false, false);
        }

        /// <summary>
        /// A single date is passed as both bounds, so the range is exactly that one day.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceByDate(string code, DateTime date)
        {
            return TopalBaeBalanceBy(null, code, date, date, false, false, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceByClientDate(string clientName, string code, DateTime date)
        {
            return TopalBaeBalanceBy(clientName, code, date, date, false, false, false);
        }

        /// <summary>
        /// Explicit range on the current client. The COA report formulas and the period-column
        /// formulas call this form.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceByDates(string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBalanceBy(null, code, dateFrom, dateUntil, false, false, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceByClientDates(string clientName, string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBalanceBy(clientName, code, dateFrom, dateUntil, false, false, false);
        }

        /// <summary>
        /// Carried-forward figure for an explicit range. The first period column subtracts this
        /// over the whole report range.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceCFByDates(string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBalanceBy(null, code, dateFrom, dateUntil, false, false, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceCFByClientDates(string clientName, string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBalanceBy(clientName, code, dateFrom, dateUntil, false, false, true);
        }

        /// <summary>
        /// Mirror balance for an explicit range, picking the first mirror item among the items with
        /// the code.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorBalanceByDates(string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBalanceBy(null, code, dateFrom, dateUntil, false, true, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorBalanceByClientDates(string clientName, string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBalanceBy(clientName, code, dateFrom, dateUntil, false, true, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorBalanceCFByDates(string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBalanceBy(null, code, dateFrom, dateUntil, false, true, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorBalanceCFByClientDates(string clientName, string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBalanceBy(clientName, code, dateFrom, dateUntil, false, true, true);
        }

        /// <summary>
        /// FC balance for a single day, using the sign rule described in TopalBaeBalanceBy.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceFCByDate(string code, DateTime date)
        {
            return TopalBaeBalanceBy(null, code, date, date, true, false, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceFCByClientDate(string clientName, string code, DateTime date)
        {
            return TopalBaeBalanceBy(clientName, code, date, date, true, false, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceFCByDates(string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBalanceBy(null, code, dateFrom, dateUntil, true, false, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalanceFCByClientDates(string clientName, string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBalanceBy(clientName, code, dateFrom, dateUntil, true, false, false);
        }

        /// <summary>
        /// The cost-centre wrappers below pass one date twice, or an explicit range, and choose
        /// between the domestic and the FC amount through the last argument.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalCcByDate(string code, string ccCode, DateTime date)
        {
            return TopalBaeCCBalance(null, code, ccCode, date, date, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalCcByClientDate(string clientName, string code, string ccCode, DateTime date)
        {
            return TopalBaeCCBalance(clientName, code, ccCode, date, date, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalCcByDates(string code, string ccCode, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeCCBalance(null, code, ccCode, dateFrom, dateUntil, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalCcByClientDates(string clientName, string code, string ccCode, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeCCBalance(clientName, code, ccCode, dateFrom, dateUntil, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalFcCcByDate(string code, string ccCode, DateTime date)
        {
            return TopalBaeCCBalance(null, code, ccCode, date, date, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalFcCcByClientDate(string clientName, string code, string ccCode, DateTime date)
        {
            return TopalBaeCCBalance(clientName, code, ccCode, date, date, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalFcCcByDates(string code, string ccCode, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeCCBalance(null, code, ccCode, dateFrom, dateUntil, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBalFcCcByClientDates(string clientName, string code, string ccCode, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeCCBalance(clientName, code, ccCode, dateFrom, dateUntil, true);
        }
        #endregion

        #region Budget

        /// <summary>
        /// Same lookup and item choice as TopalBaeBalanceBy, but it returns Budget, and there is no
        /// FC variant.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBudget(string clientName, string code, DateTime dateFrom, DateTime dateUntil, bool isMirror, bool isCF)
        {

            try
            {
                string msg;
                Client client;
                object resRet = TopalBaeGetItem(clientName, code, ref dateFrom, ref dateUntil, out msg, out client);
                if (msg != "OK")
                {
                    return msg;
                }

                COATreeView item = resRet as COATreeView;

                if (item.Type == (int)TzTreeItemType.ACCOUNT || item.Type == (int)TzTreeItemType.MIRROR)
                {
                    COATreeView[] items = Manager.FindCOAItems(code, dateFrom, dateUntil, client.ID);
                    if (items.Length == 0)
                    {
                        return "#error: Please enter valid Code";
                    }

                    foreach (COATreeView it in items)
                    {
                        if (isMirror)
                        {
                            if (it.Type == (int)TzTreeItemType.MIRROR)
                            {
                                // The budget has no carried-forward part, so CF requests always
                                // return zero.
                                return isCF ? decimal.Zero : it.Budget;
                            }
                        }
                        else
                        {
                            if (it.Type == (int)TzTreeItemType.ACCOUNT)
                            {
                                return isCF ? decimal.Zero : it.Budget;
                            }
                        }
                    }
                }

                return isCF ? decimal.Zero : item.Budget;

            }
            catch (Exception ex)
            {
                return "#error: " + ex.Message;
            }
        }

        /// <summary>
        /// Delegates to Manager.GetCCAmounts and returns its budgetAmount, with the dates passed as
        /// given.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeCCBudget(string clientName, string code, string ccCode, DateTime dateFrom, DateTime dateUntil)
        {
            try
            {
                string res = CheckManager(false);
                if (res != "OK")
                {
                    return res;
                }

                CCDataAmount amounts = Manager.GetCCAmounts(clientName, code, ccCode, dateFrom, dateUntil, out res);
                if (res != "OK")
                {
                    return res;
                }

                return amounts.budgetAmount;
            }
            catch (Exception ex)
            {
                return "#error: " + ex.Message;
            }
        }

        /// <summary>
        /// The budget wrappers mirror the balance wrappers. The CF forms always yield zero because
        /// of the rule in TopalBaeBudget.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBudgetByDates(string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBudget(null, code, dateFrom, dateUntil, false, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBudgetByClientDates(string clientName, string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBudget(clientName, code, dateFrom, dateUntil, false, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBudgetCFByDates(string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBudget(null, code, dateFrom, dateUntil, false, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBudgetCFByClientDates(string clientName, string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBudget(clientName, code, dateFrom, dateUntil, false, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorBudgetByDates(string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBudget(null, code, dateFrom, dateUntil, true, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorBudgetByClientDates(string clientName, string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBudget(clientName, code, dateFrom, dateUntil, true, false);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorBudgetCFByDates(string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBudget(null, code, dateFrom, dateUntil, true, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeMirrorBudgetCFByClientDates(string clientName, string code, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeBudget(clientName, code, dateFrom, dateUntil, true, true);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBudgetCcByDates(string code, string ccCode, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeCCBudget(null, code, ccCode, dateFrom, dateUntil);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeBudgetCcByClientDates(string clientName, string code, string ccCode, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeCCBudget(clientName, code, ccCode, dateFrom, dateUntil);
        }

        #endregion

        #region KPI
        /// <summary>
        /// The wrappers funnel into TopalBaeKpiValueBySubnodeNameAndClientDates. The plain forms
        /// pass null for the client name and the subnode name.
        /// </summary>
        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeKpiValueByDates(string name, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeKpiValueByClientDates(null, name, dateFrom, dateUntil);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeKpiValueByClientDates(string clientName, string name, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeKpiValueBySubnodeNameAndClientDates(clientName, null, name, dateFrom, dateUntil);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeKpiValueBySubnodeNameAndDates(string subnodeName, string name, DateTime dateFrom, DateTime dateUntil)
        {
            return TopalBaeKpiValueBySubnodeNameAndClientDates(null, subnodeName, name, dateFrom, dateUntil);
        }

        [ExcelFunction(Category = MelriNex.strCategory)]
        public static object TopalBaeKpiValueBySubnodeNameAndClientDates(string clientName, string subnodeName, string name, DateTime dateFrom, DateTime dateUntil)
        {

            try
            {
                string res = CheckManager(false);
                if (res != "OK")
                {
                    return res;
                }

                Client client = Manager.FindClientByName(clientName, out res);
                if (res != "OK")
                {
                    return res;
                }

                // Unlike CheckDates, this clamps the dates instead of returning an error. A start
                // before the first fiscal year becomes the current year's start, an end before
                // that point becomes the current year's end, and an end before the start becomes
                // equal to the start.
                if (dateFrom < client.FiscalYears[0].DateFrom)
                {
                    dateFrom = client.FiscalYear.DateFrom;
                }
                if (dateUntil < client.FiscalYears[0].DateFrom)
                {
                    dateUntil = client.FiscalYear.DateUntil;
                }
                if (dateUntil < dateFrom)
                {
                    dateUntil = dateFrom;
                }

                string formula;
                decimal value;
                // The manager returns the number and an optional formula text through out
                // parameters, looked up by subnode name and key-figure name for the client.
                TzCommandError error = Manager.GetFrValueByNameDatesAndClient(subnodeName, name, dateFrom, dateUntil, out value, out formula, client.ID);
                if (error != TzCommandError.SUCCESS)
                {
                    return "#error: " + Manager.GetErrorMessage(error);
                }

                // When the key figure comes back with a formula, the formula text is returned
                // instead of the number.
                if (!string.IsNullOrEmpty(formula))
                {
                    return formula;
                }

                // A decimal is returned as the cell value when no formula text came back.
                return value;
            }
            catch (Exception ex)
            {
                return "#error: " + ex.Message;
            }
        }
        #endregion
    }
}
