#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Lornetec.Docx.Common;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Tuples;
using log4net;

namespace Lornetec.Office.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Wrapper around the Excel COM Interop API.
    /// </summary>
    /// <seealso cref="Excel"/>
    internal class ExcelApplication : DisposableBase, IOfficeInteropConverter
    {
        private const string PasswordPlaceholder = "DuMMYpa5sW0rd";

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExcelApplication));

        private Excel.Application? _application;
        private readonly uint? _processId;
        private static readonly string[] _excelFileFormatsThatDoNotSupportPasswordProtection = { "csv" };
        private readonly object _lock = new object();

        private enum ViewMode
        {
            Editable = 0,
            Protected = 1
        }

        /// <summary>
        /// Create an instance of <see cref="ExcelApplication"/>.
        /// </summary>
        private ExcelApplication(Excel.Application application, uint? processId = null)
        {
            _application = application;
            _processId = processId;
        }

        /// <summary>
        /// Create a new instance of Excel under the control of this class.
        /// </summary>
        /// <returns>An Excel framework object.</returns>
        public static ExcelApplication Create()
        {
            // Creation is retried once after 500 ms when the RPC server is unavailable or Excel
            // fails to start.
            return SafetyUtils.RetryOnException(
                new[] { typeof(RpcServerUnavailableException), typeof(ExcelException) },
                () => new ExcelApplication(CreateApplication()),
                1,
                500,
                null);
        }

        // ReSharper disable once UnusedMember.Local -- it is used, but not in a static fashion
        private void ReCreateApplication()
        {
            // This releases the current COM instance and may quit it, then starts a fresh hidden
            // instance in the same field. It is used as the recovery step before a retry.
            lock (_lock)
            {
                PerformDispose(true);
                _application = CreateApplication();
            }
        }

        /// <summary>
        /// Creates a reference to the active instance of the <see cref="ExcelApplication"/>, or null if there is no
        /// existing active instance.
        /// </summary>
        /// <remarks>
        /// This is useful for when you want to send a file to an instance of Excel that is already open,
        /// otherwise it always makes sense to create an application using the <see cref="Create"/> method.
        /// </remarks>
        /// <returns>An existing active Excel application instance, or null.</returns>
        public static ExcelApplication? GetExisting()
        {
            Excel.Application? retrievedApplication = TryGetActiveExcelApplication();
            return retrievedApplication != null ? new ExcelApplication(retrievedApplication) : null;
        }

        /// <summary>
        /// Creates a list of every existing / open version of Excel on the system.
        /// </summary>
        public static IReadOnlyList<ExcelApplication> GetAllExisting()
        {
            return FindAllApplications()
                .Select(applicationAndProcessId => new ExcelApplication(
                    applicationAndProcessId.Item1,
                    applicationAndProcessId.Item2))
                .ToList();
        }

        private static Excel.Application CreateApplication()
        {
            try
            {
                Type type = Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"))!;
                var application = (Excel.Application)Activator.CreateInstance(type)!;
                // The instance is hidden and every prompt is switched off, so a background
                // conversion never blocks on a dialog.
                application.Visible = false;
                application.ShowStartupDialog = false;
                application.DisplayAlerts = false;
                application.AlertBeforeOverwriting = false;
                return application;
            }
            catch (COMException ex)
            {
                _logger.Error("Error creating the Excel Application instance.", ex);
                throw new ExcelException(
                    $"Unable to start Excel. Please check that Excel is correctly installed.",
                    ex);
            }
            catch (Exception ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex);
                throw new ExcelException(
                    $"Unable to start Excel. Please check that Excel is correctly installed.",
                    "Unknown error occurred. Error has been processed.");
            }
        }

        private static Excel.Application? TryGetActiveExcelApplication()
        {
            try
            {
                return (Excel.Application?)NativeMethods.GetActiveObject(@"Excel.Application");
            }
            catch (COMException ex)
            {
                // Return null if Excel has not started -> indicate by returning null
                if (ex.ErrorCode == -2147221021) //MK_E_UNAVAILABLE
                {
                    return null;
                }

                ExceptionsPubSub.Instance.RequestHandling(ex);
                throw new ExcelException(
                    $"Unable to access Excel. Please check that Excel is correctly installed.",
                    "Unknown error occurred. Error has been processed.");
            }
            catch (Exception ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex);
                throw new ExcelException(
                    $"Unable to access Excel. Please check that Excel is correctly installed.",
                    "Unknown error occurred. Error has been processed.");
            }
        }

        private static bool EnumChildWindowsCallback(IntPtr hWnd, ref IntPtr lParam)
        {
            var className = new StringBuilder(128);
            int classNameReturned = NativeMethods.GetClassName(hWnd, className, 128);
            // Only EXCEL7 child windows are probed, because they give access to the object model
            // through accessibility.
            if (classNameReturned >= 0 && className.ToString() == "EXCEL7")
            {
                var application = TryGetExcelApplicationFromWindowHandle(hWnd);
                if (application != null)
                {
                    lParam = hWnd;
                }
            }
            // Returning true keeps the enumeration going over every child window.
            return true;
        }

        private static Excel.Application? TryGetExcelApplicationFromWindowHandle(IntPtr wnd)
        {
            object? excel = null;
            var id = new Guid("00020400-0000-0000-C000-000000000046");
            Excel.Application? application = null;
            // Success is a non-negative HRESULT; the object returned may be an Application, a
            // Window or a ProtectedViewWindow, and each case is resolved to its Application below.
            bool couldObtainExcelApplicationObject = NativeMethods.AccessibleObjectFromWindow(wnd, 0xFFFFFFF0, ref id, ref excel) >= 0;
            if (couldObtainExcelApplicationObject && excel != null)
            {
                application = excel as Excel.Application;
                if (application == null)
                {
                    var window = excel as Excel.Window;
                    if (window != null)
                    {
                        application = window.Application;
                    }
                    else
                    {
                        var protectedViewWindow = excel as Excel.ProtectedViewWindow;
                        if (protectedViewWindow != null)
                        {
                            // A protected-view window does not expose Application directly, so it
                            // is reached through its workbook.
                            application = protectedViewWindow.Workbook.Application;
                        }
                    }
                }
            }

            return application;
        }

        /// <summary>
        /// Finds all excel applications running on the system.
        /// </summary>
        /// <exception cref="ExcelException">
        /// Thrown if Excel cannot be accessed or a non-COM exception has occured.
        /// </exception>
        private static List<NotNullTuple<Excel.Application, uint>> FindAllApplications()
        {
            var applicationsAndProcessIds = new List<NotNullTuple<Excel.Application, uint>>();
            try
            {
                for (var wnd = NativeMethods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, @"XLMAIN", null);
                     wnd != IntPtr.Zero;
                     wnd = NativeMethods.FindWindowEx(IntPtr.Zero, wnd, @"XLMAIN", null))
                {
                    NativeMethods.GetWindowThreadProcessId(wnd, out uint processId);

                    var childHwnd = IntPtr.Zero;
                    // The callback overwrites childHwnd each time it matches, so the last EXCEL7
                    // child that gives an application object wins; zero means no usable child was
                    // found.
                    NativeMethods.EnumChildWindows(wnd, EnumChildWindowsCallback, ref childHwnd);
                    if (childHwnd != IntPtr.Zero)
                    {
                        var excelApplication = TryGetExcelApplicationFromWindowHandle(childHwnd);
                        // We require this to be non-null because the type we return will be a
                        // reference to a non-null Excel.Application object
                        if (excelApplication != null)
                        {
                            applicationsAndProcessIds.Add(
                                NotNullTuple.Create(excelApplication, processId));
                        }
                    }
                }

                // Grouping by process id leaves one entry per running instance, even when several
                // child windows point to the same instance.
                var groupedByProcessId = applicationsAndProcessIds.GroupBy(applicationAndProcessId => applicationAndProcessId.Item2);
                var uniqueApplicationsAndProcessIds = new List<NotNullTuple<Excel.Application, uint>>();
                foreach (var processGroup in groupedByProcessId)
                {
                    // Prefer the non-sandboxed result when application is in "display protected doc as preview" mode
                    Assert.That(processGroup != null, "processGroup != null");
                    // Several windows in one process can yield application objects; a
                    // non-sandboxed one is preferred, and the first is used only when every one is
                    // sandboxed.
                    var representativeApplication = processGroup.FirstOrDefault(applicationAndProcessId => !applicationAndProcessId.Item1.IsSandboxed)
                                                    ?? processGroup.First();
                    uniqueApplicationsAndProcessIds.Add(representativeApplication);
                    // Every duplicate that is not kept is released here, so each process ends up
                    // holding exactly one COM reference.
                    foreach (var applicationAndProcessId in processGroup.Where(applicationAndProcessId => applicationAndProcessId != representativeApplication))
                    {
                        Marshal.ReleaseComObject(applicationAndProcessId.Item1);
                    }
                }

                return uniqueApplicationsAndProcessIds;
            }
            catch (COMException ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex);
                // Any application objects collected before the failure are released before
                // rethrowing, so no COM references are left behind.
                foreach (var applicationAndProcessId in applicationsAndProcessIds)
                {
                    Marshal.ReleaseComObject(applicationAndProcessId.Item1);
                }

                throw new ExcelException($"Unable to access Excel. Please check that Excel is correctly installed.",
                    "Unknown error occurred. Error has been processed.");
            }
            catch (Exception ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex);
                foreach (var applicationAndProcessId in applicationsAndProcessIds)
                {
                    Marshal.ReleaseComObject(applicationAndProcessId.Item1);
                }

                throw new ExcelException($"Unable to access Excel. Please check that Excel is correctly installed.",
                    "Unknown error occurred. Error has been processed.");
            }
        }

        private Excel.Workbook OpenDocument(string inputFilePath, string? openingPassword)
        {
            ObjectDisposedException.ThrowIf(Disposed, this);

            var workbooks = _application!.Workbooks;
            Assert.That(workbooks != null, "Unable to open Excel. Please check that Excel is correctly installed. Application.Workbooks was null.");

            string fileExtension = inputFilePath.GetExtension();

            // CSV files cannot carry a password, so they open with an empty one; for other formats
            // a missing password is replaced by the placeholder, so a protected workbook fails to
            // open instead of waiting on a password prompt.
            openingPassword = fileExtension.IsAnyOf(_excelFileFormatsThatDoNotSupportPasswordProtection)
                ? String.Empty
                : String.IsNullOrEmpty(openingPassword) ? PasswordPlaceholder : openingPassword;

            var filename = inputFilePath;
            object passwordToEncryptWith = openingPassword!;

            var workbook = workbooks!.Open(
                filename,
                Type.Missing,
                true,
                Type.Missing,
                passwordToEncryptWith,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                Type.Missing,
                false,
                Type.Missing,
                Type.Missing
                );

            Assert.That(workbook != null, "Unable to open the workbook in Excel. Please check that the workbook isn't corrupted. Workbooks.Open() gave a null result.");
            return workbook!;
        }

        /// <summary>
        /// Validates whether the file can be converted to PDF successfully.
        /// </summary>
        /// <param name="originalFilePath">The path to the original file.</param>
        /// <param name="outputFilePath">The path to the output file.</param>
        /// <param name="password">The password for the document.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        public void Validate(string originalFilePath, string outputFilePath, string? password, CancellationToken? cancellationToken = null)
        {
            cancellationToken?.ThrowIfCancellationRequested();

            RetrySafely(() => SaveAsPasswordFreeFile(originalFilePath, outputFilePath, password));
        }

        private void SaveAsPasswordFreeFile(string originalFilePath, string saveAsFilePath, string? fileOpeningPassword)
        {
            var document = OpenDocument(originalFilePath, fileOpeningPassword);
            try
            {
                // Open the document, and save without a password.
                // If password protection means the file cannot be opened, the error will be handled and the document properly reported as password protected
                document.SaveAs(saveAsFilePath, Password: String.Empty);
            }
            catch (Exception ex)
            {
                _logger.Warn("Failed creating password-free copy, will make 2nd attempt", ex);
                // Attempt to save a new password-free version of the file
                document.Password = String.Empty;
                document.SaveCopyAs(saveAsFilePath);
                document.Password = fileOpeningPassword;
            }
            finally
            {
                // The workbook is closed without saving in every case, so the source file is never
                // changed.
                document.Close(false);
            }
        }

        /// <summary>
        /// Converts the given source file to PDF.
        /// </summary>
        /// <exception cref="ExcelException">
        /// Thrown if the PDF cannot be converted.
        /// </exception>
        /// <exception cref="ExcelIncorrectPasswordException">
        /// Thrown if the PDF cannot be converted because no or not the right password was supplied.
        /// </exception>
        public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath)
        {
            RetrySafely(() => PerformExportAsPdf(originalFilePath, outputPdfFilePath, string.Empty));
        }

        /// <summary>
        /// Converts the given source file to PDF.
        /// </summary>
        /// <exception cref="ExcelException">
        /// Thrown if the PDF cannot be converted.
        /// </exception>
        /// <exception cref="ExcelIncorrectPasswordException">
        /// Thrown if the PDF cannot be converted because no or not the right password was supplied.
        /// </exception>
        public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, string? password)
        {
            RetrySafely(() => PerformExportAsPdf(originalFilePath, outputPdfFilePath, password));
        }

        private void PerformExportAsPdf(string originalFilePath, string outputPdfFilePath, string? password)
        {
            var document = OpenDocument(originalFilePath, password);
            try
            {
                // Hide progress bars of export to PDF process.
                using (new WindowHider("CMsoProgressBarWindow"))
                {
                    _logger.Info("Invoking ExportAsFixedFormat()");
                    document.ExportAsFixedFormat(Excel.XlFixedFormatType.xlTypePDF, outputPdfFilePath, Excel.XlFixedFormatQuality.xlQualityStandard, IgnorePrintAreas: false, OpenAfterPublish: false);
                    _logger.Info("Completed ExportAsFixedFormat()");
                }
            }
            finally
            {
                _logger.Info("Closing workbook");
                document.Close(SaveChanges: false);
            }
        }

        /// <summary>
        /// Helper method to run the specified action, handling retries if required.
        /// </summary>
        private void RetrySafely(Action a)
        {
            // Only RpcServerUnavailableException triggers a retry, with one retry after 500 ms,
            // and the application is recreated before it.
            SafetyUtils.RetryOnException(new[] { typeof(RpcServerUnavailableException) },
                // RetryOnException lets exceptions stop the retry loop, so ensure this returns a value always.
                () =>
                {
                    // Lock to ensure this is thread safe; also ensure that DisplayAlerts and EnableEvents are always
                    // set back to their original values to prevent them sticking between operations.
                    lock (_lock)
                    {
                        RetrySafelyInternal(a);
                        // The lambda returns true because RetryOnException needs a value.
                        return true;
                    }
                },
                1,
                500,  // wait 500ms before retrying for RPC server exception or error message for temporarily erroneous state
                ReCreateApplication);
        }

        private void RetrySafelyInternal(Action a)
        {
            try
            {
                // Both settings are read before they are changed, so the finally block can restore
                // the caller's state even when the action throws.
                bool originalDisplayAlerts = _application!.DisplayAlerts;
                _application.DisplayAlerts = false; // disable dialogs
                bool originalEnableEvents = _application.EnableEvents;
                _application.EnableEvents = false; // prevent your macros from firing and causing other dialogs from appearing

                try
                {
                    a();
                }
                finally
                {
                    _application.DisplayAlerts = originalDisplayAlerts;
                    _application.EnableEvents = originalEnableEvents;
                }
            }
            catch (COMException ex)
            {
                _logger.Error("Error while converting to PDF", ex);
                switch (ex.ErrorCode)
                {
                    // This code covers both a corrupt file and a failed open. Only the message
                    // text tells them apart, and anything without the corruption wording is
                    // reported as a wrong password.
                    case -2146827284: // file not found / path not found, or file corrupted
                        {
                            // This check depends on Excel's English message text; a localised
                            // message always falls through to the password exception.
                            if (ex.Message.Contains("Verify that the file has not been corrupted"))
                            {
                                throw new ExcelException(ex.Message, ex);
                            }
                            throw new ExcelIncorrectPasswordException(ex);
                        }
                    // Any other COM error code falls through to the generic exception below.
                    case -2146822230: // filesystem permission or network issue
                        throw new ExcelException($"Excel cannot complete operation due to a file permission error.", ex);
                }

                string message = "Error processing a document";
                _logger.Error(message, ex);
                throw new ExcelException(message, ex);
            }
        }

        /// <summary>
        /// Returns workbooks, and profiling info to know how it was determined to change our converstion process.
        /// e.g. if a workbook was open because Excel is in Protected View as a preview of an email attachment, rather than an active application.
        /// </summary>
        private List<TResult> GetOpenWorkbooks<TResult>(Func<Excel.Workbook, ViewMode, TResult> selector)
        {
            try
            {
                var workbooks = _application!.Workbooks;
                Assert.That(workbooks != null, "Unable to access Excel. Please check that Excel is correctly installed. Application.Workbooks was null.");
                var protectedViewWindows = _application.ProtectedViewWindows;
                Assert.That(protectedViewWindows != null, "Unable to access Excel. Please check that Excel is correctly installed. Application.ProtectedViewWindows was null.");

                // Enumeration is deferred, so COM failures surface inside the loop below and are
                // caught by the handlers here.
                var editableWorkbooks = workbooks!.Cast<Excel.Workbook>().Distinct()
                    .Select(workbook => workbook);
                var protectedWorkbooks = protectedViewWindows!.Cast<Excel.ProtectedViewWindow>()
                    .Distinct()
                    .Select(protectedViewWindow => protectedViewWindow.Workbook);
                // Workbooks in the normal collection inherit the application's sandbox state,
                // while those reached through protected-view windows are always marked Protected.
                var applicationViewMode = _application.IsSandboxed ? ViewMode.Protected : ViewMode.Editable;

                var workbooksAndViewMode = editableWorkbooks
                    .Select(document => NotNullTuple.Create(document, applicationViewMode))
                    .Concat(protectedWorkbooks.Select(document => NotNullTuple.Create(document, ViewMode.Protected)));

                var result = new List<TResult>();

                foreach (var workbookAndViewMode in workbooksAndViewMode)
                {
                    result.Add(selector(workbookAndViewMode.Item1, workbookAndViewMode.Item2));
                }

                return result;
            }
            catch (InvalidCastException ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex);
                throw new ExcelException("Unable to access an Excel workbook.", "Encountered InvalidCastException - this shouldn't happen.");
            }
            catch (COMException ex)
            {
                // A busy server gets the same exception as other failures, but it is not logged.
                if (ex.ErrorCode == -2147417846) // RPC_E_SERVERCALL_RETRYLATER
                {
                    throw new ExcelException("Unable to get open Excel workbooks.", ex);
                }

                _logger.Error("An error occurred processing open Excel workbooks.", ex);
                throw new ExcelException("Unable to get open Excel workbooks.", ex);
            }
        }

        /// <summary>
        /// Get the active workbook if the application is in the foreground (not in protected view from another program).
        /// </summary>
        private IEnumerable<ExcelWorkbook> GetOpenWorkbooksAlsoWhenProtected()
        {
            // The foreground window's process is compared with this instance to decide whether an
            // active workbook can be trusted.
            _ = NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), out uint foregroundProcessId);

            // The value uint.MaxValue stays in place only for a sandboxed instance with no known
            // process id, and then no active workbook is taken.
            uint localApplicationProcessId = uint.MaxValue;
            if (_processId != null)
            {
                localApplicationProcessId = _processId.Value;
            }
            else if (!_application!.IsSandboxed)
            {
                // Hwnd is read only when the instance is not sandboxed; instances from
                // GetAllExisting carry their process id already.
                _ = NativeMethods.GetWindowThreadProcessId(new IntPtr(_application.Hwnd), out localApplicationProcessId);
            }

            Excel.Workbook? workbook = null;
            if (localApplicationProcessId == foregroundProcessId)
            {
                // If app is active/in foreground then might not be in normal Editingmode, so check for active window
                // In some cases, either of these may throw an exception (such is the half-baked nature of the API),
                // e.g. if wrong password was provided, the file was not recognised as an office file.
                try
                {
                    var activeWorkbook = _application!.ActiveWorkbook;
                    if (activeWorkbook != null)
                    {
                        workbook = activeWorkbook;
                    }
                }
                catch (COMException)
                {
                }

                // This runs after ActiveWorkbook, so an active protected-view workbook overrides
                // the editable one.
                try
                {
                    var protectedViewWindow = _application!.ActiveProtectedViewWindow;
                    if (protectedViewWindow != null)
                    {
                        var protectedWorkbook = protectedViewWindow.Workbook;
                        if (protectedWorkbook != null)
                        {
                            workbook = protectedWorkbook;
                        }
                    }
                }
                catch (COMException)
                {
                }
            }

            // Only a workbook that was found in the foreground instance is flagged as active; when
            // none was found, every entry reports false.
            return GetOpenWorkbooks((openWorkbook, viewMode) => new ExcelWorkbook(
                openWorkbook.FullName,
                openWorkbook.Name,
                viewMode == ViewMode.Protected,
                openWorkbook.ReadOnly,
                openWorkbook == workbook,
                openWorkbook.Saved,
                _application!.Version));
        }

        /// <summary>
        /// Static utility of getting info of all open workbooks.
        /// </summary>
        public static IReadOnlyCollection<ExcelWorkbook> GetAllCurrentlyOpenWorkbooks()
        {
            IReadOnlyList<ExcelApplication> excelApplications = GetAllExisting();
            var results = new List<ExcelWorkbook>();
            try
            {
                foreach (var excelApplication in excelApplications)
                {
                    results.AddRange(excelApplication.GetOpenWorkbooksAlsoWhenProtected());
                }

                return results;
            }
            finally
            {
                // Each wrapper is disposed even if listing fails, which releases its COM reference
                // and quits only hidden instances with nothing open.
                foreach (var excelApplication in excelApplications)
                {
                    excelApplication.Dispose();
                }
            }
        }

        /// <summary>
        /// Calls the Quit method and releases the object.
        /// </summary>
        /// <param name="disposing">
        /// TRUE if the Dispose method was called by the developer; FALSE if it was called by the destructor.
        /// </param>
        /// <exception cref="ObjectDisposedException">
        /// Thrown if the object is disposed.
        /// </exception>
        /// <exception cref="ExcelException">
        /// Thrown if a COM exception occurs.
        /// </exception>
        protected override void PerformDispose(bool disposing)
        {
            // When called from the finalizer after the object was already released, there is
            // nothing left to do.
            if (!disposing && _application == null)
            {
                return;
            }

            Assert.That(_application != null, "_application != null");
            try
            {
                // Excel is quit only when it is hidden and has no workbooks or protected-view
                // windows open. A visible instance, or one the user has files in, is only
                // released.
                if (!_application!.Visible)
                {
                    var workbooks = _application!.Workbooks;
                    var protectedViewWindows = _application!.ProtectedViewWindows;
                    if (workbooks == null || workbooks.Count == 0)
                    {
                        if (protectedViewWindows == null || protectedViewWindows.Count == 0)
                        {
                            _application.DisplayAlerts = false;
                            _application.Quit();
                        }
                    }
                }

                // The reference is released and cleared even when Quit is skipped, so a later
                // dispose finds nothing to release.
                Marshal.ReleaseComObject(_application);
                _application = null;
            }
            catch (Exception ex)
            {
                // Errors during dispose are reported but never thrown, so disposal cannot fail in
                // its caller.
                ExceptionsPubSub.Instance.RequestHandling(ex);
            }
        }
    }
}
