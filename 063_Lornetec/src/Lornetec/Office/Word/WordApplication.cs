/*
 * Wraps a Word automation (COM) application to compare two documents, re-save a document in
 * another Word format, convert files to DOCX, and export documents to PDF. Each public operation
 * runs through DoSafeComInterOp, which turns COMException error codes into
 * RpcServerUnavailableException, WordIncorrectPasswordException or WordException, and retries an
 * RPC failure once after restarting Word. The _application field is shared state: it is attached
 * or created by GetApplication, replaced by RestartWord, and released and nulled by
 * PerformDispose. Each operation wraps its work in settings overrides, opens a document, and
 * closes it unsaved in a finally block, while _leak decides whether disposal quits Word.
 */
#nullable enable
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Lornetec.Docx.Common;
using Lornetec.Docx.Common.Settings;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

using Application = Microsoft.Office.Interop.Word.Application;
using Document = Microsoft.Office.Interop.Word.Document;
using Documents = Microsoft.Office.Interop.Word.Documents;
using FileConverter = Microsoft.Office.Interop.Word.FileConverter;

namespace Lornetec.Office.Word;

/// <summary>
/// Provides encapsulation and lifetime management for Word Interop instances
/// (<seealso cref="Application"/>).
/// </summary>
internal class WordApplication : Utilities.NetStandard.Disposable.DisposableBase, IOfficeInteropConverter
{
    private static readonly ILog s_log = LogManager.GetLogger(typeof(WordApplication));

    /// <summary>
    /// Extensions for which OpenWithExtensionValidation passes an empty password instead of the
    /// caller's password or the fixed placeholder.
    /// </summary>
    private static readonly string[] s_noPasswordExtensions = {"rtf"};
    
    /// <summary>
    /// Null once PerformDispose has released it; the operations dereference it with ! and assume it
    /// is still set.
    /// </summary>
    private Application? _application;
    /// <summary>
    /// Kept so RestartWord can acquire a replacement application under the same policy it was
    /// created with.
    /// </summary>
    private WordInteropInstancePolicy _policy;
    /// <summary>
    /// When true, disposal releases the COM reference without calling Quit. It starts true for
    /// SingleInstance, so an attached Word that this wrapper may not have started is left running.
    /// Leak() and DoCompare also set it.
    /// </summary>
    private bool _leak;

    private WordApplication(Application application, WordInteropInstancePolicy instancePolicy)
    {
        _application = application;
        _policy = instancePolicy;
        _leak = instancePolicy == WordInteropInstancePolicy.SingleInstance;
    }
    
    /// <summary>
    /// Creates a WordApplication instance of the specified <seealso cref="WordInteropInstancePolicy"/>.
    /// </summary>
    /// <param name="instancePolicy">Specifies whether an existing Word process
    /// should be used, or if a new instance should be created.
    /// <seealso cref="WordInteropInstancePolicy"/></param>
    /// <returns>A new <seealso cref="WordApplication"/> instance of the specified
    /// <seealso cref="WordInteropInstancePolicy"/></returns>
    /// <exception cref="WordException">
    /// A <paramref name="instancePolicy"/> value of <see cref="WordInteropInstancePolicy.NewInstance"/>
    /// was specified and <see cref="Application"/> failed to instantiate.</exception>
    internal static WordApplication Create(WordInteropInstancePolicy instancePolicy) => 
        SafetyUtils.RetryOnException(
            exceptionTypes: new[]
            {
                typeof(RpcServerUnavailableException),
                typeof(WordException),
            },
            action: () => new WordApplication(GetApplication(instancePolicy), instancePolicy),
            maxRetries: 1,
            delay: 500);

    /// <summary>
    /// SingleInstance first tries to attach to a running Word and starts a new one only when
    /// GetActiveWord returns null; NewInstance always starts a new process.
    /// </summary>
    private static Application GetApplication(WordInteropInstancePolicy instancePolicy)
    {
        Application? application = null;
        if (instancePolicy == WordInteropInstancePolicy.SingleInstance)
        {
            s_log.Info("Attempting to acquire an existing WordApplication.");
            application = GetActiveWord();
            if (application != null)
            {
                s_log.Info("Found an existing WordApplication.");
            }
        }
        if (null == application)
        {
            application = CreateWordApplication();
        }
        return application;
    }
    
