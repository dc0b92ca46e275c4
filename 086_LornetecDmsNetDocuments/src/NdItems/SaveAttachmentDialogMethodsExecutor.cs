/*
 * Drives a save-attachment dialog exposed over COM, with each Send method wrapping one COM call in
 * the base class's ExecuteMethod. Results arrive asynchronously, so the code polls the CheckShow
 * or CheckUpload result through Waiter.For until ResultReady, then logs a summary or returns it.
 * Paths longer than 100 characters are first copied to short-named temp files. Those copies are
 * deleted in finally blocks once the operation's result is ready, or when anything throws.
 */
namespace Lornetec.Dms.NetDocuments.NdItems;

using global::NetDocuments.Client.COM;
using global::NetDocuments.Client.COM.Interfaces;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Protocol.Integrations.Essentials;
using System.Globalization;
using System.Text;

public class SaveAttachmentDialogMethodsExecutor : ExtensibilityExecutorBase
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SaveAttachmentDialogMethodsExecutor));

    /// <summary>
    /// Only paths strictly longer than this are swapped for a short-named temp copy; a path of
    /// exactly 100 characters is passed through unchanged.
    /// </summary>
    private const int MaxComPathLength = 100;

    ISaveAttachmentDialog _saveAttachmentDialog;

    /// <summary>
    /// The dynamic argument must be convertible to ISaveAttachmentDialog, otherwise construction
    /// fails at this cast rather than at the first COM call.
    /// </summary>
    public SaveAttachmentDialogMethodsExecutor(dynamic documentOpenCom)
    {
        _saveAttachmentDialog = (ISaveAttachmentDialog)documentOpenCom;
    }

    public void SendSetAuthorizationContext(IAuthorizationContext context)
    {
        this.ExecuteMethod(() => _saveAttachmentDialog.SetAuthorizationContext(context));
    }

    /// <summary>
    /// Null or whitespace paths skip the copy step and reach COM as given. The original and revised
    /// paths are checked independently, so zero, one or two temp copies can exist.
    /// </summary>
    public void SendShowSaveAttachmentDialogRequest(string attachmentType, string originalFilePath, string revisedFilePath, string supportedExtensions, string initialFileName, string initialExtension, 
        string initialDescription, string dialogTitle, string mainButtonCaption, int? parentWindowHandler, bool raiseEvent)
    {
        // Handle long file paths by creating temporary copies with shorter names
        var tempInputFiles = new List<TempFile>();

        try
        {
            if (!string.IsNullOrWhiteSpace(originalFilePath) && originalFilePath.Length > MaxComPathLength)
            {
                Log.Debug($"NetDocuments SendShowSaveAttachmentDialogRequest - Original file path length ({originalFilePath.Length}) exceeds COM API limit ({MaxComPathLength}). Creating short-named copy.");
                // The copy keeps the source extension but takes the fixed base name "test". For
                // example, a 140-character path ending in Contract.docx becomes a temp path ending
                // in test.docx, and the new length is logged below.
                var tempInputFile = TempFileFactory.Default.AsCopyOfExistingFile(new FilePath(originalFilePath), FileName.Create("test", new FilePath(originalFilePath).Extension));
                tempInputFiles.Add(tempInputFile);
                // The parameter is reassigned so the COM call below receives only the short path.
                originalFilePath = tempInputFile.FilePath.ToString();
                Log.Debug($"NetDocuments SendShowSaveAttachmentDialogRequest - Created short-named copy for original: {originalFilePath} (length: {originalFilePath.Length})");
            }

            if (!string.IsNullOrWhiteSpace(revisedFilePath) && revisedFilePath.Length > MaxComPathLength)
            {
                Log.Debug($"NetDocuments SendShowSaveAttachmentDialogRequest - Revised file path length ({revisedFilePath.Length}) exceeds COM API limit ({MaxComPathLength}). Creating short-named copy.");
                var tempInputFile = TempFileFactory.Default.AsCopyOfExistingFile(new FilePath(revisedFilePath), FileName.Create("test", new FilePath(revisedFilePath).Extension));
                tempInputFiles.Add(tempInputFile);
                revisedFilePath = tempInputFile.FilePath.ToString();
                Log.Debug($"NetDocuments SendShowSaveAttachmentDialogRequest - Created short-named copy for revised: {revisedFilePath} (length: {revisedFilePath.Length})");
            }

            // The temp copies must outlive the dialog, so when any exist the result is awaited
            // before the finally block deletes them.
            ExecuteMethod(() => _saveAttachmentDialog.ShowSaveAttachmentDialog(attachmentType, 
                originalFilePath, revisedFilePath, supportedExtensions, initialFileName, initialExtension, 
                initialDescription, dialogTitle, mainButtonCaption, parentWindowHandler, raiseEvent));
            // Without temp copies the method returns as soon as the call is sent, and the caller
            // must wait through WaitShowSaveAttachmentResult or
            // CheckShowSaveAttachmentDialogResult. A TimeoutException from this wait still runs
            // the finally block.
            if (tempInputFiles.Count > 0)
            {
                Waiter.For(
                    () => _saveAttachmentDialog.CheckShowSaveAttachmentOperationResult().ResultReady,
                    TimeConstants.MAX_WAIT_TIME);
            }
        }
        finally
        {
            foreach (var tempFile in tempInputFiles)
            {
                // Runs whether ExecuteMethod or the wait succeeded or threw, so copies are not
                // left behind on failure.
                tempFile?.Delete(true);
            }
        }
    }

    /// <summary>
    /// Blocks up to MAX_WAIT_TIME for the show-dialog result, then only logs it. Use
    /// CheckShowSaveAttachmentDialogResult when the result object itself is needed.
    /// </summary>
    public void WaitShowSaveAttachmentResult()
    {
        Waiter.For(
            () => _saveAttachmentDialog.CheckShowSaveAttachmentOperationResult().ResultReady,
            TimeConstants.MAX_WAIT_TIME);

        // The result is fetched again after readiness because the polling lambda discards each
        // object it checks.
        var result = _saveAttachmentDialog.CheckShowSaveAttachmentOperationResult();

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("SaveAttachmentDialogResultEvent");
        // Casting the raw Result to ExtensibilityResult makes the log show the enum member name,
        // or the plain number when no member matches.
        sb.AppendLine(CultureInfo.InvariantCulture, $"Result - {((ExtensibilityResult)result.Result)}");
        // A null AttachmentInfo is logged as four "null" lines instead of causing a
        // NullReferenceException on its members.
        if (result.AttachmentInfo == null)
        {
            sb.AppendLine($"AttachmentName - null");
            sb.AppendLine($"DocumentId - null");
            sb.AppendLine($"Description - null");
            sb.AppendLine($"AttachmentType - null");
        }
        else
        {
            sb.AppendLine(CultureInfo.InvariantCulture, $"AttachmentName - {result.AttachmentInfo.Name}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"DocumentId - {result.AttachmentInfo.DocumentId}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"Description - {result.AttachmentInfo.Description}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"AttachmentType - {result.AttachmentInfo.AttachmentType}");
        }

        Log.Debug($"The OperationResult: {sb}");
    }

    /// <summary>
    /// Unlike the dialog method, this always waits for the upload result after the COM call. It
    /// returns only when that result is ready, or throws TimeoutException, and the temp copy is
    /// removed afterwards in either case.
    /// </summary>
    public void SendUploadAttachment(ISaveAttachmentInfo attachmentInfo, string attachmentFilePath, bool raiseEvent)
    {
        // Handle long file paths by creating temporary copies with shorter names
        TempFile? tempInputFile = null;

        try
        {
            if (!string.IsNullOrWhiteSpace(attachmentFilePath) && attachmentFilePath.Length > MaxComPathLength)
            {
                Log.Debug($"NetDocuments SendUploadAttachment - Attachment file path length ({attachmentFilePath.Length}) exceeds COM API limit ({MaxComPathLength}). Creating short-named copy.");
                // Same short-name copy as in the dialog method: base name "test" with the original
                // extension.
                tempInputFile = TempFileFactory.Default.AsCopyOfExistingFile(new FilePath(attachmentFilePath), FileName.Create("test", new FilePath(attachmentFilePath).Extension));
                attachmentFilePath = tempInputFile.FilePath.ToString();
                Log.Debug($"NetDocuments SendUploadAttachment - Created short-named copy: {attachmentFilePath} (length: {attachmentFilePath.Length})");
            }

            ExecuteMethod(() => _saveAttachmentDialog.UploadAttachment(attachmentInfo, attachmentFilePath, raiseEvent));
            // The wait has to finish before the finally block runs, so the copy still exists while
            // the upload reads it.
            WaitUploadAttachmentOperationResult();
        }
        finally
        {
            tempInputFile?.Delete(true);
        }
    }

    /// <summary>
    /// Same poll-then-log pattern as WaitShowSaveAttachmentResult, but for the upload result.
    /// SendUploadAttachment already calls it, so a caller using that method need not call it again.
    /// </summary>
    public void WaitUploadAttachmentOperationResult()
    {
        Waiter.For(
            () => _saveAttachmentDialog.CheckUploadAttachmentOperationResult().ResultReady,
            TimeConstants.MAX_WAIT_TIME);

        var result = _saveAttachmentDialog.CheckUploadAttachmentOperationResult();

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("UploadAttachmentResultEvent");
        sb.AppendLine(CultureInfo.InvariantCulture, $"Result - {((ExtensibilityResult)result.Result)}");
        if (result.AttachmentInfo == null)
        {
            sb.AppendLine($"AttachmentName - null");
            sb.AppendLine($"DocumentId - null");
            sb.AppendLine($"Description - null");
            sb.AppendLine($"AttachmentType - null");
        }
        else
        {
            sb.AppendLine(CultureInfo.InvariantCulture, $"AttachmentName - {result.AttachmentInfo.Name}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"DocumentId - {result.AttachmentInfo.DocumentId}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"Description - {result.AttachmentInfo.Description}");
            sb.AppendLine(CultureInfo.InvariantCulture, $"AttachmentType - {result.AttachmentInfo.AttachmentType}");
        }

        Log.Debug($"The OperationResult: {sb}");
    }

    /// <summary>
    /// Waits for the same readiness as WaitShowSaveAttachmentResult, then returns a freshly fetched
    /// result instead of logging it. It throws TimeoutException after MAX_WAIT_TIME (60 seconds).
    /// </summary>
    public global::NetDocuments.Client.COM.Interfaces.IAttachmentOperationResult CheckShowSaveAttachmentDialogResult()
    {
        Waiter.For(
            () => _saveAttachmentDialog.CheckShowSaveAttachmentOperationResult().ResultReady,
            TimeConstants.MAX_WAIT_TIME);

        var result = _saveAttachmentDialog.CheckShowSaveAttachmentOperationResult();
        return result;
    }
}
