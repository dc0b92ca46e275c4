using System;
using System.IO;
using System.Linq;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.Dms.NetDocuments.NdItems;

/// <summary>
/// Drives the NetDocuments save dialog through its COM interface. Every dialog call goes through
/// ExecuteMethod, so failures are logged and rethrown.
/// </summary>
public class DocumentSaveDialogMethodsExecutor : ExtensibilityExecutorBase
{
    private static readonly ILog log = LogManager.GetLogger(typeof(DocumentSaveDialogMethodsExecutor));

    private global::NetDocuments.Client.COM.Interfaces.IDocumentSaveDialog _documentDialog;

    public DocumentSaveDialogMethodsExecutor(object documentOpenCom)
    {
        // The cast goes through dynamic so that any COM object exposing the dialog interface can
        // be bound at runtime.
        _documentDialog = (global::NetDocuments.Client.COM.Interfaces.IDocumentSaveDialog)(dynamic)documentOpenCom;
    }

    public void SendSetAuthorizationContext(global::NetDocuments.Client.COM.Interfaces.IAuthorizationContext context)
    {
        ExecuteMethod(() => _documentDialog.SetAuthorizationContext(context));
    }

    public string SendSaveAsRequest(
        string fullFilePath,
        string supportedExtensions,
        string selectedExtension,
        string initialNavigationPath = null,
        string cabinetId = null,
        global::NetDocuments.Client.COM.Interfaces.IProfileAttributesCollection attributes = null,
        string documentName = null,
        bool checkin = false,
        bool makeOfficial = true,
        string descr = "",
        object parentWindowHandle = null,
        bool useCustomSaveTargetSelectedLogic = false,
        bool showBrowseLocal = false,
        bool raiseEvent = true,
        Action onSubmitted = null)
    {
        // This stays null unless a short-named copy is made. That way the finally block only
        // deletes a file this method created.
        TempFile tempFile = null;

        try
        {
            // Check if path exceeds COM API limits and create short-named copy if needed
            if (!string.IsNullOrWhiteSpace(fullFilePath) && fullFilePath.Length > 100)
            {
                log.Debug(
                    $"NetDocuments SendSaveAsRequest - File path length ({fullFilePath.Length}) exceeds COM API limit ({100}). Creating short-named copy.");

                // Create a short-named temp copy, preserving the original extension
                var randomFileName = FileName.Create("test",
                    new FilePath(fullFilePath)
                        .Extension);
                // The copy keeps the original extension, so the dialog's extension handling sees
                // the same type as the caller's file.
                tempFile = TempFileFactory.Default.AsCopyOfExistingFile(new FilePath(fullFilePath), randomFileName);

                // Replace original path with temp file path
                fullFilePath = tempFile.FilePath.ToString();
                log.Debug(
                    $"NetDocuments SendSaveAsRequest - Created short-named copy: {fullFilePath} (length: {fullFilePath.Length})");
            }

            string responseDocumentName = string.Empty;
            // A COMException while showing the dialog yields an empty string. A rejected save
            // throws NetDocsSaveRejectedException.
            responseDocumentName = ExecuteSaveDialog(
                showDialog: () => ExecuteMethod(() => _documentDialog.SaveAs(
                    fullFilePath,
                    supportedExtensions,
                    selectedExtension,
                    initialNavigationPath,
                    cabinetId,
                    attributes,
                    documentName,
                    checkin,
                    makeOfficial,
                    descr,
                    parentWindowHandle,
                    useCustomSaveTargetSelectedLogic,
                    showBrowseLocal,
                    raiseEvent)),
                readResult: () => CheckSaveResult(),
                onSubmitted: onSubmitted);

            return responseDocumentName;
        }
        finally
        {
            // This runs after the save result has been read, so the copy exists for the whole
            // dialog session.
            tempFile?.Delete(true);
        }
    }

    /// <summary>
    /// The order is fixed: onSubmitted, then showDialog, then readResult. readResult is never
    /// called if the dialog threw a COMException.
    /// </summary>
    internal static string ExecuteSaveDialog(Action showDialog, Func<string> readResult, Action onSubmitted = null)
    {
        // onSubmitted fires before the dialog is shown.
        onSubmitted?.Invoke();

        try
        {
            showDialog();
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            // A COMException from the dialog is treated as "no result reported".
            return string.Empty;
        }

        return readResult();
    }

    /// <summary>
    /// An Abort result returns an empty string. Any other non-success result throws
    /// NetDocsSaveRejectedException. Otherwise the saved name is read.
    /// </summary>
    internal static string ReadSavedFileName(
        global::NetDocuments.Client.COM.ExtensibilityResult result,
        Func<string> readSavedFileName)
    {
        // Cancel/abort: return empty so the caller treats it as "no save" without raising an error.
        if (result == global::NetDocuments.Client.COM.ExtensibilityResult.Abort)
        {
            return string.Empty;
        }

        try
        {
            NetDocumentsHelper.EnsureSuccessStatusCode(result);
        }
        catch (Exception ex)
        {
            // A non-success result is a rejection of the save. Wrap it so it can be told
            // apart from other failures, which are not wrapped.
            throw new NetDocsSaveRejectedException(ex.Message, ex);
        }

        // The name is read lazily, only once the status has passed the check.
        return readSavedFileName();
    }

    /// <summary>
    /// Polls every 50 ms for up to 3,600,000 ms (one hour) until the user answers. The result is
    /// fetched again afterwards and kept, so logging and the returned name come from one snapshot.
    /// </summary>
    private string CheckSaveResult()
    {
        // Wait for user response
        Waiter.For(() => _documentDialog.CheckResult().ResultReady, TimeConstants.DIALOG_WAIT_TIME, "Timeout exceeded.", 50);

        // Cache the result
        var result = _documentDialog.CheckResult();
        var operationResult = (global::NetDocuments.Client.COM.ExtensibilityResult)result.Result;

        var message = new System.Text.StringBuilder();
        message.AppendLine("NdSaveResult");
        message.AppendLine($"Result - {operationResult}");
        message.AppendLine($"OriginalFileName - {SafeRead(() => result.OriginalFileName)}");
        message.AppendLine($"SavedFileName - {SafeRead(() => result.SavedFileName)}");
        // Each field goes through SafeRead, so a throwing or null COM property cannot stop the
        // result from being logged.
        message.AppendLine(SafeRead(() => result.DocumentInfo.InfoToString()));

        log.Debug($"The OperationResult: {message}");

        return ReadSavedFileName(operationResult, () =>
        {
            return result.SavedFileName;
        });
    }

    /// <summary>
    /// Reads a result property for logging, returning a placeholder when the value is null
    /// or its getter throws.
    /// </summary>
    private static string SafeRead(Func<object> value)
    {
        try
        {
            return value()?.ToString() ?? "<null>";
        }
        catch (Exception ex)
        {
            return $"<unavailable: {ex.GetType().Name}>";
        }
    }
}
