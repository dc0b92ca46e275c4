/*
 * Prints a file through the Windows print dialog: PDFs are read as bytes directly, while other
 * files are first converted to PDF by a conversion request sent through the runners service. The
 * bytes are loaded with PDFium and wrapped in a print document. Run shows the dialog inside the
 * dispatcher wrapper and uses a resolved window handle as its owner when one exists; otherwise it
 * starts a background poll that looks for this process's "Print" dialog and brings it forward.
 * Print does every step on the calling thread, while PrintAsync reads or converts on the caller
 * and hands only the dialog and printing to a task.
 */
namespace Lornetec.CompareTool.ComparisonDisplay
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Drawing.Printing;
    using Lornetec.CompareRunner;
    using Lornetec.CompareRunner.Messages;
    using Lornetec.CompareRunner.PDFCompare;
    using Lornetec.Culture;
    using Lornetec.CompareTool.CustomControls;
    using Lornetec.PDF.PDFium;
    using Lornetec.Utilities.NetFramework;
    using Lornetec.Utilities.NetFramework.Extensions;
    using Lornetec.Utilities.NetFramework.Windows;
    using Lornetec.Utilities.NetStandard;
    using Lornetec.Utilities.NetStandard.ExceptionHandling;
    using Lornetec.Utilities.NetStandard.Extensions;
    using Lornetec.Utilities.NetStandard.Files;

    public class PrintService : IPrintService
    {
        #region private fields

        private readonly IDispatcherWrapper dispatcherWrapper;
        private readonly IDialogService dialogService;
        private readonly IRunnersService runnersService;

        #endregion

        #region ctor

        public PrintService(
            IDialogService dialogService,
            IDispatcherWrapper dispatcherWrapper,
            IRunnersService runnersService)
        {
            this.dialogService = dialogService;
            this.dispatcherWrapper = dispatcherWrapper;
            this.runnersService = runnersService;
        }

        #endregion

        /// <summary>
        /// Shows the print dialog for the given PDF bytes and prints only when the user confirms,
        /// with everything done inside dispatcherWrapper.Run. Any exception thrown out of that call
        /// is caught here, passed to ProcessException and turned into a retry warning, so callers
        /// never see one from this method.
        /// </summary>
        private void Run(byte[] data)
        {
            try
            {
                this.dispatcherWrapper.Run(() =>
                {
                    // A non-zero handle both raises that window and becomes the dialog owner
                    // below; zero leads to the unowned dialog with the polling fallback.
                    IntPtr ownerHwnd = WindowDialogHelper.ResolveDialogOwnerHwnd();
                    if (ownerHwnd != IntPtr.Zero)
                    {
                        ownerHwnd.BringWindowHandleToFront();
                    }

                    // Print is called inside both using scopes, before the PDFium document and the
                    // print document wrapping it are disposed; a cancelled dialog disposes them
                    // without printing.
                    using (PDFiumDocument pdfiumDocument = PDFiumDocument.Load(data, null))
                    {
                        using (PDFPrintDocument pdfDocument = new PDFPrintDocument(pdfiumDocument))
                        {
                            // Only page ranges can be chosen, since current page, selection and
                            // print-to-file are turned off; setting Document makes the dialog
                            // apply the chosen printer settings to the PDF print document.
                            PrintDialog dialog = new PrintDialog
                            {
                                AllowCurrentPage = false,
                                AllowSelection = false,
                                AllowSomePages = true,
                                AllowPrintToFile = false,
                                Document = pdfDocument,
                            };

                            DialogResult result;
                            if (ownerHwnd != IntPtr.Zero)
                            {
                                result = dialog.ShowDialog(new OwnerWindow(ownerHwnd));
                            }
                            else
                            {
                                // The poll is started before ShowDialog because ShowDialog blocks
                                // until the dialog closes; running on its own task, it can find
                                // the dialog while it is open.
                                Task.Run(() => BringDialogToForegroundFallback());
                                result = dialog.ShowDialog();
                            }

                            // Any other result, such as Cancel, prints nothing.
                            if (result == DialogResult.OK)
                            {
                                pdfDocument.Print();
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ex.ProcessException();
                this.dialogService.Warn(Messages.Warn_Print_TryAgain);
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        /// <summary>
        /// Polls up to 20 times, sleeping 100 ms before each try, so about two seconds in all, for
        /// a visible Print dialog of this process, and brings the first one found to the foreground
        /// before stopping. If none appears it gives up silently, and any exception is swallowed as
        /// well.
        /// </summary>
        private static void BringDialogToForegroundFallback()
        {
            try
            {
                uint ourProcessId = (uint)Environment.ProcessId;
                for (int attempt = 0; attempt < 20; attempt++)
                {
                    System.Threading.Thread.Sleep(100);
                    IntPtr found = TryFindDialogFromAnyThread(ourProcessId);
                    if (found != IntPtr.Zero && IsWindowVisible(found))
                    {
                        SetForegroundWindow(found);
                        return;
                    }
                }
            }
            catch
            {
                // best-effort
            }
        }

        private static IntPtr TryFindDialogFromAnyThread(uint ourProcessId)
        {
            // "#32770" is the standard Windows dialog box class; FindWindow returns only the first
            // top-level match, so when that match belongs to another process this returns zero.
            IntPtr hwnd = FindWindow("#32770", "Print");
            if (hwnd != IntPtr.Zero)
            {
                uint pid;
                GetWindowThreadProcessId(hwnd, out pid);
                if (pid == ourProcessId) return hwnd;
            }
            return IntPtr.Zero;
        }


        #region IPrintService implementation

        /// <summary>
        /// A missing file shows an error and prints nothing. Files for which IsPdf is true go to
        /// Run as read; other files are converted, and the converted output file is read and
        /// printed, all on the calling thread, so this returns only after the dialog closes.
        /// </summary>
        public void Print(string filePath)
        {
            if (!File.Exists(filePath))
            {
                this.dialogService.Error(Messages.Error_FileNotFound);
            }
            else if (filePath.IsPdf())
            {
                this.Run(File.ReadAllBytes(filePath));
            }
            else
            {
                try
                {
                    // The request carries ComparisonId.Null and targets the pdf extension; the
                    // response's OutputFilePath names the converted file that is read next.
                    var request = new ConversionRequest(ComparisonId.Null)
                    {
                        OriginalFilePath = (FilePath)filePath,
                        TargetExtension = FileExtension.pdf
                    };

                    var response = this.runnersService.Run<ConversionResponse>(request);
                    this.Run(File.ReadAllBytes(response.OutputFilePath));
                }
                catch (Exception e)
                {
                    this.dialogService.Warn(Messages.Warn_Print_TryAgain);
                    e.ProcessException();
                }
            }
        }

        /// <summary>
        /// Unlike Print, only Run is moved to a pool task: the file check, read and conversion
        /// still run on the caller, and the method returns once the bytes are ready, before the
        /// dialog appears. Failures up to that point warn and return without starting the task.
        /// </summary>
        public void PrintAsync(string filePath)
        {
            if (!File.Exists(filePath))
            {
                this.dialogService.Error(Messages.Error_FileNotFound);
                return;
            }

            byte[] data;

            if (filePath.IsPdf())
            {
                data = File.ReadAllBytes(filePath);
            }
            else
            {
                try
                {
                    var request = new ConversionRequest(ComparisonId.Null)
                    {
                        OriginalFilePath = (FilePath)filePath,
                        TargetExtension = FileExtension.pdf
                    };

                    var response = this.runnersService.Run<ConversionResponse>(request);
                    data = File.ReadAllBytes(response.OutputFilePath);
                }
                catch (Exception e)
                {
                    this.dialogService.Warn(Messages.Warn_Print_TryAgain);
                    e.ProcessException();
                    return;
                }
            }

            // data is always assigned here, because the conversion catch returns. Run already
            // handles its own exceptions; this catch covers anything escaping it.
            Task.Run(() =>
            {
                try
                {
                    this.Run(data);
                }
                catch (Exception e)
                {
                    e.ProcessException();
                    this.dialogService.Warn(Messages.Warn_Print_TryAgain);
                }
            });
        }

        #endregion

        /// <summary>
        /// The owner window of the print dialog, given by its native handle.
        /// </summary>
        private sealed class OwnerWindow : IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                this.Handle = handle;
            }

            /// <summary>
            /// ShowDialog reads this handle to parent the dialog to the native window.
            /// </summary>
            public IntPtr Handle { get; }
        }
    }
}
