/*
 * Forwards calls to a NetDocuments COM save dialog through the base class's ExecuteMethod. For a
 * save-as request, a file path longer than 100 characters is first copied to a short-named
 * temporary file. SaveAs is then called and CheckResult is polled until the dialog reports a
 * result. That result is logged and validated, and the saved file name is returned. The temporary
 * copy is deleted afterwards either way.
 */
using log4net;
using System.Reflection;
using Newtonsoft.Json;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using NetDocuments.Client.COM;
using NetDocuments.Client.COM.Interfaces;
using Waiter = Lornetec.Utilities.NetStandard.Waiter;

namespace Lornetec.Dms.NetDocuments.NdItems
{
    public class DocumentSaveDialogMethodsExcecutor : ExtensibilityExecutorBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IDocumentSaveDialog _documentSaveDialogCom;

        /// <summary>
        /// The dynamic argument is cast once here, so an object that does not implement
        /// IDocumentSaveDialog fails at construction rather than on the first call.
        /// </summary>
        public DocumentSaveDialogMethodsExcecutor(dynamic documentOpenCom)
        {
            _documentSaveDialogCom = (IDocumentSaveDialog)documentOpenCom;
        }

        public void SendSetAuthorizationContext(IAuthorizationContext context)
        {
            ExecuteMethod(() => _documentSaveDialogCom.SetAuthorizationContext(context));
        }

        public string SendSaveAsRequest(string fullFilePath, string supportedExtensions, string selectedExtension, string initialNavigationPath = null, string cabinetId = null, IProfileAttributesCollection attributes = null, string documentName = null, bool checkin = false, bool makeOfficial = true, string descr = "", object parentWindowHandle = null, bool useCustomSaveTargetSelectedLogic = false, bool showBrowseLocal = false, bool raiseEvent = true)
        {
            TempFile shortNamedTempFile = null;

            // COM API workaround: path length limit is 100
            if (!string.IsNullOrWhiteSpace(fullFilePath) && fullFilePath.Length > 100)
            {
                Log.Debug($"NetDocuments SendSaveAsRequest - File path length ({fullFilePath.Length}) exceeds COM API limit ({100}). Creating short-named copy.");

                // Create short-named copy using TempFileFactory
                var shortName = FileName.Create("test", new FilePath(fullFilePath).Extension);
                shortNamedTempFile = TempFileFactory.Default.AsCopyOfExistingFile(new FilePath(fullFilePath), shortName);
                fullFilePath = shortNamedTempFile.FilePath.ToString();

                Log.Debug($"NetDocuments SendSaveAsRequest - Created short-named copy: {fullFilePath} (length: {fullFilePath.Length})");
            }

            try
            {
                // fullFilePath may now point at the temporary copy rather than the caller's file.
                ExecuteMethod(() => _documentSaveDialogCom.SaveAs(fullFilePath, supportedExtensions, selectedExtension, initialNavigationPath, cabinetId, attributes, documentName, checkin, makeOfficial, descr, parentWindowHandle, useCustomSaveTargetSelectedLogic, showBrowseLocal, raiseEvent));
                dynamic nativeResult = WaitForSaveAs();
                // SavedFileName is resolved at run time on the COM result object.
                return nativeResult.SavedFileName;
            }
            finally
            {
                // Clean up temp file when done
                shortNamedTempFile?.Delete(true);
            }
        }

        private dynamic WaitForSaveAs()
        {
            // ResultReady is polled until it is true or DIALOG_WAIT_TIME runs out.
            Waiter.For(() => _documentSaveDialogCom.CheckResult().ResultReady, TimeConstants.DIALOG_WAIT_TIME, "Timeout exceeded.", 50);

            // CheckResult is called again once the result is ready, to get the final result
            // object.
            var result = _documentSaveDialogCom.CheckResult();
            var extensibilityResult = (ExtensibilityResult)result.Result;

            var operationResult = new System.Text.StringBuilder();
            operationResult.AppendLine("NdSaveResult");
            operationResult.AppendLine($"Result - {extensibilityResult}");
            operationResult.AppendLine("OriginalFileName - " + result.OriginalFileName);
            operationResult.AppendLine("SavedFileName - " + result.SavedFileName);
            operationResult.AppendLine(ExtensionMethods.InfoToString(result.DocumentInfo));
            Log.Debug($"The OperationResult: {operationResult}");

            // Validation runs after logging, so even a failing result is recorded before Validate
            // acts on it.
            ExtensibilityResultValidator.Validate(extensibilityResult);

            return result;
        }
    }
}