    /// <summary>
    /// A COMException becomes a WordException that keeps it as the inner exception. Any other
    /// exception is passed to ExceptionsPubSub, and the thrown WordException does not carry it.
    /// </summary>
    private static Application CreateWordApplication()
    {
        s_log.Info("Creating new WordApplication instance.");

        try
        {
            // The type comes from a fixed CLSID through Marshal.GetTypeFromCLSID rather than from
            // a ProgID lookup.
            var newApplication = (Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046")));
            // The new instance is hidden, shows no alert dialogs, and force-disables macros in the
            // files it opens.
            newApplication.Visible = false;
            newApplication.DisplayAlerts = WdAlertLevel.wdAlertsNone;
            newApplication.AutomationSecurity = MsoAutomationSecurity.msoAutomationSecurityForceDisable;
            Application application = newApplication;
            
            s_log.Info("Word application version: " + application.Version);
            
            return application;
        }
        catch (COMException exception)
        {
            s_log.Error("Error creating the WordApplication instance.", exception);
            throw new WordException("Unable to start Word.", exception);
        }
        catch (Exception e)
        {
            ExceptionsPubSub.Instance.RequestHandling(e, LogLevel.Error);
            throw new WordException("Unable to start Word.", "Unknown error occurred.");
        }
    }
    
    /// <summary>
    /// Returns the raw COM object, which is null after disposal.
    /// </summary>
    internal Application? GetApplication() => _application;

    /// <summary>
    /// Runs as the restart step that DoSafeComInterOp hands to RetryOnException. It quits Word
    /// unless leaked, releases it, then acquires a fresh instance under the stored policy.
    /// </summary>
    private void RestartWord()
    {
        PerformDispose(true);
        _application = GetApplication(_policy);
    }
    
    private static Application? GetActiveWord()
    {
        try
        {
            // Looks up a Word instance that is registered as running, so it can be attached to
            // rather than a new one started.
            return (Application)NativeMethods.GetActiveObject("Word.Application");
        }
        catch (COMException e)
        {
            // MK_E_UNAVAILABLE: no running instance is registered.
            if (e.ErrorCode == -2147221021)
            {
                return null;
            }
            // Any COM error other than "no running instance" is reported and turned into a
            // WordException, so the caller does not fall back to creating Word.
            ExceptionsPubSub.Instance.RequestHandling(e, LogLevel.Error);
            throw new WordException("Unable to access Word.", "Unknown error occurred.");
        }
        catch (Exception e)
        {
            ExceptionsPubSub.Instance.RequestHandling(e, LogLevel.Error);
            throw new WordException("Unable to access Word.", "Unknown error occurred.");
        }
    }
    
    /// <summary>
    /// Returns false when the visibility query raises a COMException; other exception types
    /// propagate.
    /// </summary>
    public bool IsVisible()
    {
        try
        {
            return _application!.Visible;
        }
        catch (COMException exception)
        {
            s_log.Error("Exception checking if WordApplication is visible.", exception);
        }

        return false;
    }

    /// <summary>
    /// Prevents Word from being quit when this instance is disposed.
    /// </summary>
    public void Leak() => _leak = true;

    /// <summary>
    /// From the finalizer path with nothing to release, it does nothing. When disposing is true and
    /// _application is already null, Validate throws a WordException.
    /// </summary>
    protected override void PerformDispose(bool disposing)
    {
        if (!disposing && _application == null)
        {
            return;
        }

        Validate(_application != null, "Unable to close Word.", "WordApplication was null.");

        try
        {
            // Marking the Normal template as saved keeps Quit from trying to save or prompt about
            // changes to it.
            _application!.NormalTemplate.Saved = true;

            if (!_leak)
            {
                s_log.Debug("Quitting Word application.");
                _application.Quit();
                s_log.Debug("Word application exited.");
            }
            // The reference is released whether or not Word was quit, so a leaked Word keeps
            // running without this process holding it.
            Marshal.ReleaseComObject(_application);
            _application = null;
        }
        catch (Exception exception)
        {
            // Failures are logged and reported, not thrown; _application then stays non-null.
            s_log.Debug("Failed to quit Word application.", exception);
            ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.Error);
        }
    }

    public void LaunchComparison(
        string olderFilePath,
        string newerFilePath) =>
        DoSafeComInterOp(() => DoCompare(olderFilePath, newerFilePath));

