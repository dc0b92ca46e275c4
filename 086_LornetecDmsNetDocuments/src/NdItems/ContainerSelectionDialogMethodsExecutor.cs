/*
 * Drives a COM container-selection dialog. SelectContainer opens it with fixed options, and
 * ProcessSelectionResult then polls the same interface until the result reports ready, before
 * mapping that result to a ContainerSelectionResult. The interface is cast once at construction,
 * and every call goes through it. Nothing in this code enforces an order between
 * SendSetAuthorizationContext and SelectContainer.
 */
namespace Lornetec.Dms.NetDocuments.NdItems;

using System.Globalization;
using System.Text;
using log4net;
using global::NetDocuments.Client.COM;
using global::NetDocuments.Client.COM.Interfaces;

public class ContainerSelectionDialogMethodsExecutor(dynamic comObject) : ExtensibilityExecutorBase
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(ContainerSelectionDialogMethodsExecutor));

    /// <summary>
    /// The cast runs at construction, so a COM object without IContainersDialog2 fails here and not
    /// at its first use.
    /// </summary>
    private readonly IContainersDialog2 iContainersDialog2 = (IContainersDialog2)comObject;

    public void SendSetAuthorizationContext(IAuthorizationContext context)
    {
        ExecuteMethod(
            () => { this.iContainersDialog2.SetAuthorizationContext(context); });
    }

    public ContainerSelectionResult SelectContainer(
        string? dialogTitle = null, string? selectButtonCaption = null, object? parentWindowHandle = null)
    {
        // Null, empty or whitespace-only arguments get defaults. For example, dialogTitle "  "
        // becomes "Select folder".
        var title = string.IsNullOrWhiteSpace(dialogTitle) ? "Select folder" : dialogTitle;
        var buttonCaption = string.IsNullOrWhiteSpace(selectButtonCaption) ? "Select" : selectButtonCaption;

        ExecuteMethod(() =>
        {
            this.iContainersDialog2.ShowExtendedContainerSelectionDialog(
                dialogTitle: title,
                selBtnCaption: buttonCaption,
                initNameToSave: null,
                initProfileAttributes: null,
                dialogOnTop: true,
                showSubscribeBox: false,
                initCabinetId: null,
                initContainerId: null,
                showFilingParentSelectCheckbox: false,
                parentWindowHandle: parentWindowHandle,
                showMakeDefaultCheckbox: true);
        });

        // The selection is not taken from the show call. It is read afterwards, once polling in
        // ProcessSelectionResult reports it ready.
        return ProcessSelectionResult();
    }

    private ContainerSelectionResult ProcessSelectionResult()
    {
        // Waits on MethodInvocationFinished, bounded by DIALOG_WAIT_TIME, so the result below is
        // read only after the wait.
        Waiter.For(this.MethodInvocationFinished, TimeConstants.DIALOG_WAIT_TIME, "Timeout exceeded.", 50);

        var selectionResult = this.iContainersDialog2.CheckExtendedContainerSelectionDialogResult();

        var operationResult = (ExtensibilityResult)selectionResult.Result;

        var resultMessage = new StringBuilder();
        resultMessage.AppendLine("ContainerSelectionResult");
        resultMessage.AppendLine(CultureInfo.InvariantCulture, $"Result - {operationResult}");
        resultMessage.AppendLine(CultureInfo.InvariantCulture, $"CabinetId - {selectionResult.CabinetId}");
        resultMessage.AppendLine(CultureInfo.InvariantCulture, $"ContainerId - {selectionResult.ContainerId}");
        resultMessage.AppendLine(CultureInfo.InvariantCulture, $"ContainerPath - {selectionResult.ContainerPath}");
        logger.Debug($"The OperationResult: {resultMessage}");

        // Cancel is checked before the status check, so a cancelled dialog returns the shared
        // Cancel instance and skips EnsureSuccessStatusCode.
        if (operationResult == ExtensibilityResult.Cancel)
        {
            return ContainerSelectionResult.Cancel;
        }

        NetDocumentsHelper.EnsureSuccessStatusCode(operationResult);

        var result = new ContainerSelectionResult(
            Cancelled: false,
            selectionResult.CabinetId,
            selectionResult.ContainerId,
            selectionResult.ContainerPath,
            selectionResult.ProfileAttributes);

        return result;
    }

    private bool MethodInvocationFinished()
    {
        // Fetches the dialog result again on every poll, and only its ResultReady flag is used.
        return this.iContainersDialog2.CheckExtendedContainerSelectionDialogResult().ResultReady;
    }
}
