using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Lornetec.Office.Word;

using Lornetec.Office.Outlook;



namespace Lornetec.Office.Outlook
{
    /// <summary>
    /// Represents an instance of a Microsoft Outlook COM object.
    /// </summary>
    public class OutlookApplication : Utilities.NetStandard.Disposable.DisposableBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OutlookApplication));
        private static readonly object SyncRoot = new object();
        private static int _countOfOutlookApplicationInstances;

        private Microsoft.Office.Interop.Outlook.Application _application;

        private readonly uint? _processId;
        private readonly bool _ignoreQuit;
        private static bool isMessageFilterRegistered = false;

        // Match non-standard XML header at beginning, e.g. <?xml version="1.0"... ?>
        private static readonly Regex s_RemoveXmlDeclarationRegex =
            new Regex(@"^\s*<\?xml.*?\?>\s*", RegexOptions.Singleline);

        // Extract body inner HTML (ignore head styles entirely)
        private static readonly Regex s_ExtractBodyRegex =
            new Regex(@"<body[^>]*>([\s\S]*?)</body>", RegexOptions.IgnoreCase);

        // Extract any <style> blocks (we'll inject them into a new <head>)
        private static readonly Regex s_ExtractStyleBlocksRegex =
            new Regex(@"<style[^>]*>[\s\S]*?</style>", RegexOptions.IgnoreCase);

        /// <summary>
        /// Returns a flag indicating whether this host machine has Outlook installed.
        /// </summary>
        public static bool IsOutlookInstalled()
        {
            try
            {
                const string outlookProgId = "Outlook.Application";

                // GetTypeFromProgID returns null for a ProgID that is not registered, so a missing
                // Outlook registration gives false instead of an exception.
                var officeType = Type.GetTypeFromProgID(outlookProgId);

                return officeType != null;
            }
            catch (Exception exception)
            {
                Logger.Warn(exception);
                return false;
            }
        }

        private OutlookApplication(Microsoft.Office.Interop.Outlook.Application application, uint? processId = null)
        {
            Assert.That(application != null);
            // Every constructed instance sets _ignoreQuit to true, so PerformDispose only releases
            // the COM reference and never quits Outlook.
            _ignoreQuit = true;
            _application = application;
            _processId = processId;
        }

        /// <summary>
        /// Gets an instance of an Outlook Object. Note that the object neeeds to be disposed of after use,
        /// so make sure and wrap it in a using statement/block.
        /// </summary>
        /// <returns>A new (or existing) instance of an Outlook Object.</returns>
        public static OutlookApplication GetOrCreate()
        {
            // The lock covers both the lookup and the creation, so two concurrent callers cannot
            // each start a new Outlook process.
            lock (SyncRoot)
            {
                var existingLiveApp = TryGetExistingLiveOutlookInstance();
                if (existingLiveApp != null)
                {
                    return existingLiveApp;
                }

                var newApp = CreateNewOutlookInstance();

                // Only newly created instances are counted. Attaching to an already running
                // Outlook leaves the counter unchanged.
                _countOfOutlookApplicationInstances++;
                return new OutlookApplication(newApp);
            }
        }

        private static OutlookApplication TryGetExistingLiveOutlookInstance()
        {
            var outlookApp = TryGetActiveOutlookAppForCurrentOrOtherUser();
            // An attached instance also has _ignoreQuit set, so disposing it never calls Quit on a
            // user's running Outlook.
            if (outlookApp != null) return new OutlookApplication(outlookApp);

            return null;
        }

        private static Microsoft.Office.Interop.Outlook.Application CreateNewOutlookInstance()
        {
            // The message filter is registered at most once while the flag is set. A failed
            // registration leaves the flag false, so the next creation tries again.
            if (!isMessageFilterRegistered)
            {
                isMessageFilterRegistered = MessageFilter.Register();
            }

            // Use late binding to guarantee the same type as the one in NativeMethods.GetActiveObject()
            Type outlookAppType = Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046"));
            try
            {
                return (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(outlookAppType);
            }
            catch (COMException cex)
            {
                Logger.Error("Unable to start Outlook.", cex);
                throw new OutlookException(
                    "Unable to start Outlook. Please check if Outlook is correctly installed.", cex);
            }
            catch (Exception exception)
            {
                ExceptionHandling.ExceptionsPubSub.Instance.RequestHandling(exception, ExceptionHandling.LogLevel.Error);
                throw new OutlookException(
                    "Unable to start Outlook. Please check if Outlook is correctly installed.",
                    "Unknown error occurred. Error has been processed.");
            }
        }

        private static Microsoft.Office.Interop.Outlook.Application TryGetActiveOutlookAppForCurrentOrOtherUser()
        {
            try
            {
                return (Microsoft.Office.Interop.Outlook.Application)NativeMethods.GetActiveObject("Outlook.Application");
            }
            catch (COMException cex)
            {
                // MK_E_UNAVAILABLE means no Outlook instance is running. Returning null tells
                // GetOrCreate to start a new one instead of treating this as an error.
                if (cex.ErrorCode == unchecked((int)0x800401E3))
                {
                    // MK_E_UNAVAILABLE: Object not registered. Nothing active.
                    return null; // Return a special value for the caller to know
                }

                ExceptionHandling.ExceptionsPubSub.Instance.RequestHandling(cex, ExceptionHandling.LogLevel.Error);
                throw new OutlookException(
                    "Unable to access Outlook. Please check if Outlook is correctly installed.",
                    "Unknown error occurred. Error has been processed.");
            }
            catch (Exception exception)
            {
                ExceptionHandling.ExceptionsPubSub.Instance.RequestHandling(exception, ExceptionHandling.LogLevel.Error);
                throw new OutlookException(
                    "Unable to access Outlook. Please check if Outlook is correctly installed.",
                    "Unknown error occurred. Error has been processed.");
            }
        }

        /// <summary>
        /// Creates a new Outlook email and attaches the files.
        /// </summary>
        /// <param name="paths">File paths of the attachments.</param>
        /// <param name="emailSubject">Email subject.</param>
        /// <param name="message">Email message/body.</param>
        /// <param name="emailTo">Email recipient(s).</param>
        /// <param name="messageIsHtml">Plain text or HTML message.</param>
        public void CreateEmailWithAttachments(IEnumerable<FilePath> paths,
                                               string emailSubject = null, string message = null, string emailTo = null,
                                               bool? messageIsHtml = false)
        {
            // Each attachment is shown under its own file name. This overload hands its arguments
            // to the tuple overload, whose parameter order differs (messageIsHtml comes before
            // emailTo).
            var attachments = paths.Select(p => (p, p.Name));
            CreateEmailWithAttachments(attachments, emailSubject, message, messageIsHtml, emailTo);
            // (p, p.Name) automatically creates (FilePath, FileName)
        }

        /// <summary>
        /// Creates a new Outlook email and attaches the files.
        /// </summary>
        /// <param name="attachments">Collection of files to be attached.</param>
        /// <param name="emailSubject">Email subject.</param>
        /// <param name="message">Email message/body.</param>
        /// <param name="messageIsHtml">To use HTML for message or not.</param>
        /// <param name="emailTo">The recipients. More than one should be separated by semicolons.</param>
        public void CreateEmailWithAttachments(IEnumerable<(FilePath, FileName)> attachments,
                                               string emailSubject = null, string message = null, bool? messageIsHtml = false,
                                               string emailTo = null)
        {
            Logger.Info($"[Outlook] CreateEmailWithAttachments: start | html={messageIsHtml == true}");

            // PrepareMail displays the item before attachments are added, so the attachments
            // appear in a draft that is already open.
            var mail = PrepareMail(emailSubject, message, messageIsHtml == true, emailTo);

            Logger.Info("[Outlook] CreateEmailWithAttachments: PrepareMail returned. Adding attachments...");

            foreach (var (fullPath, fileName) in attachments)
            {
                try
                {
                    // If PIA is healthy:
                    Logger.Info("[Outlook] Adding attachment (strongly-typed)");
                    mail.Attachments.Add(fullPath.ToString(),
                        Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue,
                        Type.Missing,
                        fileName.ToString());
                    Logger.Info("[Outlook] Attachment added (strongly-typed)");
                }
                catch (COMException ex)
                {
                    // Something is off with PIA proxy; fallback to late-bound numeric enum
                    // This mirrors Display's workaround.
                    Logger.Warn($"[Outlook] Attachment add failed (strongly-typed). Falling back to late-bound numeric enum. HResult=0x{ex.HResult:X8} | {ex.Message}");

                    // This repeats the add through IDispatch with the numeric value 1 instead of
                    // the PIA enum. An exception on this retry is not caught and ends the whole
                    // attachment loop.
                    dynamic dyn = mail;
                    dyn.Attachments.Add(fullPath.ToString(),
                        1, // OlAttachmentType.olByValue
                        Type.Missing,
                        fileName.ToString());

                    Logger.Info("[Outlook] Attachment added (late-bound)");
                }
            }

            Logger.Info("[Outlook] Activating Inspector...");
            // Brings the draft's window to the front after all attachments have been added.
            mail.GetInspector.Activate();
            Logger.Info("[Outlook] Inspector activated.");
        }

        // ===================== helpers =====================

        /// <summary>Retries the action on transient COM errors (aborted, busy or rejected calls).</summary>
        private static T TryInvokeWithRetry<T>(Func<T> action, int retries = 20, int delayMs = 50)
        {
            // Makes retries - 1 guarded attempts and then one unguarded attempt, so retries=20
            // means at most 20 calls and about 19 × 50 ms = 950 ms of sleeping. Only the three
            // listed HRESULTs are retried; any other exception propagates at once.
            for (int i = 0; i < retries - 1; i++)
            {
                try
                {
                    return action();
                }
                catch (COMException cex) when (
                    cex.ErrorCode == -2147467260 || // E_ABORT (0x80004004)
                    cex.ErrorCode == -2147417846 || // RPC_E_SERVERCALL_RETRYLATER (server busy)
                    cex.ErrorCode == -2147418111)   // RPC_E_CALL_REJECTED
                {
                    Thread.Sleep(delayMs);
                }
            }

            // last attempt (let caller handle exceptions)
            return action();
        }

        /// <summary>Wait until Inspector reports a Word editor (IsWordMail + WordEditor loop).</summary>
        private static void EnsureWordEditorReady(Microsoft.Office.Interop.Outlook.Inspector insp, int totalWaitMs = 5000)
        {
            var sw = Stopwatch.StartNew();
            // Polls every 50 ms for up to totalWaitMs (5000 ms by default, so about 100 polls).
            // COMExceptions during the poll are treated as not ready yet.
            while (sw.ElapsedMilliseconds < totalWaitMs)
            {
                try
                {
                    if (insp.IsWordMail())
                    {
                        _ = insp.WordEditor;
                        return;
                    }
                }
                catch (COMException)
                {
                    // ignore and retry
                }
                Thread.Sleep(50);
            }
            // nudge once more in case the editor materialized exactly at timeout
            _ = insp.WordEditor;
        }

        /// <summary>Builds a sanitized, complete HTML document in a temporary file.</summary>
        private static TempFile MakeCompleteHtml(string raw)
        {
            // A null input becomes an empty string, so the regexes never receive null.
            if (string.IsNullOrEmpty(raw)) raw = "";

            // 1) Remove non-standard XML declaration
            raw = s_RemoveXmlDeclarationRegex.Replace(raw, "");

            // 2) Collect any <style> blocks (dedupe)
            var styleBlocks = s_ExtractStyleBlocksRegex.Matches(raw)
                                                      .Cast<Match>()
                                                      .Select(m => m.Value)
                                                      .Distinct()
                                                      .ToList();

            // 3) Extract <body> inner HTML (if present); else use the entire raw
            var bodiesInner = s_ExtractBodyRegex.Matches(raw)
                                               .Cast<Match>()
                                               .Select(m => m.Groups[1].Value)
                                               .Where(s => !string.IsNullOrWhiteSpace(s))
                                               .ToList();

            // When the input has no <body>, or only whitespace-only bodies, the whole input is
            // used as body content. Any <style> blocks in it then appear in both head and body.
            if (!bodiesInner.Any())
            {
                // If there's no <body>, the content is a fragment or already just body content
                bodiesInner.Add(raw);
            }

            // 4) Rebuild a clean, single-shot document
            var bob = new StringBuilder();
            bob.AppendLine("<!DOCTYPE html>");
            bob.AppendLine("<html>");
            bob.AppendLine("<head>");
            bob.AppendLine("  <meta charset=\"utf-8\"/>");
            foreach (var style in styleBlocks)
            {
                bob.AppendLine(style);
            }
            bob.AppendLine("</head>");
            bob.AppendLine("<body>");
            // When there are several non-empty <body> sections, their inner HTML is joined in
            // order into one body.
            foreach (var inner in bodiesInner)
            {
                bob.AppendLine(inner);
            }
            bob.AppendLine("</body>");
            bob.AppendLine("</html>");

            var sanitized = bob.ToString();
            // Word's Range.InsertFile needs a file on disk, so the document is written to a temp
            // file. Callers dispose it with 'using'.
            return TempFileFactory.Default.FromContent("mailcontent.htm", sanitized);
        }

        private static string BuildHtmlBodyContent(string message, bool messageIsHtml)
        {
            // Empty or whitespace messages produce an empty but complete HTML document, so
            // HTMLBody is always set to a valid document.
            if (string.IsNullOrWhiteSpace(message))
                return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"/></head><body></body></html>";

            if (messageIsHtml)
            {
                // The content goes through the same sanitizing step as the Word-insert path, by
                // writing the temp file and reading it back, so both paths produce the same HTML.
                using var tempFile = MakeCompleteHtml(message).AsDisposable();

                return File.ReadAllText((string)tempFile.FilePath);
            }
            else
            {
                // Plain text -> HTML, preserving newlines
                var safe = System.Web.HttpUtility.HtmlEncode(message).Replace("\n", "<br/>");
                return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"/></head><body>" + safe + "</body></html>";
            }
        }

        /// <summary>Late-bound fallback (PIA broken): create/fill/display via IDispatch.</summary>
        private static dynamic PrepareMail_LateBound(
            string emailSubject, string message, bool messageIsHtml, string emailTo)
        {
            var outlookType = Type.GetTypeFromProgID("Outlook.Application")
                ?? throw new OutlookException(
                    "Unable to access Outlook. Please check if Outlook is correctly installed.",
                    "Outlook.Application ProgID not found.");

            // This starts or attaches to Outlook through a new late-bound instance, not through
            // _application, so this path works without the PIA-typed object.
            dynamic outlookApp = Activator.CreateInstance(outlookType);
            dynamic mail = outlookApp.CreateItem(0); // olMailItem

            if (!string.IsNullOrWhiteSpace(emailTo))
                mail.To = emailTo;

            // Guard vs empty/whitespace subject
            mail.Subject = string.IsNullOrWhiteSpace(emailSubject) ? "Comparison results" : emailSubject;
            string html = BuildHtmlBodyContent(message, messageIsHtml);

            mail.BodyFormat = 2; // olFormatHTML
            mail.HTMLBody = html;

            // Display() runs after HTMLBody is set, so any signature Outlook adds is not
            // overwritten by this code.
            mail.Display(); // Outlook injects signature at top; avoid writing into Word.Document.
            try
            {
                // Best effort strong cast, still PIA-free if this line fails.
                return (Microsoft.Office.Interop.Outlook.MailItem)mail;
            }
            catch
            {
                // If strong cast fails (very unusual), return the late-bound item as it is.
                return mail;
            }
        }

        protected override void PerformDispose(bool disposing)
        {
            // A finalizer call after the application has already been released returns early, so
            // the assert is not hit twice.
            if (!disposing && _application == null) return;
            Assert.That(_application != null);

            if (isMessageFilterRegistered)
            {
                // The flag is cleared only when Revoke succeeds, which keeps a later
                // CreateNewOutlookInstance from registering the filter a second time.
                isMessageFilterRegistered = !MessageFilter.Revoke();
            }

            try
            {
                if (!_ignoreQuit)
                {
                    _application.Quit();
                }
                // The reference is released even though Quit is skipped. _application is set to
                // null only if both calls succeed.
                Marshal.ReleaseComObject(_application);
                _application = null;
            }
            catch (Exception exception)
            {
                ExceptionHandling.ExceptionsPubSub.Instance.RequestHandling(exception, ExceptionHandling.LogLevel.Error);
            }
        }

        /// <summary>
        /// PIA-based path inserting the message above the signature, with HTMLBody and late-bound fallbacks.
        /// </summary>
        private dynamic PrepareMail(string emailSubject, string message, bool messageIsHtml,
                                    string emailTo)
        {
            Logger.Info($"[Outlook] PrepareMail: start | subject='{emailSubject}', to='{emailTo}', html={messageIsHtml}");

            // Preferred path: Insert INTO Word.Document BEFORE signature (keeps signature intact)
            try
            {
                Logger.Info("[Outlook] PrepareMail: creating MailItem via PIA...");
                var mail = (Microsoft.Office.Interop.Outlook.MailItem)_application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                Logger.Info("[Outlook] PrepareMail: MailItem created (PIA).");

                if (!string.IsNullOrWhiteSpace(emailTo)) mail.To = emailTo;
                mail.Subject = string.IsNullOrWhiteSpace(emailSubject) ? "Comparison results" : emailSubject;
                mail.BodyFormat = Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML;

                // Let Outlook apply the signature by displaying the item
                Logger.Info("[Outlook] PrepareMail: Display() to let Outlook inject signature.");
                // Display() has to run before the Inspector and WordEditor are read. Outlook adds
                // the signature when the item is shown, and the Word editor may not exist until
                // then.
                mail.Display(); // creates Inspector if needed

                Logger.Info("[Outlook] PrepareMail: acquiring Inspector (with retry)...");
                var insp = TryInvokeWithRetry(() => mail.GetInspector);
                Logger.Info("[Outlook] PrepareMail: Inspector acquired. Waiting for Word editor to be ready...");
                EnsureWordEditorReady(insp);            // wait till IsWordMail()/WordEditor ready
                Logger.Info("[Outlook] PrepareMail: Word editor ready.");

                // The Word.Document cast is retried as well, because WordEditor can still fail
                // with busy or rejected errors right after EnsureWordEditorReady returns.
                var wordDoc = TryInvokeWithRetry(() => (Microsoft.Office.Interop.Word.Document)insp.WordEditor); // retry getting wrapper
                // The empty range at offset 0 marks the start of the displayed body, which is
                // ahead of the signature Outlook inserted during Display(), so new content goes
                // above the signature and leaves it in place.
                var range = wordDoc.Range(0, 0); // start of body — signature intentionally skipped
                Logger.Info("[Outlook] PrepareMail: got Word.Document and top Range(0,0).");

                if (!string.IsNullOrWhiteSpace(message))
                {
                    if (messageIsHtml)
                    {
                        Logger.Info("[Outlook] PrepareMail: inserting HTML via Range.InsertFile (preserve signature)...");

                        // Build a sanitized, complete HTML on disk for Word HTML import
                        using var tempFile = MakeCompleteHtml(message).AsDisposable();
                        range.InsertFile((string)tempFile.FilePath, Type.Missing, false, false, false);
                        // InsertAfter extends the range, so the line break lands between the
                        // imported HTML and the signature.
                        range.InsertAfter(Environment.NewLine);

                        Logger.Info("[Outlook] PrepareMail: HTML inserted via Word DOM.");
                    }
                    else
                    {
                        Logger.Info("[Outlook] PrepareMail: inserting plain text via Range.InsertBefore...");
                        // InsertBefore at offset 0 places the text ahead of the signature. The
                        // trailing newline keeps the signature on its own line.
                        range.InsertBefore(message + Environment.NewLine);
                        Logger.Info("[Outlook] PrepareMail: plain text inserted.");
                    }
                }
                else
                {
                    Logger.Info("[Outlook] PrepareMail: no message provided; skipping content insert.");
                }

                Logger.Info("[Outlook] PrepareMail: returning MailItem (PIA+Word path).");
                return mail;
            }
            catch (COMException comEx)
            {
                Logger.Warn($"[Outlook] PrepareMail: COMException on PIA+Word path. Will try fallback (keep signature may not be possible). HResult=0x{comEx.HResult:X8} | {comEx.Message}");
            }
            catch (InvalidCastException castEx) when (castEx.HResult == unchecked((int)0x8002802B)) // TYPE_E_ELEMENTNOTFOUND
            {
                Logger.Warn($"[Outlook] PrepareMail: InvalidCastException TYPE_E_ELEMENTNOTFOUND (broken PIAs/registration). Falling back to late-bound. HResult=0x{castEx.HResult:X8}");
                return PrepareMail_LateBound(emailSubject, message, messageIsHtml, emailTo);
            }
            catch (InvalidCastException castEx)
            {
                Logger.Warn($"[Outlook] PrepareMail: InvalidCastException on PIA path. Falling back to late-bound. HResult=0x{castEx.HResult:X8} | {castEx.Message}");
                return PrepareMail_LateBound(emailSubject, message, messageIsHtml, emailTo);
            }

            // -------------------------------------------------------------------------
            // Fallback #1: PIA with NO Word edit (signature intentionally left untouched).
            // We DO NOT write our body into wordDoc; we just set HTMLBody and Display.
            try
            {
                Logger.Info("[Outlook] PrepareMail: fallback #1 — PIA no-signature path (overwrite HTMLBody).");
                var mail = (Microsoft.Office.Interop.Outlook.MailItem)_application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);

                if (!string.IsNullOrWhiteSpace(emailTo)) mail.To = emailTo;
                mail.Subject = string.IsNullOrWhiteSpace(emailSubject) ? "Comparison results" : emailSubject;

                var htmlBody = BuildHtmlBodyContent(message, messageIsHtml);

                // Setting HTMLBody *overwrites/removes* signature; that's acceptable here.
                mail.BodyFormat = Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML;
                // Setting HTMLBody after BodyFormat replaces the whole body, signature included,
                // so this path sends the message without a signature.
                mail.HTMLBody = htmlBody;

                Logger.Info("[Outlook] PrepareMail: HTMLBody set (signature ignored). Display()...");
                mail.Display();

                Logger.Info("[Outlook] PrepareMail: returning MailItem (PIA no-signature path).");
                return mail;
            }
            catch (Exception ex)
            {
                // If even this path fails, proceed to the pure late-bound composer below.
                Logger.Warn("[Outlook] PrepareMail: fallback #1 failed. Switching to late-bound compose. " + ex.GetType().Name + ": " + ex.Message);
            }

            // -------------------------------------------------------------------------
            // Fallback #2: Late-bound (IDispatch) creation to avoid Outlook PIAs entirely.
            // This keeps the same "signature will be missing" behavior, but still produces a MailItem for the Attachments.Add(...) loop.
            Logger.Info("[Outlook] PrepareMail: fallback #2 — late-bound Outlook mail item (no PIA).");
            // Any exception from this last path reaches the caller. Nothing catches it inside
            // PrepareMail.
            return PrepareMail_LateBound(emailSubject, message, messageIsHtml, emailTo);
        }
    }
}