    /// <summary>
    /// Opens the older file, turns on revision tracking and display, and compares it against the
    /// newer file. Word is then left visible and minimized.
    /// </summary>
    private void DoCompare(
        string olderFilePath,
        string newerFilePath)
    {
        var overriddenSettings = WordApplicationSettings.NoAlertsOrUpdates();

        using (new WordApplicationSettingsOverride(this, overriddenSettings))
        {
            var documents = _application!.Documents;
            Validate(documents != null, "Unable to open or interact with Word.", "WordApplication.Documents was null.");

            object oldFileCom = olderFilePath;
            var firstDocument = documents.Open(ref oldFileCom);
            Validate(
                firstDocument != null,
                "Unable to open the document in Word.",
                "WordApplication.Documents.Open() returned null.");
            try
            {
                firstDocument.TrackRevisions = true;
                firstDocument.ShowRevisions = true;
                firstDocument.PrintRevisions = true;

                firstDocument.Compare(newerFilePath, IgnoreAllComparisonWarnings: true);
            }
            finally
            {
                // The first document is closed unsaved even if Compare throws, so a failed
                // comparison leaves no document open.
                CloseDocumentNoThrow(firstDocument);
            }

            // Setting _leak before showing Word means a later dispose only releases the reference
            // and leaves this Word window running.
            _leak = true;
            _application.Visible = true;
            _application.WindowState = WdWindowState.wdWindowStateMinimize;
        }
    }

    public void ConvertFileToPdf(
        string originalFilePath,
        string outputPdfFilePath,
        string password = "") => ConvertFileToPdf(
        originalFilePath,
        outputPdfFilePath, 
        new OfficeToPdfConversionOptions {Password = password});

    /// <summary>
    /// Cancellation is checked once, before any COM work; it cannot interrupt the open or save that
    /// follow.
    /// </summary>
    public void Validate(
        string originalFilePath, 
        string outputFilePath, 
        string password,
        CancellationToken? cancellationToken = default)
    {
        cancellationToken?.ThrowIfCancellationRequested();
        DoSafeComInterOp(() => DoValidate(originalFilePath, outputFilePath, password));
    }

