/*
 * Turns each incoming IPC string into a parsed message, dispatches it to the handler for its type
 * and returns that handler's response to the pipe caller. HandleMessage parses the text first;
 * when the message names network paths, it asks LinkNetworkPathConsent about their servers and
 * then refuses, prompts in the background, or goes on with a possibly re-parsed message.
 * Single-file-path messages go to an IpcMessageAggregator with a 300 ms window, whose
 * IpcMessageReceived event brings them back through OnIpcMessageReceived on a background task
 * whose response is discarded; every other message is awaited directly.
 * HandleIpcMessageReceivedCore logs the message and refuses Pro-only messages unless the current
 * license is valid Pro. It then switches on the message type and turns exceptions into an
 * IpcResponseBuilder response, while the constructor wires the aggregator event that Dispose
 * removes.
 */
namespace Lornetec.CompareTool.BackgroundWorker.Core;

using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.BackgroundWorker.Handlers.AddInIntegration;
using Lornetec.CompareTool.BackgroundWorker.Handlers.ComparisonOperations;
using Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations;
using Lornetec.CompareTool.BackgroundWorker.Handlers.JobManagement;
using Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Files;

/// <summary>
/// Central message handler for desktop application.
/// </summary>
public sealed class IpcMessageRouter : IIpcMessageHandler, IDisposable
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(IpcMessageRouter));

    /// <summary>
    /// Text of the Failed response returned when a message listed in IsProLicenseRequired arrives
    /// without a valid Pro license; it is internal, so other code in the assembly can match on it.
    /// </summary>
    internal const string ProLicenseRequired = "A valid Pro license is required";

    /// <summary>
    /// Created and owned by this router with a 300 ms window; its event is subscribed in the
    /// constructor and removed, and the aggregator disposed, in Dispose.
    /// </summary>
    private readonly IpcMessageAggregator ipcMessageAggregator;
    /// <summary>
    /// Shares the dialog service with the consent object; it logs message sources, shows the error
    /// dialog and builds the unknown-message and exception responses.
    /// </summary>
    private readonly IpcResponseBuilder responseBuilder;
    /// <summary>
    /// Invoked once for each Pro-only message at handling time, so the license state is read when
    /// the message arrives rather than fixed at construction.
    /// </summary>
    private readonly Func<LicensedFeatures> licensedFeatures;
    /// <summary>
    /// Created here from the dialog service and disposed in Dispose; it gives a stored answer for a
    /// set of servers and can prompt for one asynchronously.
    /// </summary>
    private readonly LinkNetworkPathConsent networkPathConsent;

    /// <summary>
    /// Handler for empty message.
    /// </summary>
    private readonly EmptyMessageHandler emptyMessageHandler;

    /// <summary>
    /// Handler for Lornetec project files.
    /// </summary>
    private readonly LornetecProjectFileHandler lornetecProjectFileHandler;

    /// <summary>
    /// Handler for delimited arguments.
    /// </summary>
    private readonly DelimitedArgumentsHandler delimitedArgumentsHandler;

    /// <summary>
    /// Handler for legacy add-in.
    /// </summary>
    private readonly LegacyAddInHandler legacyAddInHandler;

    /// <summary>
    /// Handler for VSTO single file.
    /// </summary>
    private readonly VstoSingleFileHandler vstoAddInSingleFileHandler;

    /// <summary>
    /// Handler for VSTO two files.
    /// </summary>
    private readonly VstoTwoFilesHandler vstoAddInTwoFilesHandler;

    /// <summary>
    /// Handler for compare versions.
    /// </summary>
    private readonly CompareVersionsHandler compareVersionsHandler;

    /// <summary>
    /// Handler for comparison many files.
    /// </summary>
    private readonly ComparisonManyFilesHandler comparisonManyFilesHandler;

    /// <summary>
    /// Handler for comparison pair.
    /// </summary>
    private readonly ComparisonPairHandler comparisonPairHandler;

    /// <summary>
    /// Handler for one click many.
    /// </summary>
    private readonly OneClickManyHandler oneClickManyHandler;

    /// <summary>
    /// Handler for one click pair.
    /// </summary>
    private readonly OneClickPairHandler oneClickPairHandler;

    /// <summary>
    /// Handler for open redline.
    /// </summary>
    private readonly OpenRedlineHandler openRedlineHandler;

    /// <summary>
    /// Handler for HTML operations.
    /// </summary>
    private readonly HtmlCompareHandler htmlCompareHandler;
    /// <summary>
    /// Handler for HTML compare selection.
    /// </summary>
    private readonly HtmlCompareSelectionHandler htmlCompareSelectionHandler;
    /// <summary>
    /// Handler for HTML annotate revisions.
    /// </summary>
    private readonly HtmlAnnotateRevisionsHandler htmlAnnotateRevisionsHandler;
    /// <summary>
    /// Handler for HTML serialize editor redline.
    /// </summary>
    private readonly HtmlSerializeEditorRedlineHandler htmlSerializeEditorRedlineHandler;
    /// <summary>
    /// Handler for HTML prepare editor redline.
    /// </summary>
    private readonly HtmlPrepareEditorRedlineHandler htmlPrepareEditorRedlineHandler;
    /// <summary>
    /// Handler for HTML accept revision.
    /// </summary>
    private readonly HtmlAcceptRevisionHandler htmlAcceptRevisionHandler;
    /// <summary>
    /// Handler for HTML reject revision.
    /// </summary>
    private readonly HtmlRejectRevisionHandler htmlRejectRevisionHandler;
    /// <summary>
    /// Handler for HTML accept all revisions.
    /// </summary>
    private readonly HtmlAcceptAllHandler htmlAcceptAllHandler;
    /// <summary>
    /// Handler for HTML reject all revisions.
    /// </summary>
    private readonly HtmlRejectAllHandler htmlRejectAllHandler;
    /// <summary>
    /// Handler for HTML clear annotations.
    /// </summary>
    private readonly HtmlClearAnnotationsHandler htmlClearAnnotationsHandler;
    /// <summary>
    /// Handler for HTML obfuscate emails.
    /// </summary>
    private readonly HtmlObfuscateEmailsHandler htmlObfuscateEmailsHandler;
    /// <summary>
    /// Handler for HTML copy to clipboard.
    /// </summary>
    private readonly HtmlCopyToClipboardHandler htmlCopyToClipboardHandler;

    // Query Operations
    /// <summary>
    /// Handler for DMS query.
    /// </summary>
    private readonly DmsQueryHandler dmsQueryHandler;
    /// <summary>
    /// Handler for DMS batch query.
    /// </summary>
    private readonly DmsBatchQueryHandler dmsBatchQueryHandler;
    /// <summary>
    /// Handler for recent files query.
    /// </summary>
    private readonly RecentFilesHandler recentFilesHandler;
    /// <summary>
    /// Handler for open Office documents query.
    /// </summary>
    private readonly OpenOfficeDocumentsHandler openOfficeDocumentsHandler;
    /// <summary>
    /// Handler for desktop info query.
    /// </summary>
    private readonly DesktopInfoHandler desktopInfoHandler;
    /// <summary>
    /// Handler for profiles query.
    /// </summary>
    private readonly ProfilesHandler profilesHandler;
    /// <summary>
    /// Handler for document versions query.
    /// </summary>
    private readonly DocumentVersionsHandler documentVersionsHandler;
    /// <summary>
    /// Handler for redline in email license query.
    /// </summary>
    private readonly RedlineInEmailLicenseHandler redlineInEmailLicenseHandler;
    /// <summary>
    /// Handler for pick from DMS query.
    /// </summary>
    private readonly PickFromDmsHandler pickFromDmsHandler;
    /// <summary>
    /// Handler for setting query.
    /// </summary>
    private readonly SettingQueryHandler settingQueryHandler;
    /// <summary>
    /// Handler for temp file query.
    /// </summary>
    private readonly TempFileQueryHandler tempFileQueryHandler;

    // Job Management
    private readonly JobStatusHandler jobStatusHandler;
    /// <summary>
    /// Of the job messages, only the status query and the cancel command are handled without a Pro
    /// license; the export-options, multi-export, viewer and changes-data messages are listed in
    /// IsProLicenseRequired.
    /// </summary>
    private readonly JobCancelHandler jobCancelHandler;
    private readonly JobExportOptionsHandler jobExportOptionsHandler;
    private readonly JobMultiExportExecutionHandler jobMultiExportExecutionHandler;
    private readonly JobViewerHandler jobViewerHandler;
    private readonly JobChangesDataHandler jobChangesDataHandler;

    /// <summary>
    /// Compares two email texts for the compare-email message.
    /// </summary>
    private readonly ICompareEmailsService compareEmailsService;

    /// <summary>
    /// Initializes a new instance of the <see cref="IpcMessageRouter"/> class.
    /// </summary>
    /// <param name="dialogService">Dialog service for UI interactions.</param>
    /// <param name="emptyMessageHandler">Handler for empty messages sent when application is rebooting.</param>
    /// <param name="lornetecProjectFileHandler">Handler for Lornetec project files.</param>
    /// <param name="delimitedArgumentsHandler">Handler for delimited arguments sent from add-ins.</param>
    /// <param name="legacyAddInHandler">Handler for legacy add-in.</param>
    /// <param name="vstoAddInSingleFileHandler">Handler for VSTO single file sent from modern add-ins.</param>
    /// <param name="vstoAddInTwoFilesHandler">Handler for VSTO two files sent from modern add-ins.</param>
    /// <param name="compareVersionsHandler">Handler for version comparisons.</param>
    /// <param name="comparisonManyFilesHandler">Handler for many-file comparisons.</param>
    /// <param name="htmlCompareHandler">Handler for HTML comparisons.</param>
    /// <param name="comparisonPairHandler">Handler for pair comparisons.</param>
    /// <param name="oneClickManyHandler">Handler for one-click many-file comparisons.</param>
    /// <param name="oneClickPairHandler">Handler for one-click pair comparisons.</param>
    /// <param name="openRedlineHandler">Handler for opening redlines.</param>
    /// <param name="licensedFeatures">Provides the licensed features checked before Pro-only messages are handled.</param>
    /// <param name="compareEmailsService">Compares the two email texts of a compare-email message.</param>
    public IpcMessageRouter(
        IDialogService dialogService,
        Func<LicensedFeatures> licensedFeatures,
        EmptyMessageHandler emptyMessageHandler,
        LornetecProjectFileHandler lornetecProjectFileHandler,
        DelimitedArgumentsHandler delimitedArgumentsHandler,
        LegacyAddInHandler legacyAddInHandler,
        VstoSingleFileHandler vstoAddInSingleFileHandler,
        VstoTwoFilesHandler vstoAddInTwoFilesHandler,
        CompareVersionsHandler compareVersionsHandler,
        ComparisonManyFilesHandler comparisonManyFilesHandler,
        ComparisonPairHandler comparisonPairHandler,
        OneClickManyHandler oneClickManyHandler,
        OneClickPairHandler oneClickPairHandler,
        OpenRedlineHandler openRedlineHandler,
        HtmlCompareHandler htmlCompareHandler,
        HtmlCompareSelectionHandler htmlCompareSelectionHandler,
        HtmlAnnotateRevisionsHandler htmlAnnotateRevisionsHandler,
        HtmlSerializeEditorRedlineHandler htmlSerializeEditorRedlineHandler,
        HtmlPrepareEditorRedlineHandler htmlPrepareEditorRedlineHandler,
        HtmlAcceptRevisionHandler htmlAcceptRevisionHandler,
        HtmlRejectRevisionHandler htmlRejectRevisionHandler,
        HtmlAcceptAllHandler htmlAcceptAllHandler,
        HtmlRejectAllHandler htmlRejectAllHandler,
        HtmlClearAnnotationsHandler htmlClearAnnotationsHandler,
        HtmlObfuscateEmailsHandler htmlObfuscateEmailsHandler,
        HtmlCopyToClipboardHandler htmlCopyToClipboardHandler,
        DmsQueryHandler isDmsQueryHandler,
        DmsBatchQueryHandler isDmsBatchQueryHandler,
        RecentFilesHandler getRecentFilesQueryHandler,
        OpenOfficeDocumentsHandler getOpenOfficeDocumentsHandler,
        DesktopInfoHandler getDesktopInfoHandler,
        ProfilesHandler getProfilesQueryHandler,
        DocumentVersionsHandler getDocumentVersionsQueryHandler,
        RedlineInEmailLicenseHandler getRedlineInEmailLicenseQueryHandler,
        PickFromDmsHandler pickFromDmsHandler,
        SettingQueryHandler settingQueryHandler,
        TempFileQueryHandler getTempFileQueryHandler,
        JobStatusHandler getJobStatusHandler,
        JobCancelHandler cancelJobHandler,
        JobExportOptionsHandler getJobExportOptionsHandler,
        JobMultiExportExecutionHandler executeJobMultiExportHandler,
        JobViewerHandler openViewerForJobHandler,
        JobChangesDataHandler getJobChangesDataHandler,
        ICompareEmailsService compareEmailsService)
    {
        // The 300 ms value is the window exposed through AggregationWindow; how messages are
        // grouped within it is up to the aggregator.
        this.ipcMessageAggregator = new IpcMessageAggregator(TimeSpan.FromMilliseconds(300));
        this.responseBuilder = new IpcResponseBuilder(dialogService);
        this.licensedFeatures = licensedFeatures;
        this.networkPathConsent = new LinkNetworkPathConsent(dialogService);
        this.emptyMessageHandler = emptyMessageHandler;
        this.lornetecProjectFileHandler = lornetecProjectFileHandler;
        this.delimitedArgumentsHandler = delimitedArgumentsHandler;
        this.legacyAddInHandler = legacyAddInHandler;
        this.vstoAddInSingleFileHandler = vstoAddInSingleFileHandler;
        this.vstoAddInTwoFilesHandler = vstoAddInTwoFilesHandler;
        this.compareVersionsHandler = compareVersionsHandler;
        this.comparisonManyFilesHandler = comparisonManyFilesHandler;
        this.comparisonPairHandler = comparisonPairHandler;
        this.oneClickManyHandler = oneClickManyHandler;
        this.oneClickPairHandler = oneClickPairHandler;
        this.openRedlineHandler = openRedlineHandler;
        this.htmlCompareHandler = htmlCompareHandler;
        this.htmlCompareSelectionHandler = htmlCompareSelectionHandler;
        this.htmlAnnotateRevisionsHandler = htmlAnnotateRevisionsHandler;
        this.htmlSerializeEditorRedlineHandler = htmlSerializeEditorRedlineHandler;
        this.htmlPrepareEditorRedlineHandler = htmlPrepareEditorRedlineHandler;
        this.htmlAcceptRevisionHandler = htmlAcceptRevisionHandler;
        this.htmlRejectRevisionHandler = htmlRejectRevisionHandler;
        this.htmlAcceptAllHandler = htmlAcceptAllHandler;
        this.htmlRejectAllHandler = htmlRejectAllHandler;
        this.htmlClearAnnotationsHandler = htmlClearAnnotationsHandler;
        this.htmlObfuscateEmailsHandler = htmlObfuscateEmailsHandler;
        this.htmlCopyToClipboardHandler = htmlCopyToClipboardHandler;
        // From here on, the parameter names differ from the field names; each argument is stored
        // in the field of its own type.
        this.dmsQueryHandler = isDmsQueryHandler;
        this.dmsBatchQueryHandler = isDmsBatchQueryHandler;
        this.recentFilesHandler = getRecentFilesQueryHandler;
        this.openOfficeDocumentsHandler = getOpenOfficeDocumentsHandler;
        this.desktopInfoHandler = getDesktopInfoHandler;
        this.profilesHandler = getProfilesQueryHandler;
        this.documentVersionsHandler = getDocumentVersionsQueryHandler;
        this.redlineInEmailLicenseHandler = getRedlineInEmailLicenseQueryHandler;
        this.pickFromDmsHandler = pickFromDmsHandler;
        this.settingQueryHandler = settingQueryHandler;
        this.tempFileQueryHandler = getTempFileQueryHandler;
        this.jobStatusHandler = getJobStatusHandler;
        this.jobCancelHandler = cancelJobHandler;
        this.jobExportOptionsHandler = getJobExportOptionsHandler;
        this.jobMultiExportExecutionHandler = executeJobMultiExportHandler;
        this.jobViewerHandler = openViewerForJobHandler;
        this.jobChangesDataHandler = getJobChangesDataHandler;
        this.compareEmailsService = compareEmailsService;

        // The subscription is added after every field is assigned, so a raised event finds all
        // handlers in place; Dispose removes this same delegate.
        this.ipcMessageAggregator.IpcMessageReceived += this.OnIpcMessageReceived;
    }

    /// <summary>
    /// Gets the aggregation window.
    /// </summary>
    public TimeSpan AggregationWindow => this.ipcMessageAggregator.AggregationWindow;

    /// <summary>
    /// Raised by the aggregator for the messages it collected; the work moves to a background task,
    /// and the response built by the core method is dropped because no pipe caller waits for it.
    /// </summary>
    private void OnIpcMessageReceived(object? sender, IpcMessage ipcMessage)
    {
        this.FireAndForget(() => this.HandleIpcMessageReceivedCore(ipcMessage));
    }

    /// <summary>
    /// Runs the action on the thread pool and discards the task, so callers return at once. The
    /// core method catches its own exceptions and returns a response, so this catch mostly sees
    /// failures from other work, such as the consent prompt started in PromptByFile, and reports
    /// them by logging and showing the error dialog.
    /// </summary>
    private void FireAndForget(Func<Task> asyncAction)
    {
        _ = Task.Run(async () =>
        {
            try
            {
                await asyncAction().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Logger.Error($"Error handling IPC message: {exception.Message}", exception);
                this.responseBuilder.ShowErrorDialogue();
            }
        });
    }

    /// <summary>
    /// Shared by the direct path in HandleMessage, the aggregated path and the prompt path. All
    /// three pass through the same Pro license check and the same type switch.
    /// </summary>
    private async Task<IpcMessageResponse> HandleIpcMessageReceivedCore(IpcMessage message)
    {
        try
        {
            Logger.Info($"Handling IPC message: {message.GetType().Name}");
            // Only messages carrying a Lornetec scheme with a non-null Source have their origin
            // logged.
            if (message is ILornetecScheme scheme && (scheme.Source is not null))
            {
                this.responseBuilder.LogMessageSource(scheme.Source);
            }

            // The license delegate is only invoked when the message needs Pro, because && stops
            // early. A refused message never reaches its handler, and the caller gets a Failed
            // response carrying ProLicenseRequired.
            if (IsProLicenseRequired(message) && !this.licensedFeatures().IsValidPro)
            {
                Logger.Warn($"Refusing {message.GetType().Name}: needs a valid Pro license");
                return new IpcMessageResponse.Failed(ProLicenseRequired);
            }

            // Cases that end with an Empty response ignore whatever the handler did, so the caller
            // learns nothing of its outcome. Cases that return the handler's result pass that
            // response back unchanged.
            switch (message)
            {
                case IpcMessage.Empty:
                    this.emptyMessageHandler.Handle();
                    return new IpcMessageResponse.Empty();
                case IpcMessage.Silent:
                    // This handler is static, so it needs no injected field.
                    SilentStartHandler.Handle();
                    return new IpcMessageResponse.Empty();
                case IpcMessage.LornetecProjectFile lornetecProjectMessage:
                    this.lornetecProjectFileHandler.Handle(lornetecProjectMessage);
                    return new IpcMessageResponse.Empty();
                case IpcMessage.DelimitedArguments delimitedArgumentsMessage:
                    this.delimitedArgumentsHandler.Handle(delimitedArgumentsMessage);
                    return new IpcMessageResponse.Empty();
                case IpcMessage.LegacyAddIn legacyAddInMessage:
                    this.legacyAddInHandler.Handle(legacyAddInMessage);
                    return new IpcMessageResponse.Empty();

                case IpcMessage.VstoAddInSingleFile vstoAddInSingleFileMessage:
                    this.vstoAddInSingleFileHandler.Handle(vstoAddInSingleFileMessage);
                    return new IpcMessageResponse.Empty();

                case IpcMessage.VstoAddInTwoFiles vstoAddInTwoFilesMessage:
                    this.vstoAddInTwoFilesHandler.Handle(vstoAddInTwoFilesMessage);
                    return new IpcMessageResponse.Empty();

                case IpcMessage.CompareVersions compareVersionsMessage:
                    this.compareVersionsHandler.Handle(compareVersionsMessage);
                    return new IpcMessageResponse.Empty();
                // CompareVersionsMany shares the handler with CompareVersions, and the overload is
                // chosen by the message type.
                case IpcMessage.CompareVersionsMany compareVersionsMessage:
                    this.compareVersionsHandler.Handle(compareVersionsMessage);
                    return new IpcMessageResponse.Empty();
                case IpcMessage.ComparisonManyFiles comparisonManyFilesMessage:
                    this.comparisonManyFilesHandler.Handle(comparisonManyFilesMessage);
                    return new IpcMessageResponse.Empty();
                case IpcMessage.ComparisonPair comparisonPairMessage:
                    {
                        // The handler returns either a process id or a text prefixed with "ERR:".
                        // For example, "ERR:file locked" becomes Failed("file locked") after
                        // skipping the four prefix characters, while "1234" becomes the JSON
                        // content {"a":"1234"}. A null result throws on StartsWith and ends in the
                        // catch below.
                        var processId = await this.comparisonPairHandler.Handle(comparisonPairMessage).ConfigureAwait(false);
                        if (processId.StartsWith("ERR:", StringComparison.Ordinal))
                        {
                            return new IpcMessageResponse.Failed(processId[4..]);
                        }
                        return new IpcMessageResponse.ContentResponse(
                            System.Text.Json.JsonSerializer.Serialize(
                                new { a = processId }));
                    }

                case IpcMessage.OneClickMany oneClickManyMessage:
                    this.oneClickManyHandler.Handle(oneClickManyMessage);
                    return new IpcMessageResponse.Empty();
                case IpcMessage.OneClickPair oneClickPairMessage:
                    this.oneClickPairHandler.Handle(oneClickPairMessage);
                    return new IpcMessageResponse.Empty();
                case IpcMessage.OpenRedline openRedlineMessage:
                    this.openRedlineHandler.Handle(openRedlineMessage);
                    return new IpcMessageResponse.Empty();
                // The HTML compare and compare-selection handlers are asynchronous and awaited,
                // while the revision, annotation, email and clipboard handlers below return their
                // response synchronously.
                case IpcMessage.HtmlCompare htmlCompareMessage:
                    return await this.htmlCompareHandler.Handle(htmlCompareMessage).ConfigureAwait(false);

                case IpcMessage.HtmlCompareSelection htmlCompareSelectionMessage:
                    return await this.htmlCompareSelectionHandler.Handle(htmlCompareSelectionMessage).ConfigureAwait(false);

                case IpcMessage.HtmlAnnotateRevisions htmlAnnotateRevisionsMessage:
                    return this.htmlAnnotateRevisionsHandler.Handle(htmlAnnotateRevisionsMessage);

                case IpcMessage.HtmlSerializeEditorRedline htmlSerializeEditorRedlineMessage:
                    return this.htmlSerializeEditorRedlineHandler.Handle(htmlSerializeEditorRedlineMessage);

                case IpcMessage.HtmlPrepareEditorRedline htmlPrepareEditorRedlineMessage:
                    return this.htmlPrepareEditorRedlineHandler.Handle(htmlPrepareEditorRedlineMessage);

                case IpcMessage.HtmlAcceptRevision htmlAcceptRevisionMessage:
                    return this.htmlAcceptRevisionHandler.Handle(htmlAcceptRevisionMessage);

                case IpcMessage.HtmlRejectRevision htmlRejectRevisionMessage:
                    return this.htmlRejectRevisionHandler.Handle(htmlRejectRevisionMessage);

                case IpcMessage.HtmlAcceptAll htmlAcceptAllMessage:
                    return this.htmlAcceptAllHandler.Handle(htmlAcceptAllMessage);

                case IpcMessage.HtmlRejectAll htmlRejectAllMessage:
                    return this.htmlRejectAllHandler.Handle(htmlRejectAllMessage);

                case IpcMessage.HtmlClearAnnotations htmlClearAnnotationsMessage:
                    return this.htmlClearAnnotationsHandler.Handle(htmlClearAnnotationsMessage);

                // Fragment-level clearing reuses the handler for whole-document clearing, and the
                // overload is picked by the message type.
                case IpcMessage.HtmlClearFragmentAnnotations htmlClearFragmentAnnotationsMessage:
                    return this.htmlClearAnnotationsHandler.Handle(htmlClearFragmentAnnotationsMessage);

                case IpcMessage.HtmlObfuscateEmails htmlObfuscateEmailsMessage:
                    return this.htmlObfuscateEmailsHandler.Handle(htmlObfuscateEmailsMessage);

                case IpcMessage.HtmlCopyToClipboard htmlCopyToClipboardMessage:
                    return this.htmlCopyToClipboardHandler.Handle(htmlCopyToClipboardMessage);

                case IpcMessage.IsDmsQuery isDmsQueryMessage:
                    return this.dmsQueryHandler.Handle(isDmsQueryMessage);

                // This handler is awaited, unlike the single DMS query above it, which answers
                // synchronously.
                case IpcMessage.IsDmsBatchQuery isDmsBatchQueryMessage:
                    return await this.dmsBatchQueryHandler.Handle(isDmsBatchQueryMessage).ConfigureAwait(false);

                case IpcMessage.GetRecentFilesQuery getRecentFilesQueryMessage:
                    return this.recentFilesHandler.Handle(getRecentFilesQueryMessage);
                case IpcMessage.GetOpenOfficeDocumentsQuery getOpenOfficeDocumentsMessage:
                    return this.openOfficeDocumentsHandler.Handle(getOpenOfficeDocumentsMessage);
                case IpcMessage.GetDesktopInfoQuery getDesktopInfoQueryMessage:
                    return this.desktopInfoHandler.Handle(getDesktopInfoQueryMessage);
                case IpcMessage.GetProfilesQuery getProfilesQueryMessage:
                    return this.profilesHandler.Handle(getProfilesQueryMessage);
                case IpcMessage.GetDocumentVersionsQuery getDocumentVersionsQueryMessage:
                    return await this.documentVersionsHandler.Handle(getDocumentVersionsQueryMessage).ConfigureAwait(false);
                case IpcMessage.GetRedlineInEmailLicenseQuery getRedlineInEmailLicenseQueryMessage:
                    return this.redlineInEmailLicenseHandler.Handle(getRedlineInEmailLicenseQueryMessage);

                case IpcMessage.PickFromDmsQuery pickFromDmsQuery:
                    return await this.pickFromDmsHandler.Handle(pickFromDmsQuery).ConfigureAwait(false);

                // Job handlers build their own responses; only the last four job messages here are
                // gated by the Pro check above.
                case IpcMessage.GetJobStatusQuery getJobStatusMessage:
                    return this.jobStatusHandler.Handle(getJobStatusMessage);
                case IpcMessage.CancelJobCommand cancelJobMessage:
                    return this.jobCancelHandler.Handle(cancelJobMessage);
                case IpcMessage.GetJobExportOptionsQuery getJobExportOptionsQueryMessage:
                    return this.jobExportOptionsHandler.Handle(getJobExportOptionsQueryMessage);
                case IpcMessage.ExecuteJobMultiExportCommand executeJobMultiExportCommandMessage:
                    return await this.jobMultiExportExecutionHandler.Handle(executeJobMultiExportCommandMessage).ConfigureAwait(false);
                case IpcMessage.OpenViewerForJobCommand openViewerForJobCommandMessage:
                    return this.jobViewerHandler.Handle(openViewerForJobCommandMessage);
                case IpcMessage.GetJobChangesDataQuery getJobChangesDataQueryMessage:
                    return this.jobChangesDataHandler.Handle(getJobChangesDataQueryMessage);

                case IpcMessage.GetSettingQuery getSettingQueryMessage:
                    return this.settingQueryHandler.Handle(getSettingQueryMessage);

                // Reads and writes of settings share one handler, and the overload is chosen by
                // the message type.
                case IpcMessage.SetSettingCommand setSettingCommandMessage:
                    return this.settingQueryHandler.Handle(setSettingCommandMessage);

                case IpcMessage.GetTempFileQuery getTempFileQueryMessage:
                    return this.tempFileQueryHandler.Handle(getTempFileQueryMessage);

                case IpcMessage.CompareEmail compareEmailMessage:
                    {
                        // The service compares text files, so each email text goes to its own temp
                        // .txt file; the reply is the path of the result file.
                        var oldTxt = TempFileFactory.FromContent("original.txt", compareEmailMessage.OldContent).FilePath;
                        var newTxt = TempFileFactory.FromContent("modified.txt", compareEmailMessage.NewContent).FilePath;
                        // Both temp files are written before the service runs. If writing either
                        // file or the comparison fails, the exception goes to the catch below, and
                        // the caller gets the exception response instead of a result path.
                        var resultPath = await this.compareEmailsService.Handle(oldTxt, newTxt).ConfigureAwait(false);
                        return new IpcMessageResponse.CompareEmail(resultPath);
                    }

                // Any message type without a case gets the builder's unknown-message response
                // instead of an exception.
                default:
                    return this.responseBuilder.BuildUnknownMessageResponse();
            }
        }
        catch (Exception exception)
        {
            // Exceptions from parsing into handlers are turned into a response tagged with this
            // method's name. Because of this, the direct pipe path still gets a reply, and the
            // background paths never see the exception.
            return this.responseBuilder.BuildExceptionResponse(exception, nameof(HandleIpcMessageReceivedCore));
        }
    }

    /// <summary>
    /// Decides before dispatch which messages need Pro. A ComparisonPair needs Pro only as a
    /// background job: with IsBackgroundJob false this returns false and the pair runs unlicensed,
    /// while with true it returns true. A new Pro-only message type must be added to this list, or
    /// it will run without the check.
    /// </summary>
    private static bool IsProLicenseRequired(IpcMessage message) =>
        message switch
        {
            IpcMessage.ComparisonPair comparisonPair => comparisonPair.IsBackgroundJob,
            IpcMessage.LornetecProjectFile
                or IpcMessage.HtmlCompare
                or IpcMessage.HtmlCompareSelection
                or IpcMessage.HtmlAnnotateRevisions
                or IpcMessage.HtmlSerializeEditorRedline
                or IpcMessage.HtmlPrepareEditorRedline
                or IpcMessage.HtmlAcceptRevision
                or IpcMessage.HtmlRejectRevision
                or IpcMessage.HtmlAcceptAll
                or IpcMessage.HtmlRejectAll
                or IpcMessage.HtmlClearAnnotations
                or IpcMessage.HtmlClearFragmentAnnotations
                or IpcMessage.HtmlObfuscateEmails
                or IpcMessage.CompareEmail
                or IpcMessage.HtmlCopyToClipboard
                or IpcMessage.PickFromDmsQuery
                or IpcMessage.GetJobExportOptionsQuery
                or IpcMessage.ExecuteJobMultiExportCommand
                or IpcMessage.OpenViewerForJobCommand
                or IpcMessage.GetJobChangesDataQuery => true,
            _ => false,
        };

    /// <summary>
    /// Parses and handles a message that comes as a string.
    /// </summary>
    public async Task<IpcMessageResponse> HandleMessage(string message)
    {
        // The whole pipeline is guarded, so a failure in parsing, path consent or aggregation
        // comes back as a Failed response carrying the exception text.
        try
        {
            // The first parse uses false; a second parse with true is made only when a named
            // network path contains '+'.
            var ipcMessage = IpcMessageParser.Parse(message, false);
            // Consent is only involved when the message names at least one network path; other
            // messages go straight to aggregation or dispatch with this first parse.
            var linkedNetworkPaths = LinkNetworkPathConsent.NetworkPathsNamedBy(ipcMessage);
            if (linkedNetworkPaths.Count > 0)
            {
                // Returns the first parse unchanged when no named path contains '+'; otherwise
                // returns a new parse of the same text.
                var resolved = ConfrontMislabeledPath(message, ipcMessage, linkedNetworkPaths);
                // The paths from both parses are combined and deduplicated, so consent covers
                // every server that either reading names, and a path named by both appears once.
                var namedPaths = linkedNetworkPaths
                    .Concat(LinkNetworkPathConsent.NetworkPathsNamedBy(resolved))
                    .Distinct()
                    .ToList();
                var servers = NetworkPath.ServersOf(namedPaths);
                // The stored answer has three states: null leads to a background prompt, false
                // refuses the message, and true lets the re-resolved message continue.
                var allowed = this.networkPathConsent.Answer(servers);
                if (allowed is null)
                {
                    // Returns at once; any handling of the message happens later on a background
                    // task if the user allows it.
                    return this.PromptByFile(message, ipcMessage, namedPaths, servers);
                }
                if (allowed == false)
                {
                    // The refusal is a Failed response whose text is the JSON built by Answer, so
                    // the caller can read the code field.
                    return Answer("NETWORK_SHARE_REFUSED", "Opening files from this network location was refused in Lornetec");
                }
                // Only this path replaces the first parse, so the re-parsed message is used only
                // when consent was already granted.
                ipcMessage = resolved;
            }

            // Aggregated messages get Empty right away. Their later handling, license refusal or
            // errors travel through OnIpcMessageReceived and never reach this caller.
            if (ipcMessage is IpcMessage.SingleFilePath singleFilePath)
            {
                // Will get aggregated, no response body
                this.ipcMessageAggregator.Handle(singleFilePath);
                return new IpcMessageResponse.Empty();
            }

            // Important: have to wait until completed so .NET pipe IPC doesn't close on us
            return await this.HandleIpcMessageReceivedCore(ipcMessage).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // Logs the full exception, while the caller only receives its message text.
            Logger.Error($"Exception in IPC message handling: {exception.Message}", exception);
            return new IpcMessageResponse.Failed(exception.Message);
        }
    }

    /// <summary>
    /// Starts the consent prompt without blocking the pipe reply. For most messages it answers
    /// Empty and handles the message after the user allows it. For a background-job pair it asks
    /// but never handles the message, and tells the caller to send it again.
    /// </summary>
    private IpcMessageResponse PromptByFile(string message, IpcMessage ipcMessage, IReadOnlyList<string> linkedNetworkPaths, IReadOnlyCollection<string> servers)
    {
        // Only a ComparisonPair marked as a background job sets this flag. Other pair comparisons
        // and all other message types leave it false.
        var hasIncoming = ipcMessage is IpcMessage.ComparisonPair { IsBackgroundJob: true };
        this.FireAndForget(async () =>
        {
            // Refusal ends the task with nothing handled. When the flag is set, even an allowed
            // prompt ends here, because the caller was already told to retry.
            if (!await this.networkPathConsent.AllowAsync(servers).ConfigureAwait(false) || hasIncoming)
            {
                return;
            }
            // The paths passed here are the combined, deduplicated list, so the '+' test sees the
            // paths from both parses.
            var resolved = ConfrontMislabeledPath(message, ipcMessage, linkedNetworkPaths);
            await this.HandleIpcMessageReceivedCore(resolved).ConfigureAwait(false);
        });
        // The flagged case returns a Failed JSON answer with a consent-required code, and every
        // other case returns Empty while the prompt is still open.
        return hasIncoming
            ? Answer("NETWORK_SHARE_CONSENT_REQUIRED", "Lornetec is asking whether to open files from this network location. Answer there, then try again")
            : new IpcMessageResponse.Empty();
    }

    // Messages naming a path that contains '+' are parsed again with their source link paths recovered.
    private static IpcMessage ConfrontMislabeledPath(string message, IpcMessage ipcMessage, IReadOnlyList<string> linkedNetworkPaths)
    {
        // For example, when no named path contains '+', the first parse is returned as is and the
        // text is not parsed again.
        if (!linkedNetworkPaths.Any(path => path.Contains('+')))
        {
            return ipcMessage;
        }
        return IpcMessageParser.Parse(message, true);
    }

    /// <summary>
    /// Wraps a code and a text as JSON with properties success, error and message. For example, a
    /// refused share yields a Failed response whose text reads
    /// {"success":false,"error":"NETWORK_SHARE_REFUSED","message":...}.
    /// </summary>
    private static IpcMessageResponse.Failed Answer(string code, string message) =>
        new IpcMessageResponse.Failed(System.Text.Json.JsonSerializer.Serialize(new { success = false, error = code, message }));

    /// <summary>
    /// Detaches the handler first so the aggregator stops routing to this router, then disposes the
    /// two objects the router created. The handlers and the service passed to the constructor are
    /// not disposed here.
    /// </summary>
    public void Dispose()
    {
        this.ipcMessageAggregator.IpcMessageReceived -= this.OnIpcMessageReceived;
        this.ipcMessageAggregator.Dispose();
        this.networkPathConsent.Dispose();
    }
}