    private void DoValidate(
        string originalFilePath,
        string outputFilePath,
        string password)
    {
        var overriddenSettings = WordApplicationSettings.NoAlertsOrUpdates();

        using (new WordApplicationSettingsOverride(this, overriddenSettings))
        {
            var document = OpenWithExtensionValidation(originalFilePath, password);
            try
            {
                object newFilePath = outputFilePath;
                // Throws ArgumentOutOfRangeException for an unsupported output extension.
                // HandleComExceptions catches only COMException, so this reaches the caller
                // unchanged after the finally block closes the document.
                object newFileFormat = GetWordSaveFormat(outputFilePath);
                // Passed in SaveAs's Password position, so the saved copy is written without an
                // open password.
                object noPassword = string.Empty;

                // Type.Missing fills the remaining optional ref parameters so Word applies its
                // defaults.
                object missing = Type.Missing;
                document.SaveAs(ref newFilePath, ref newFileFormat, ref missing, ref noPassword,
                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
            }
            finally
            {
                CloseDocumentNoThrow(document);
            }
        }
    }

    /// <summary>
    /// Gets the Word save format matching the extension of the destination file.
    /// </summary>
    /// <remarks>
    /// <seealso href="https://learn.microsoft.com/en-us/office/vba/api/Word.WdSaveFormat"/>
    /// </remarks>
    /// <param name="destFilePath">The destination file path.</param>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    private static WdSaveFormat? GetWordSaveFormat(string destFilePath) =>
        ((FilePath)destFilePath).Extension switch
        {
            FileExtension.Docx => WdSaveFormat.wdFormatDocumentDefault,
            FileExtension.Doc => WdSaveFormat.wdFormatDocument,
            FileExtension.Dot => WdSaveFormat.wdFormatTemplate,
            FileExtension.Odt => WdSaveFormat.wdFormatOpenDocumentText,
            FileExtension.Rtf => WdSaveFormat.wdFormatRTF,
            _ => throw new ArgumentOutOfRangeException(nameof(destFilePath))
        };

    public void ConvertToDocx(
        string inputFile,
        string docxOutput) => 
        DoSafeComInterOp(() => DoConvert(inputFile, docxOutput));

    /// <summary>
    /// PDFs are opened through Word's PDF converter format. Other inputs must pass IsHandledByWord
    /// or IsHtml, and HTML is read as UTF-8. The output is always saved in the default DOCX format,
    /// whatever extension outputFilePath has.
    /// </summary>
    private void DoConvert(
        string inputFilePath,
        string outputFilePath)
    {
        WordApplicationSettings overriddenSettings = WordApplicationSettings.NoAlertsOrUpdates();

        using (new WordApplicationSettingsOverride(this, overriddenSettings))
        {
            // Declared outside the try so the finally block can close it; it stays null if Open
            // throws, which CloseDocumentNoThrow ignores.
            Document? document = null;
            var documents = _application!.Documents;

            try
            {
                if (inputFilePath.IsPdf())
                {
                    var converter = GetWordPdfTextConverter();

                    document = documents.Open(
                        FileName: inputFilePath,
                        ConfirmConversions: false,
                        ReadOnly: true,
                        Format: converter.OpenFormat,
                        NoEncodingDialog: true);
                }
                else
                {
                    Validate(
                        inputFilePath.IsHandledByWord() || inputFilePath.IsHtml(),
                        "Unable to compare file(s) with Word.",
                        $"File extension is not supported: {inputFilePath}");

                    document = documents.Open(
                        FileName: inputFilePath,
                        ConfirmConversions: false,
                        ReadOnly: true,
                        Encoding: inputFilePath.IsHtml() ? MsoEncoding.msoEncodingUTF8 : null,
                        NoEncodingDialog: true);
                }

                
                document.SaveAs(
                    FileName: outputFilePath,
                    FileFormat: WdSaveFormat.wdFormatDocumentDefault);
            }
            finally
            {
                CloseDocumentNoThrow(document);
            }
        }
    }

    /// <summary>
    /// Scans the installed converters for one whose Name matches the fixed identifier, ignoring
    /// case. A WordException is thrown when none matches.
    /// </summary>
    private FileConverter GetWordPdfTextConverter()
    {
        foreach (var fileConverter in _application!.FileConverters.Cast<FileConverter>())
        {
            if (fileConverter.Name.EqualIgnoringCase("{A5C79653-FC73-46EE-AD3E-B64C01268DAA}"))
            {
                return fileConverter;
            }
        }

        s_log.Error("Failed to locate Word PDF text converter with CLSID: {A5C79653-FC73-46EE-AD3E-B64C01268DAA}");
        throw new WordException(
            "Failed to access Word's PDF text converter.",
            "Failed to locate Word PDF text converter with CLSID: {A5C79653-FC73-46EE-AD3E-B64C01268DAA}");
    }

    /// <summary>
    /// The password-only overload above forwards here with a new options object holding just the
    /// password.
    /// </summary>
    public void ConvertFileToPdf(
        string originalFilePath,
        string outputPdfFilePath,
        OfficeToPdfConversionOptions conversionOptions) =>
        DoSafeComInterOp(() => DoConvert(
            originalFilePath,
            outputPdfFilePath,
            conversionOptions));

    private void DoConvert(
        string originalPath,
        string outputPath, 
        OfficeToPdfConversionOptions conversionOptions)
    {
        // Rejects use after disposal before any settings are overridden.
        ObjectDisposedException.ThrowIf(Disposed, this);
        
        WordApplicationSettings overriddenSettings = WordApplicationSettings.NoAlertsOrUpdates();
        // Redline settings are merged into the override before the null-coalescing below, so null
        // options yield default options and no markup override.
        if (conversionOptions?.RedlineSettings != null)
        {
            overriddenSettings = overriddenSettings.With(conversionOptions.RedlineSettings.ToWordApplicationMarkupSettings());
        }

        conversionOptions ??= new OfficeToPdfConversionOptions();

        using (new WordApplicationSettingsOverride(this, overriddenSettings))
        {
            var document = OpenWithExtensionValidation(originalPath, conversionOptions.Password);
            Validate(document != null, "Unable to open the document in Word.",
                "WordApplication.Documents.Open() returned null.");

            try
            {
                // View settings for PDF output apply only inside this using block and are restored
                // before the document is closed.
                using (new WordDocumentViewSettingsOverride(document, WordDocumentViewSettings.ForPdfConversion(conversionOptions)))
                {
                    // A DOC source is first saved as DOCX beside the original with the same name,
                    // e.g. report.doc gives report.docx in the same folder. SaveAs switches the
                    // open document to that new file, so the export below reads from it.
                    if (((FilePath)originalPath).Extension == FileExtension.Doc)
                    {
                        s_log.Debug("Converting DOC to DOCX");
                        document.SaveAs(FileName: (string)((FilePath)originalPath).WithExtension(FileExtension.Docx),
                            FileFormat: WdSaveFormat.wdFormatDocumentDefault);
                    }

                    // The one-second pause happens only when the whole document is exported
                    // (PagesCount zero or negative).
                    if (0 >= conversionOptions.PagesCount)
                    {
                        Thread.Sleep(1000);
                    }
                    
                    try
                    {
                        if (!conversionOptions.ShowComments)
                        {
                            // Word collections are 1-based and shrink on Delete, so the loop runs
                            // backwards. With 3 comments it deletes indexes 3, 2 and 1.
                            for (int i = document.Comments.Count; i >= 1; i--)
                            {
                                document.Comments[i].Delete();
                            }
                        }

                        document.AutoHyphenation = false;
                        document.HyphenateCaps = false;
                        document.RemovePersonalInformation = false;
                      
                        // In a removed section, a delete revision is used to mark that a change was made while tracking revisions.
                        // With revisions we show deleted redlines and the removed section is seen as a deleted redline,
                        // which hides the entire section.
                        // Disable tracking revisions in order to avoid deleted redlines.
                        document.TrackRevisions = false;
                    }
                    catch (Exception e)
                    {
                        // A failure in this block is only logged; the export still runs with
                        // whatever settings were applied before it.
                        s_log.Error("Exception configuring Word for PDF conversion: " + e.Message);
                    }
    
                    // See http://msdn.microsoft.com/en-us/library/office/ff836079.aspx
                    var createBookmarks = conversionOptions.OutputBookmarks
                        ? WdExportCreateBookmarks.wdExportCreateWordBookmarks
                        : WdExportCreateBookmarks.wdExportCreateNoBookmarks;

                    var exportItem = conversionOptions.ShowRevisions
                        ? WdExportItem.wdExportDocumentWithMarkup
                        : WdExportItem.wdExportDocumentContent;

                    // A positive PagesCount exports pages 1 through PagesCount, e.g. 5 gives pages
                    // 1–5. Otherwise the whole document is exported and From/To are not used.
                    var exportRange = conversionOptions.PagesCount > 0
                        ? WdExportRange.wdExportFromTo
                        : WdExportRange.wdExportAllDocument;

                    s_log.Debug($"Invoking {nameof(_Document.ExportAsFixedFormat)}() ...");
                  
                    // Keeps IRM and document-structure tags and does not produce ISO 19005-1
                    // (PDF/A) output.
                    document.ExportAsFixedFormat(
                        OutputFileName: outputPath,
                        ExportFormat: WdExportFormat.wdExportFormatPDF,
                        OpenAfterExport: false,
                        OptimizeFor: WdExportOptimizeFor.wdExportOptimizeForOnScreen,
                        Range: exportRange,
                        From: 1,
                        To: conversionOptions.PagesCount,
                        Item: exportItem,
                        IncludeDocProps: false,
                        KeepIRM: true,
                        CreateBookmarks: createBookmarks,
                        DocStructureTags: true,
                        BitmapMissingFonts: false,
                        UseISO19005_1: false);

                    s_log.Debug($"Completed {nameof(_Document.ExportAsFixedFormat)}().");
                }
            }
            finally
            {
                // Closing without saving means deleted comments and changed settings never reach
                // the source file; only the DOCX copy made earlier persists.
                CloseDocumentNoThrow(document);
                s_log.Debug("Closed Word document.");
            }
        }
    }

    /// <summary>
    /// Opens the file read-only, hidden, out of the recent-files list, and with OpenAndRepair.
    /// Extensions in s_noPasswordExtensions get an empty password; any other file with an empty
    /// password gets the fixed placeholder.
    /// </summary>
    private Document? OpenWithExtensionValidation(string filePath, string password)
    {
        Documents? documents = _application!.Documents;
        
        Validate(
            documents != null,
            "Unable to open or interact with Word.",
            "WordApplication.Documents was null.");

        password = filePath.GetExtension().IsAnyOf(s_noPasswordExtensions)
            ? string.Empty
            : string.IsNullOrEmpty(password)
                ? "DuMMYpa5sW0rd"
                : password;

        // Passwords of at most 15 characters go through PasswordDocument; longer ones are supplied
        // by WordPasswordEnterer while Open runs. For example, "secret" (6) uses the first branch
        // and a 20-character password uses the second.
        Document document;
        if (password.Length <= 15)
        {
            document = documents.Open(
                FileName: filePath,
                ReadOnly: true,
                AddToRecentFiles: false,
                PasswordDocument: password,
                Visible: false,
                OpenAndRepair: true);
        }
        else
        {
            using (new WordPasswordEnterer(password))
            {
                document = documents.Open(
                    FileName: filePath,
                    ReadOnly: true,
                    AddToRecentFiles: false,
                    Visible: false,
                    OpenAndRepair: true);
            }
        }

        return document;
    }

    /// <summary>
    /// DoesNotReturnIf(false) lets the nullable analysis treat the checked condition as true
    /// afterwards, which is why callers can dereference the checked value without warnings.
    /// </summary>
    private static void Validate([DoesNotReturnIf(false)]bool predicate, string message, string reason)
    {
        if (predicate)
        {
            return;
        }
        
        s_log.Error(message + " [" + reason + "]");
        throw new WordException(message, reason);
    }

    /// <summary>
    /// Wraps the COM interop call action ensuring failures are handled
    /// with relevant .NET exceptions.
    /// </summary>
    /// <param name="action">An action that provokes COM interop.</param>
    private void DoSafeComInterOp(Action action) =>
        SafetyUtils.RetryOnException(
            new[]
            {
                typeof(RpcServerUnavailableException),
            },
            () =>
            {
                // HandleComExceptions maps COM errors first, because only
                // RpcServerUnavailableException is listed for retry. On that exception,
                // RetryOnException waits 500 ms, runs the RestartWord callback, and tries once
                // more.
                HandleComExceptions(action);
                // Returns a placeholder result because RetryOnException is called here with a
                // function rather than an action.
                return true;
            },
            maxRetries: 1,
            delay: 500,
            () => RestartWord());

    /// <summary>
    /// Only COMException is translated; every other exception passes through unchanged.
    /// </summary>
    private static void HandleComExceptions(Action action)
    {
        try
        {
            action();
        }
        catch (COMException e)
        {
            switch (e.ErrorCode)
            {
                case -2147023174:
                case -2147023170:
                // (-2147023174) The remote procedure call failed.
                // (-2147023170) The remote procedure call failed and did not execute.
                {
                    throw new RpcServerUnavailableException(e);
                }
                // These two codes become WordIncorrectPasswordException, so callers can tell a
                // wrong password apart from other document errors.
                case -2146824090:
                case -2146822880:
                // This can occur if a password fails, but in this case we *might*
                // be able to use a different password and have more luck.
                // (-2146824090) Sorry, we couldn't open "...". The password is incorrect.
                // (-2146822880) There is a problem reading this document (1828) The password is incorrect.
                {
                    throw new WordIncorrectPasswordException(e);
                }
                // Any unlisted COM error code is logged and wrapped in a generic WordException,
                // which is not retried.
                default:
                    var message = "Error processing a document";
                    s_log.Error(message, e);
                    throw new WordException(message, e);
            }
        }
    }

    /// <summary>
    /// A null document is ignored, and close failures are only logged, so a failing Close in a
    /// finally block cannot replace the exception already in flight.
    /// </summary>
    private static void CloseDocumentNoThrow(Document? document)
    {
        try
        {
            document?.Close(SaveChanges: WdSaveOptions.wdDoNotSaveChanges);
        }
        catch (Exception exception)
        {
            s_log.Warn("Unable to close word document.", exception);
        }
    }

    /// <summary>
    /// Returns false for any failure, including one that remains after the retry-and-restart in
    /// DoSafeComInterOp.
    /// </summary>
    public bool CanOverrideSettings()
    {
        try
        {
            DoSafeComInterOp(DoCanOverrideSettings);
        }
        catch (Exception e)
        {
            s_log.Error("An error occurred while configuring Word settings.", e);
            return false;
        }

        return true;
    }

    private void DoCanOverrideSettings()
    {
        var overriddenSettings = WordApplicationSettings.NoAlertsOrUpdates();
        // The using body is empty because constructing the override with failOnErrors applies the
        // settings and disposing it restores them; an error in either step throws.
        using (new WordApplicationSettingsOverride(this, overriddenSettings, failOnErrors: true))
        {
        }
    }
}
