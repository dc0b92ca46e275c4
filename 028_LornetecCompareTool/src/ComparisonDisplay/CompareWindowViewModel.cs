/*
 * Runs one comparison viewer tab: it hosts the embedded web viewer, answers the requests the
 * viewer sends over its transport, and feeds it documents, change data and export ("next steps")
 * options as background comparison outputs arrive. The constructor creates the web frame host and
 * points the transport's callbacks at private handlers. OnLoaded then builds the export options
 * and, for DOCX redline results, subscribes to asynchronous generation tasks. Their completions
 * register file URLs with the scheme handler, push those URLs over the transport and record them
 * in the shared window context's ViewerConfig and temp file sets. Re-comparisons started from the
 * viewer run in a child IoC scope, post-process the new result, swap it into the window context on
 * the dispatcher and reload the viewer. Data that must survive a viewer reload, namely the last
 * change list and any pending change selections, is kept here and replayed when the viewer reports
 * it is ready.
 */
using Autofac;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.ComparisonDisplay.EmailShare;
using Lornetec.CompareTool.ComparisonDisplay.SaveFileFromViewerDialog;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.CustomControls.Dialog;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Exporters.Composition;
using Lornetec.CompareTool.Exporters.Configuration;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.InputFile;
using Lornetec.CompareTool.Ioc;
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.CompareTool.Notifications;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.CompareTool.Shell.Content;
using Lornetec.CompareTool.Viewer;
using Lornetec.CompareTool.WebFrameManagement;
using ElraVan.WebHost;
using ElraVan.WebHost.ComparisonViewer.Transport;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Ioc;
using Lornetec.Json;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WebFrame;
using Lornetec.WebFrame.Abstractions;
using Lornetec.WPF;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using Lornetec.CompareTool.ComparisonPostProcessors.InteractivePostProcessors;
using QuickCompareSettings = Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool.ComparisonDisplay
{
    /// <summary>
    /// The view model doubles as the IWebFrame for the tab, exposing the host form and using
    /// WindowTitle as its display name. It is disposable because it owns the web frame host and the
    /// side-by-side preparation, and Dispose releases both.
    /// </summary>
    public sealed class CompareWindowViewModel : StepViewModelBase, IDisposable, IWebFrame
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CompareWindowViewModel));
        private readonly WebFrameHost _webFrameHost;
        private readonly ComparisonWindowContext _windowContext;
        private readonly IDialogService _dialogService;
        private readonly IDispatcherWrapper _dispatcher;
        private readonly IDesktopSettingsProvider _desktopSettings;
        private readonly Func<LicensedFeatures> _licensedFeatures;
        private readonly IDialog _dialog;
        private readonly BundleSchemeHandlerFactory _schemeHandlerFactory;
        private readonly SaveFileFromViewerDialogService _saveFileDialogService;
        private readonly ComparisonViewerTransportHandler _transport;
        private readonly ExportOutputGenerator _exportOutputGenerator;
        private readonly OutputExporterResultHandler _exporterResultHandler;
        private readonly IEnumerable<IOutputExporter> _exporters;
        private readonly IComparisonResult _comparisonResult;
        private readonly FilesZipper _filesZipper;
        private readonly ITempFileFactory _tempFileFactory;
        private readonly IRedlineProfilesService _redlineProfilesService;
        private readonly IocContainer _container;
        private readonly IPostProcessor<DocxRedlineComparisonResult> _docxPostProcessor;
        private readonly IPostProcessor<SideBySidePdfComparisonResult> _sideBySidePostProcessor;
        private readonly IPostProcessor<XlsxRedlineComparisonResult> _xlsxPostProcessor;
        private readonly IPostProcessor<PptxRedlineComparisonResult> _pptxPostProcessor;
        private readonly IExportOptionsBuilder _exportOptionsBuilder;
        private readonly IIdealDataService _idealDataService;
        private readonly RedlineSideBySideViewPreparation _sideBySidePreparation;
        /// <summary>
        /// Non-null while a re-comparison started from the viewer is running.
        /// HandleRerunComparisonAsync creates it, and the run's finished handler disposes it and
        /// clears it again. OnCancelCurrentComparison can therefore only cancel while this is set
        /// and not yet cancelled.
        /// </summary>
        private CancellationTokenSource? _comparisonCancellation;
        /// <summary>
        /// Most recent DOCX change list. RaiseEmitReady replays it into a freshly loaded viewer.
        /// ApplyRecompareResult clears it so that data from the previous result is never pushed
        /// into a viewer showing the new one.
        /// </summary>
        private DocxRedlineChangeListResponse? _lastChangeList;
        /// <summary>
        /// Change selections requested before the viewer transport was ready. Only the latest
        /// request is kept, and FlushPendingSelectChanges sends it once and then clears it.
        /// </summary>
        private string[]? _pendingSelectChanges;
        private readonly ExportsViewModel _exportsViewModel;
        private readonly PrintViewModel _printViewModel;
        private bool _showDebugTools;
        private bool _syncScrollEnabled;
        private ESidePanel _openedSidePanel;
        private ViewerViewMode _viewMode;
        /// <summary>
        /// Backing delegate for the EmitReady event. The custom accessors below update it
        /// atomically so that subscribers can be added or removed from any thread.
        /// </summary>
        private EventHandler? _emitReady;
        
        public ExportsViewModel ExportsViewModel => this._exportsViewModel;
        public PrintViewModel PrintViewModel => this._printViewModel;
        
        public bool ShowDebugTools
        {
            get
            {
                return this._showDebugTools;
            }
            set
            {
                this._showDebugTools = value;
                this.OnPropertyChanged("ShowDebugTools");
            }
        }

        
        /// <summary>
        /// True when the comparison produced the tool's own output type. That choice switches the
        /// titles between "left vs right" and the redline output file name.
        /// </summary>
        public bool IsLornetecOutput => this.CurrentContext().OutputType == ComparisonOutput.Lornetec;
    
        /// <summary>
        /// Each side's original file name is cut to 70 characters before joining. For example, two
        /// 100-character names give a title of at most 70 + 4 + 70 = 144 characters.
        /// </summary>
        private string ComparisonWindowTitle() => LeftFileName().Truncate(70) + " vs " + RightFileName().Truncate(70);
    
        /// <summary>
        /// WindowTitle and Title use the same rule: non-Lornetec outputs show the redline output
        /// file name, and Lornetec outputs show the two input names.
        /// </summary>
        public string WindowTitle => !IsLornetecOutput ? RedlineWindowTitle : this.ComparisonWindowTitle();
    
        public string Title => !IsLornetecOutput ? RedlineWindowTitle : this.ComparisonWindowTitle();
    
        /// <summary>
        /// Uses the redline output file name without its extension. A missing name gives an empty
        /// title instead of null.
        /// </summary>
        public string RedlineWindowTitle => CurrentContext().ResolveRedlineOutputFileName().WithoutExt ?? "";

        public bool SyncScrollEnabled
        {
            get
            {
                return this._syncScrollEnabled;
            }
            set
            {
                if (this._syncScrollEnabled == value)
                {
                    return;
                }

                // Telemetry is sent only for an actual change, because the equal-value check above
                // returns first. The event records both the old and the new state together with
                // the comparison and selector session ids.
                LoggingDto loggingDto = LoggingDtoBuilder.BuildForSyncScrollToggle(before: this._syncScrollEnabled, after: value, CurrentContext().Id, CurrentContext().CompareSelectorSessionId);
                TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);

                this._syncScrollEnabled = value;
                this.OnPropertyChanged("SyncScrollEnabled");
            }
        }

        public ESidePanel OpenedSidePanel
        {
            get
            {
                return this._openedSidePanel;
            }
            set
            {
                if (this._openedSidePanel == value)
                {
                    return;
                }

                // As with sync scroll, the panel change is logged with its before and after names
                // only when the value really changes. The property change is raised after the log.
                LoggingDto loggingDto = LoggingDtoBuilder.BuildForOpenedSidePanelChanged(before: this._openedSidePanel.ToString(), after: value.ToString(), CurrentContext().Id, CurrentContext().CompareSelectorSessionId);
                TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);

                this._openedSidePanel = value;
                this.OnPropertyChanged("OpenedSidePanel");
            }
        }

        /// <summary>
        /// Add and remove use a compare-and-swap loop: they build the new combined delegate from a
        /// snapshot and write it only if the field still holds that snapshot. Otherwise they retry
        /// with the value another thread stored, so concurrent subscriptions are not lost.
        /// </summary>
        public event EventHandler EmitReady
        {
            add
            {
                EventHandler? eventHandler = this._emitReady;
                EventHandler? eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler? value2 = (EventHandler?)Delegate.Combine(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(ref this._emitReady, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                EventHandler? eventHandler = this._emitReady;
                EventHandler? eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler? value2 = (EventHandler?)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange(ref this._emitReady, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        /// <summary>
        /// Wires the view model to its viewer before any content arrives. It creates the web frame
        /// host with the window context's mount config, wraps the host transport and stores that
        /// wrapper on the context so other code can reach it, then points each transport callback
        /// at a handler in this class. Dependencies are only stored here; export options and result
        /// subscriptions start in OnLoaded.
        /// </summary>
        public CompareWindowViewModel(GlobalCefSetup globalCefSetup, ComparisonWindowContext comparisonWindowContext, IDialogService dialogService, IDispatcherWrapper dispatcherWrapper, SaveSideToPdfOperation saveSideToPdfOperation, IMainUiLauncher mainUiLauncher, ExportsViewModel exportsViewModel, PrintViewModel printViewModel,
            Lornetec.CompareTool.DotLornetec.LornetecProjectFileSerializer lornetecProjectFileSerializer, IDesktopSettingsProvider desktopSettingsProvider, Func<LicensedFeatures> licensedFeatures, WebFrameHostFactory webFrameHostFactory, EmailExportsDialogService emailExportsDialogService,
            IWindowConfigurationProvider windowConfigurationProvider, INotificationManager notificationManager, KnowledgeBaseService knowledgeBaseService, IDialog dialog, BundleSchemeHandlerFactory schemeHandlerFactory, SaveFileFromViewerDialogService saveFileFromViewerDialogService,
            ExportOutputGenerator exportOutputGenerator, OutputExporterResultHandler outputExporterResultHandler, IEnumerable<IOutputExporter> exporters, IComparisonResult comparisonResult, IRunnersService runnersService, FilesZipper filesZipper, ITempFileFactory tempFileFactory,
            IRedlineProfilesService redlineProfilesService, IocContainer container, IPostProcessor<DocxRedlineComparisonResult> redlineComparisonPostProcessor, IPostProcessor<SideBySidePdfComparisonResult> sbsPostProcessor, IPostProcessor<XlsxRedlineComparisonResult> redlineRedlineWorkbookComparisonPostProcessor,
            IPostProcessor<PptxRedlineComparisonResult> pptxRedlineForViewerComparisonPostProcessor, IExportOptionsBuilder nextStepsConfigurationService, IIdealDataService idealDataService, RedlineSideBySideViewerFiles redlineSideBySideViewerFiles)
        {
            // These defaults come from global settings, but _viewMode and _openedSidePanel are
            // assigned again further down from the window's ViewerConfig. Those later values are
            // the ones that remain after construction.
            this._syncScrollEnabled = true;
            this._openedSidePanel = Lornetec.CompareTool.Configuration.Settings.ChangeListVisibility.Value == ChangeListVisibilityType.Hidden ? ESidePanel.OperationList : ESidePanel.None;
            this._viewMode = Lornetec.CompareTool.Configuration.Settings.DefaultViewerViewMode.Value;
            
            // The host gets a command that flips ShowDebugTools. Its can-execute lambda returns
            // true, so the command is always enabled.
            _webFrameHost = webFrameHostFactory.Create(EBundledApplicationName.ComparisonViewer, new SafeCommand(_ => ToggleShowDebugTools(), _ => true), true);
            _webFrameHost.SetMountConfig(comparisonWindowContext.ViewerConfig);
            // AssertNotNull makes construction stop if the host has no transport. Every handler
            // below depends on this wrapper.
            _transport = new ComparisonViewerTransportHandler(_webFrameHost.Transport.AssertNotNull());
            comparisonWindowContext.TransportHandler = _transport;
            _webFrameHost.AppReady += new EventHandler(OnAppReady);
            _webFrameHost.DevToolsShown += new EventHandler(OnDevToolsShown);
            this._viewMode = comparisonWindowContext.ViewerConfig.DefaultView.ToHost();
            // A viewer config without a default side panel falls back to the operation list.
            this._openedSidePanel = (comparisonWindowContext.ViewerConfig.DefaultOpenedSidePanel ?? ESidePanel.OperationList);
            ShowDebugTools = globalCefSetup.ShowCefDebugTools;
            _windowContext = comparisonWindowContext;
            _dialogService = dialogService;
            _dispatcher = dispatcherWrapper;
            _desktopSettings = desktopSettingsProvider;
            _licensedFeatures = licensedFeatures;
            _exportsViewModel = exportsViewModel;
            _printViewModel = printViewModel;
            _exportOutputGenerator = exportOutputGenerator;
            _exporterResultHandler = outputExporterResultHandler;
            _exporters = exporters;
            _dialog = dialog;
            _schemeHandlerFactory = schemeHandlerFactory;
            _saveFileDialogService = saveFileFromViewerDialogService;
            _comparisonResult = comparisonResult;
            _filesZipper = filesZipper;
            _tempFileFactory = tempFileFactory;
            _redlineProfilesService = redlineProfilesService;
            _container = container;
            _docxPostProcessor = redlineComparisonPostProcessor;
            _sideBySidePostProcessor = sbsPostProcessor;
            _xlsxPostProcessor = redlineRedlineWorkbookComparisonPostProcessor;
            _pptxPostProcessor = pptxRedlineForViewerComparisonPostProcessor;
            _exportOptionsBuilder = nextStepsConfigurationService;
            _idealDataService = idealDataService;
            _sideBySidePreparation = new RedlineSideBySideViewPreparation(new RedlineSideBySideViewPreparation.LayOut(LayOutSideBySideAsync), redlineSideBySideViewerFiles);

            // Each assignment maps one viewer-originated message to a handler. String payloads for
            // log level, side panel and view type go through the lenient Parse helpers, so unknown
            // values become defaults instead of errors.
            _transport.OnLogEvent = (message, level) => OnViewerLog(message, ParseLogLevel(level));
            _transport.OnOpenLink = OpenLink;
            _transport.OnOpenedSidePanelChanged = OnOpenedSidePanelChanged;
            _transport.OnSaveFile = SaveFile;
            _transport.OnSyncScrollChanged = SetSyncScroll;
            _transport.OnViewTypeChanged = (value) => ApplyViewType(ParseViewType(value));
            _transport.OnApplicationException = OnApplicationException;
            _transport.OnTriggerNextStepAsync = OnTriggerNextStep;
            _transport.OnPatchPersistedValues = PatchPersistedValues;
            _transport.OnRefreshComparisonAsync = OnRefreshComparison;
            _transport.OnNewComparisonWithProfileAsync = OnNewComparisonWithProfile;
            _transport.OnGetRedlineProfilesAsync = OnGetRedlineProfiles;
            _transport.OnRunComparisonWithOptionsAsync = OnRunComparisonWithOptions;
            _transport.OnPrepareSideBySideAsync = OnPrepareSideBySide;
            _transport.OnGetCurrentDocumentSourcesAsync = OnGetCurrentDocumentSources;
            _transport.OnCheckNewerVersionsAvailableAsync = OnCheckNewerVersionsAvailable;
            _transport.OnGetComparisonDocumentInfoAsync = OnGetComparisonDocumentInfo;
            _transport.OnCancelCurrentComparisonAsync = OnCancelCurrentComparison;

            // Only windows flagged as counting as a comparison view log the "Compare" view-shown
            // statistic. Other uses of this view model produce no view event.
            if (_windowContext.CountsAsComparisonView)
            {
                var loggingDto = LoggingDtoBuilder.BuildForViewShown(nameof(StatisticsEventName.Compare), CurrentContext().Id, CurrentContext().CompareSelectorSessionId);
                TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
            }
        }

        /// <summary>
        /// Runs a viewer "next step" export on a thread-pool task. It validates the request,
        /// removes DMS-link options, takes a shortcut for native Office track changes, generates
        /// the output files, optionally zips them, and hands them to the exporter whose Id matches
        /// categoryId. Telemetry success is recorded in the finally block, and completed is called
        /// there so the viewer request is resolved whether the export succeeded or failed.
        /// </summary>
        private void RunExport(
            string categoryId, List<string> optionIds, List<string> optionFileExtensions, List<string> optionFileNames, List<string> configItemIds, List<string> configItemValues, bool zipOutput, Action completed)
        {
            Task.Run(async () =>
            {
                var exportSucceeded = true;
                var loggingDto = LoggingDtoBuilder.BuildForExport(categoryId, _windowContext.Context.Id, _windowContext.Context.CompareSelectorSessionId); // will be updated at the end with success

                try
                {
                    Log.Info($"Starting export of {categoryId}, options: {string.Join(",", optionIds)}");
                    Log.Info(
                        $"Export parameters - Extensions: [{string.Join(",", optionFileExtensions)}], Names: [{string.Join(",", optionFileNames)}], ConfigIds: [{string.Join(",", configItemIds)}], ConfigValues: [{string.Join(",", configItemValues)}], ZipFiles: {zipOutput}");

                    // Validate dependencies
                    if (_exportOutputGenerator == null)
                    {
                        throw new InvalidOperationException(
                            "ExportOutputGenerator is not initialized");
                    }

                    if (_exporters == null)
                    {
                        throw new InvalidOperationException(
                            "Exporters collection is not initialized");
                    }

                    if (_windowContext?.Context == null)
                    {
                        throw new InvalidOperationException(
                            "ComparisonWindowContext or Context is null");
                    }

                    Log.Info("Dependencies validated successfully");

                    // The three option lists are parallel and are combined with Zip below. Zip
                    // silently truncates to the shortest list, so mismatched lengths are rejected
                    // here before any filtering.
                    if (optionIds.Count != optionFileExtensions.Count || optionFileExtensions.Count != optionFileNames.Count)
                    {
                        throw new InvalidOperationException(
                            $"Invalid params for export. Length mismatch. OptionIds: {optionIds.Count}, Extensions: {optionFileExtensions.Count}, Names: {optionFileNames.Count}");
                    }

                    // Collects the option ids whose extension is "dms-link". For example, ids
                    // ["Original","RedlinePdf"] with extensions ["dms-link","pdf"] give
                    // {"Original"}, which sets originalFileRequested to true and
                    // revisedFileRequested to false.
                    var targetExportTypes = new HashSet<string>(
                            optionIds.Zip(optionFileExtensions, (id, ext) => (Id: id, Extension: ext))
                                .Where(x => x.Extension == "dms-link")
                                .Select(x => x.Id)
                        );

                    var originalFileRequested = targetExportTypes.Contains("Original");
                    var revisedFileRequested = targetExportTypes.Contains("Revised");

                    // Filter out dms-link export options - they should be handled by the frontend
                    if (targetExportTypes.Count > 0)
                    {
                        // The filter keeps the three lists aligned by zipping them together before
                        // filtering. In the example above, the lists become ["RedlinePdf"],
                        // ["pdf"] and the name that was paired with it, so no file is generated
                        // for the DMS link. The link is instead requested through the
                        // IncludeLeftDmsLink and IncludeRightDmsLink exporter options.
                        var filteredOptions = optionIds.Zip(optionFileExtensions, (id, ext) => (Id: id, Extension: ext))
                                            .Zip(optionFileNames, (pair, name) => (pair.Id, pair.Extension, Name: name))
                                            .Where(x => x.Extension != "dms-link")
                                            .ToList();

                        optionIds = filteredOptions.Select(x => x.Id).ToList();
                        optionFileExtensions = filteredOptions.Select(x => x.Extension).ToList();
                        optionFileNames = filteredOptions.Select(x => x.Name).ToList();
                    }

                    // Handle NativeOfficeTrackChanges before exporter resolution
                    if (optionIds.Contains("NativeOfficeTrackChanges"))
                    {
                        // When native track changes is among the options, the launcher opens the
                        // comparison in Office directly. Any other options in the same request are
                        // not generated; the method records telemetry, signals completion and
                        // returns.
                        Log.Info("Detected NativeOfficeTrackChanges export - launching native Office comparison");
                        var launcher = _container.Resolve<NativeOfficeTrackChangesLauncher>();
                        bool success = launcher.LaunchNativeOfficeComparison(
                            _windowContext.Context,
                            _windowContext.Context.LeftInput,
                            _windowContext.Context.RightInput
                        );
                        exportSucceeded = success;
                        var trackChangesLoggingDto = LoggingDtoBuilder.BuildForExportToTrackChanges(success, _windowContext.Context.Id, _windowContext.Context.CompareSelectorSessionId);
                        TrackInsightsPubSub.Instance.TrackCustomRequest(trackChangesLoggingDto);

                        // For Office extensions, we don't need to continue with export processing
                        completed?.Invoke();
                        return; // Early return - no file generation needed
                    }

                    // Splits the config item id and value lists into defaults and per-option
                    // override dictionaries. The generator call below passes them on by name.
                    var (newPagePosition, changesReportPosition, changesReportContents, includeClausesPerOption, includeReportPerOption, pageSizePerOption, changedPagesFirstPagePerOption) = ExporterUtils.ParseExportConfiguration(configItemIds, configItemValues);

                    Log.Info($"Export configuration parsed - SummaryPagePosition: {newPagePosition}, ChangesReportPosition: {changesReportPosition}, ChangesReportContents: {changesReportContents}");

                    loggingDto.Properties.Add("Event.Export.NewPagePosition", newPagePosition.ToString());
                    loggingDto.Properties.Add("Event.Export.ChangesReport", changesReportPosition.ToString());
                    loggingDto.Properties.Add("Event.Export.ChangesReport.ContentOption", changesReportContents);

                    if (optionIds.Contains("ChangedPages"))
                    {
                        // The changed-pages first-page choice is logged from the per-option
                        // override when one exists. Otherwise the desktop setting is logged as
                        // "include" when true and "none" when false.
                        loggingDto.Properties.Add(
                            "Event.Export.ChangedPagesFirstPage",
                            changedPagesFirstPagePerOption.TryGetValue("ChangedPages", out var firstPageExportType)
                                ? firstPageExportType
                                : _desktopSettings.IncludeChangedPagesFirstPage ? "include" : "none");
                    }

                    Log.Info($"Context state - Left: {_windowContext.Context.Left.FilePath.Name}, Right: {_windowContext.Context.Right.FilePath.Name}");
                    Log.Info($"TempFilesSet state - Available: {_windowContext.TempFilesSet != null}, Changelist: {_windowContext.TempFilesSet?.Changelist?.FilePath?.Name?.ToString() ?? "NULL"}, Scrollmap: {_windowContext.TempFilesSet?.Scrollmap?.FilePath?.Name?.ToString() ?? "NULL"}");
                    Log.Info($"RedlineTempFilesSet state - Available: {_windowContext.RedlineTempFilesSet != null}, RedlineExportPdf: {_windowContext.RedlineTempFilesSet?.RedlineExportPdfFile?.FilePath?.Name?.ToString() ?? "NULL"}, RedlineDocx: {_windowContext.RedlineTempFilesSet?.RedlineDocxFile?.FilePath?.Name?.ToString() ?? "NULL"}, RevisionFile: {_windowContext.RedlineTempFilesSet?.RevisionFile?.FilePath?.Name?.ToString() ?? "NULL"}");

                    var comparisonOutputType = _windowContext.Context.OutputType;
                    var comparisonContextFileExtension = _windowContext.Context.Left.FilePath.Extension;
                    var redlineRevisedFile = _windowContext.RedlineTempFilesSet?.RevisionFile?.FilePath;

                    // Create available files using actual input files and redline results
                    var availableFiles = new AvailableFiles
                    {
                        OriginalFile = _windowContext.Context.Left?.FilePath,
                        RevisedFile = _windowContext.Context.Right?.FilePath,
                        OriginalPdf = _windowContext.Context.Left?.FilePath,
                        RevisedPdf = _windowContext.Context.Right?.FilePath,
                        ChangesJson = _windowContext.TempFilesSet?.Changelist?.FilePath,
                        Scrollmap = _windowContext.TempFilesSet?.Scrollmap?.FilePath,
                        RedlinePdf = _windowContext.RedlineTempFilesSet?.RedlineExportPdfFile?.FilePath,
                        RedlineDocx = _windowContext.RedlineTempFilesSet?.RedlineDocxFile?.FilePath,
                        TrackChanges = comparisonOutputType.IsAnyOf(ComparisonOutput.Redline, ComparisonOutput.TrackChangesWord)
                            && comparisonContextFileExtension == FileExtension.WordDocx
                                ? redlineRevisedFile
                                : null,
                        RedlinePptx = comparisonOutputType == ComparisonOutput.Redline
                                && comparisonContextFileExtension == FileExtension.PowerPointPptx
                                    ? redlineRevisedFile
                                    : null,
                        RedlineXlsx = comparisonOutputType == ComparisonOutput.Redline
                                && comparisonContextFileExtension == FileExtension.ExcelXlsx
                                    ? redlineRevisedFile
                                    : null,
                        SideBySidePdf = null,
                        ChangelistJson = _windowContext.RedlineTempFilesSet?.ChangeListJson?.FilePath,
                        ClausesJson = _windowContext.RedlineTempFilesSet?.ClausesJson?.FilePath,
                        SummaryPage = null
                    };

                    Log.Info($"AvailableFiles created - OriginalFile: {availableFiles.OriginalFile?.Name?.ToString() ?? "NULL"}, RevisedFile: {availableFiles.RevisedFile?.Name?.ToString() ?? "NULL"}, OriginalPdf: {availableFiles.OriginalPdf?.Name?.ToString() ?? "NULL"}, RevisedPdf: {availableFiles.RevisedPdf?.Name?.ToString() ?? "NULL"}, RedlinePdf: {availableFiles.RedlinePdf?.Name?.ToString() ?? "NULL"}, RedlineDocx: {availableFiles.RedlineDocx?.Name?.ToString() ?? "NULL"}, TrackChanges: {availableFiles.TrackChanges?.Name?.ToString() ?? "NULL"}");

                    // Get the resolved changes theme for the current comparison context
                    var changesTheme = Lornetec.CompareTool.Configuration.ChangesThemeResolver.FromSettings();
                    Log.Info($"Changes theme resolved: {changesTheme}");

                    // Create comparison metadata with null validation
                    if (_windowContext.Context.Left?.FilePath == null)
                    {
                        throw new InvalidOperationException("Left file path is null");
                    }
                    if (_windowContext.Context.Right?.FilePath == null)
                    {
                        throw new InvalidOperationException("Right file path is null");
                    }
                    if (_windowContext.Context.LeftInput == null)
                    {
                        throw new InvalidOperationException("LeftInput is null");
                    }
                    if (_windowContext.Context.RightInput == null)
                    {
                        throw new InvalidOperationException("RightInput is null");
                    }

                    // The display names come from the input files, not the temp paths. The changed
                    // pages list is copied with ToList, so later updates to the context's list do
                    // not affect this export.
                    var comparisonMetadata = new ComparisonMetadata
                    {
                        ComparisonId = _windowContext.Context.Id,
                        OriginalFileName = _windowContext.Context.Left.FilePath.Name,
                        RevisedFileName = _windowContext.Context.Right.FilePath.Name,
                        OriginalDisplayName = _windowContext.Context.LeftInput.DisplayFileName,
                        RevisedDisplayName = _windowContext.Context.RightInput.DisplayFileName,
                        HasInputFiles = _windowContext.Context.HasInputFiles(),
                        Theme = changesTheme,
                        RedlineSettings = _windowContext.Context.RedlineProfile?.RedlineMarkupScheme,
                        ChangedPagesList = this._windowContext.ChangedPagesList?.ToList()
                    };
                    
                    Log.Info($"ComparisonMetadata created - ComparisonId: {comparisonMetadata.ComparisonId}, OriginalFileName: {comparisonMetadata.OriginalFileName}, RevisedFileName: {comparisonMetadata.RevisedFileName}, Theme: {comparisonMetadata.Theme}");
                    Log.Info($"ChangedPagesList count: {comparisonMetadata.ChangedPagesList?.Count ?? 0}");

                    // Wraps the same transport the viewer uses. It is handed to the generator
                    // together with the Viewer execution context.
                    var viewerRequestClient = new ViewerRequestClient(_transport);
                    Log.Info("ViewerRequestClient created successfully");

                    // Generate multiple exports in a single call
                    Log.Info("Calling ExportOutputGenerator.GenerateMultipleExportsAsync...");

                    // One call produces every requested file. Per-option override dictionaries
                    // take precedence over the default summary, report and first-page values
                    // passed alongside them.
                    var exportTargets = await _exportOutputGenerator.GenerateMultipleExportsAsync(
                        optionIds: optionIds,
                        optionFileExtensions: optionFileExtensions,
                        optionFileNames: optionFileNames,
                        availableFiles: availableFiles,
                        comparisonMetadata: comparisonMetadata,
                        executionContext: ExportExecutionContext.Viewer,
                        viewerRequestClient: viewerRequestClient,
                        summaryOverrides: includeClausesPerOption,
                        changesReportOverrides: includeReportPerOption,
                        contentsOverrides: pageSizePerOption,
                        defaultSummaryPosition: newPagePosition,
                        defaultChangesReportPosition: changesReportPosition,
                        defaultChangesReportContents: changesReportContents,
                        firstPageOverrides: changedPagesFirstPagePerOption,
                        defaultIncludeChangedPagesFirstPage: this._desktopSettings.IncludeChangedPagesFirstPage
                    );

                    Log.Info($"ExportOutputGenerator completed successfully. Generated {exportTargets.Length} export targets");

                    // Log details about each export target
                    for (int i = 0; i < exportTargets.Length; i++)
                    {
                        var target = exportTargets[i];
                        Log.Info($"ExportTarget[{i}] - Source: {target.Source?.Name?.ToString() ?? "NULL"}, ExportName: {target.ExportName?.ToString() ?? "NULL"}");
                    }

                    loggingDto.Properties.Add("Event.Export.Files", string.Join(",", optionIds));

                    // Add available exporters for diagnostics
                    var availableExporterIds = _exporters.Select(exporterItem => $"{exporterItem.GetType().Name}(ID:{exporterItem.Id})").ToList();
                    Log.Info($"Available exporters: [{string.Join(", ", availableExporterIds)}]");
                    Log.Info($"Looking for exporter with ID: {categoryId}");

                    // Find the appropriate exporter based on option ID
                    var exporter = _exporters.FirstOrDefault(x => x.Id.ToString() == categoryId);
                    if (exporter == null)
                    {
                        throw new InvalidOperationException(
                            $"Exporter for {categoryId} not found. Available exporters: [{string.Join(", ", availableExporterIds)}]");
                    }

                    Log.Info($"Found exporter: {exporter.GetType().Name} (ID: {exporter.Id})");

                    loggingDto.Properties.Add("Event.Export.ZipOption", zipOutput.ToString());

                    // With zipping on, regular files go into one archive that is placed first,
                    // followed by the hyperlink targets that stay outside it. If every target is a
                    // hyperlink, no archive is created and only the links are exported.
                    if (zipOutput)
                    {
                        // Create a zip file if requested - exclude dms-link files from the archive
                        var (filesToArchive, hyperlinkFiles) = ExporterUtils.ProcessExportTargetsForZip(exportTargets, exporter.Id);

                        if (filesToArchive.Length > 0)
                        {
                            var zippedFile = ExporterUtils.CreateZipArchive(filesToArchive, _tempFileFactory, _filesZipper);
                            exportTargets = new[] { zippedFile }.Concat(hyperlinkFiles).ToArray();
                        }
                        else
                        {
                            // If only hyperlink files, don't create empty zip
                            exportTargets = hyperlinkFiles;
                        }
                    }

                    Log.Info($"Calling exporter.Export with {exportTargets.Length} targets...");

                    // Trim display names for the exporter
                    var trimmedExportTargets = ExporterUtils.TrimFileNamesForExporter(exportTargets, exporter);

                    // Both input files are passed so the exporter can resolve their sources. The
                    // DMS-link flags carry the Original and Revised dms-link requests that were
                    // removed from the option lists earlier.
                    var exporterOptions = new ExporterOptions(
                        ExportInitialDirectoryPolicy: this._desktopSettings.ExportInitialDirectoryPolicy,
                        InputFiles: (this.CurrentContext().LeftInput, this.CurrentContext().RightInput))
                    {
                        ClipboardCopyAsText = ExporterUtils.IsClipboardCopyAsText(optionIds: optionIds, configItemIds: configItemIds, configItemValues: configItemValues),
                        IncludeLeftDmsLink = originalFileRequested,
                        IncludeRightDmsLink = revisedFileRequested,
                    };

                    Log.Info($"ExporterOptions created - InitialDirectoryPolicy: {exporterOptions.ExportInitialDirectoryPolicy}");

                    var exporterResult = exporter.Export(trimmedExportTargets, exporterOptions);
                    Log.Info($"Exporter.Export completed. Result type: {exporterResult.GetType().Name}");

                    _exporterResultHandler.HandleResult(exporterResult);

                    Log.Info($"Export completed successfully for {categoryId}");
                }
                catch (Exception ex)
                {
                    // Any failure, including the validation throws above, clears the success flag,
                    // logs the request and dependency state, and shows a single generic export
                    // error dialog.
                    exportSucceeded = false;

                    Log.Error(
                        $"Export failed for {categoryId} with options [{string.Join(",", optionIds)}]", ex);

                    // Log additional diagnostic context
                    Log.Error(
                        $"Export failure context - ExportType: {categoryId}, OptionCount: {optionIds.Count}, ZipFiles: {zipOutput}");

                    // Log dependency state for debugging
                    Log.Error($"Dependencies state - ExportOutputGenerator: {_exportOutputGenerator != null}, Exporters: {_exporters != null}, Context: {_windowContext?.Context != null}");

                    _dialogService.Error(Lornetec.Culture.Messages.Error_Export_Unknown);
                }
                finally
                {
                    // Runs on success, failure and the track-changes return alike. The telemetry
                    // event is always sent with its final success value, and completed is called.
                    loggingDto.Properties.Add("Event.Success", exportSucceeded.ToString());
                    TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
                    completed();
                }
            });
        }

        /// <summary>
        /// Maps "start" and "end" to their positions. "none" and any unrecognised value both map to
        /// Skipped.
        /// </summary>
        private static NewPagePosition ParseNewPagePosition(string value)
        {
            switch (value)
            {
                case "start":
                    return NewPagePosition.Start;
                case "end":
                    return NewPagePosition.End;
                case "none":
                    return NewPagePosition.Skipped;
                default:
                    return NewPagePosition.Skipped;
            }
        }

        /// <summary>
        /// Rebuilds the export options shown in the viewer from the current context, license and
        /// generated files. It is called on load, whenever a DOCX background file arrives, after a
        /// re-compare and on every reload, so its output follows the latest state of the temp file
        /// sets. Disabled types come from the license and the inputs, unavailable types come from
        /// missing generated files, and the two sets are passed to the builder separately.
        /// </summary>
        private void UpdateNextSteps()
        {
            Log.Info("Starting next steps generation");

            // Build list of disabled export types based on licensed features
            var disabledTypes = new HashSet<ExportType>();

            // Determine which export types are unavailable due to missing files
            var unavailableTypes = new HashSet<ExportType>();

            var isLegalMode = _licensedFeatures().IsLegalMode;
            var isDocxComparison = CurrentContext().OutputType != ComparisonOutput.Lornetec;

            // Equivalent to isLegalMode or isDocxComparison: native track changes is offered only
            // in Standard mode for Lornetec output.
            if (isLegalMode || (!isLegalMode && isDocxComparison))
            {
                disabledTypes.Add(ExportType.NativeOfficeTrackChanges);
                Log.Info("NativeOfficeTrackChanges unavailable - Native Office Track Changes is ONLY available for Standard (non-Legal) licenses");
            }

            // Original and Revised exports need input files
            if (!CurrentContext().HasInputFiles())
            {
                disabledTypes.Add(ExportType.Original);
                disabledTypes.Add(ExportType.Revised);
            }

            Log.Info($"ChangedPages - ChangedPagesList is {(this._windowContext.ChangedPagesList == null ? "null" :  this._windowContext.ChangedPagesList.Count() + " page(s)")}");

            // DeparturesTable requires change list JSON and clause data
            if (
                this._windowContext.RedlineTempFilesSet?.ChangeListJson == null ||
                this._windowContext.RedlineTempFilesSet?.ClausesJson == null)
            {
                unavailableTypes.Add(ExportType.DeparturesTable);
                Log.Info("DeparturesTable unavailable - missing ChangeListJson or ClausesJson");
            }

            // The kind of comparison is read from the viewer config's default view, not from file
            // extensions.
            bool isWorkbook = this._windowContext.ViewerConfig.DefaultView == EViewType.WorkbookInline;
            bool isSlides = this._windowContext.ViewerConfig.DefaultView == EViewType.SlidesInline;

            Log.Info($"Comparison type - IsWorkbook: {isWorkbook}, IsSlides: {isSlides}");

            // Redline download is only checked for document comparisons, not slides/workbooks
            if (!isWorkbook && !isSlides && (
                this._windowContext.RedlineTempFilesSet?.RedlineExportPdfFile == null ||
                this._windowContext.RedlineTempFilesSet?.RedlineDocxFile == null))
            {
                unavailableTypes.Add(ExportType.Redline);
                Log.Info("Redline unavailable - missing RedlineExportPdfFile or RedlineDocxFile");
            }

            Log.Info($"Total disabled types: [{string.Join(", ", disabledTypes)}]");
            Log.Info($"Total unavailable types: [{string.Join(", ", unavailableTypes)}]");

            // Filter exporters based on licensed features AND action context enablement
            var allExporters = this._exporters.ToList();
            Log.Info($"All available exporters: [{string.Join(", ", allExporters.Select(e => $"{e.GetType().Name}({e.Id})"))}]");

            var features = _licensedFeatures();

            // An exporter is offered only when the license enables its action for compare output
            // and for this pair of input sources. Any exporter failing either check is left out
            // entirely, not marked disabled.
            var availableExporters = _exporters
                .Where(exporter => features.IsActionEnabled(exporter.Id, ActionSource.CompareOutput))
                .Where(exporter => features.IsActionEnabledForInputs(exporter.Id, _windowContext.Context.LeftInput.Source, _windowContext.Context.RightInput.Source))
                .ToList();

            Log.Info($"Filtered exporters: [{string.Join(", ", availableExporters.Select(e => $"{e.GetType().Name}({e.Id})"))}]");

            // Generate next steps configuration using service
            Log.Info("Calling ExportOptionsBuilder.BuildForViewer");

            // The same list is sent to the viewer now and stored in the ViewerConfig. A reload
            // remounts with the config, and Reload then calls this method again.
            var nextStepsCategories = _exportOptionsBuilder.BuildForViewer(
                context: _windowContext.Context,
                exporters: availableExporters,
                changedPages: _windowContext.ChangedPagesList?.ToList(),
                disabledTypes: disabledTypes,
                isWorkbook: isWorkbook,
                isSlides: isSlides,
                unavailableTypes: unavailableTypes,
                comparisonResult: _comparisonResult,
                redlineTempFiles: _windowContext.RedlineTempFilesSet
            ).ToList();

            Log.Debug($"ExportOptionsBuilder returned {nextStepsCategories.Count} categories");
            foreach (var category in nextStepsCategories)
            {
                Log.Debug($"Category: {category.Id} ({category.Label}) with {category.Outputs?.Count ?? 0} options");
                if (category.Outputs != null)
                {
                    foreach (var option in category.Outputs)
                    {
                        Log.Debug($"  Option: {option.Id} ({option.Label}) - Extensions: [{string.Join(", ", option.AvailableFileExtensions?.Select(e => e.ToString()) ?? new List<string>())}], DefaultSelected: {option.DefaultSelected}");
                    }
                }
                if (category.ConfigItems?.Any() == true)
                {
                    Log.Debug($"  ConfigItems: [{string.Join(", ", category.ConfigItems.Select(c => $"{c.Id}={c.DefaultValue}"))}]");
                }
            }

            Log.Debug("Sending next steps to frontend via transport");

            // Send next steps data directly to frontend via transport
            _transport.SetNextSteps(nextStepsCategories);

            // Store in viewer config for persistence across reloads
            _windowContext.ViewerConfig.NextSteps = nextStepsCategories;
        }


        /// <summary>
        /// Builds the initial export options, then subscribes to the background generation tasks
        /// for DOCX redline results. Other result types have nothing pending, so nothing more
        /// happens for them.
        /// </summary>
        public void OnLoaded()
        {
            UpdateNextSteps();

            switch (_comparisonResult)
            {
                case DocxRedlineComparisonResult result:
                    SubscribeToDocxResult(result);
                    break;
            }
        }

        /// <summary>
        /// Each subscription handles one generated artifact independently. The order here does not
        /// make any of them wait for another.
        /// </summary>
        private void SubscribeToDocxResult(DocxRedlineComparisonResult result)
        {
            SubscribeToViewerPdf(result);
            SubscribeToChangeList(result);
            SubscribeToRedlineDocx(result);
            SubscribeToRedlinePdf(result);
            SubscribeToThreePaneView(result);
        }

        private void SubscribeToViewerPdf(DocxRedlineComparisonResult result)
        {
            // Subscribe to redline PDF generation completion
            result.ViewerPdfGenerationTask?.ObserveOn(TaskPoolScheduler.Default).Subscribe(UpdatePdfFilePath, OnGenerationError);
        }

        /// <summary>
        /// Serves a generated viewer PDF to the viewer. Preview and final responses use different
        /// resource URLs under the comparison's temp id. The URL is mapped to the file path in the
        /// scheme handler before it is sent, so the viewer can load it as soon as it receives it.
        /// </summary>
        private void UpdatePdfFilePath(DocxViewerPdfResponse pdfResponse)
        {
            Log.Info($"UpdatePdfFilePath");

            var url = BundleResources.GetAddress(
                pdfResponse.IsPreview
                    ? DocxComparisonPostProcessorHelper.GetUrlToPath(
                        resourceType: DocxComparisonResultResourceType.RedlinePreviewPdfPdf,
                        tempLocationId: this.CurrentContext().Id.Value)
                    : DocxComparisonPostProcessorHelper.GetUrlToPath(
                        resourceType: DocxComparisonResultResourceType.RedlinePdf,
                        tempLocationId: this.CurrentContext().Id.Value));

            // A response without a file path stops here with an exception instead of registering
            // an empty mapping.
            var viewerPdfPath = pdfResponse.ViewerPdfFilePath.AssertNotNull();
            _schemeHandlerFactory.RegisterUrl(url, (string)viewerPdfPath);

            this._transport.SetDocument(EDocumentContext.Inline, url, pdfResponse.IsPreview, false);

            // Update the viewer config with the new PDF URL
            if (!pdfResponse.IsPreview && this._windowContext.RedlineTempFilesSet != null)
            {
                this._windowContext.RedlineTempFilesSet.ViewerPdfFile = TempFile.From(viewerPdfPath);
                this._windowContext.ViewerConfig.LinkInlinePdf = url;
            }

        }

        private void SubscribeToChangeList(DocxRedlineComparisonResult result)
        {
            // Subscribe to change list generation completion
            result.ChangeListGenerationTask?.ContinueWithResponse(OnChangeListGenerated, OnChangeListError);
        }

        /// <summary>
        /// Caches the response first so a later viewer reload can replay it. It then pushes the
        /// changed pages before the change list data and temp files are updated.
        /// </summary>
        private void OnChangeListGenerated(DocxRedlineChangeListResponse changeListResponse)
        {
            Log.Info("Change List generated: " + changeListResponse.ToJson());
            _lastChangeList = changeListResponse;
            UpdateChangedPagesList(changeListResponse.ChangedPageIndices);
            UpdateChangeListFilePath(changeListResponse);
        }

        /// <summary>
        /// Prefers the data service's converted link, which is sent under the Data key. If the
        /// service returns null, the raw change list file is served through the scheme handler
        /// under the Changelist key and remembered in the ViewerConfig for reloads. In both cases
        /// the temp file set is updated and the export options are rebuilt.
        /// </summary>
        private void UpdateChangeListFilePath(DocxRedlineChangeListResponse changeListResponse)
        {
            Log.Info($"UpdateChangeListFilePath");

            var dataLink = this._idealDataService.ConvertAndRegisterForViewer(
                (string)changeListResponse.ChangeListPath,
                ComparisonDataFormat.Docx,
                this.CurrentContext().Id.Value,
                this._windowContext.ViewerConfig);

            if (dataLink != null)
            {
                _transport.SetData(EDataLinkKey.Data, dataLink);
            }
            else
            {
                var changeListUrl = BundleResources.GetAddress(
                    DocxComparisonPostProcessorHelper.GetUrlToPath(
                        resourceType: DocxComparisonResultResourceType.ComparisonData,
                        tempLocationId: this.CurrentContext().Id.Value));

                _schemeHandlerFactory.RegisterUrl(changeListUrl, (string)changeListResponse.ChangeListPath);
                _transport.SetData(EDataLinkKey.Changelist, changeListUrl);

                this._windowContext.ViewerConfig.LinkDocxData = changeListUrl;
            }

            // Update the temp files set with the change list JSON
            if (this._windowContext.RedlineTempFilesSet != null)
            {
                this._windowContext.RedlineTempFilesSet.ChangeListJson = TempFile.From(changeListResponse.ChangeListPath);
                // A missing clauses path clears ClausesJson. The departures table then stays
                // unavailable in the rebuilt next steps.
                this._windowContext.RedlineTempFilesSet.ClausesJson = changeListResponse.ClausesPath != null ? TempFile.From(changeListResponse.ClausesPath) : null;
            }

            // Regenerate the next steps now the clauses link has been created
            this.UpdateNextSteps();
        }

        private void UpdateChangedPagesList(IReadOnlyCollection<int> changedPageIndices)
        {
            Log.Info($"UpdateChangedPagesList: Setting {changedPageIndices.Count} changed page indices");

            // The transport takes doubles, so page indices are converted one by one. For example,
            // [0, 3] becomes [0.0, 3.0].
            var doubleIndices = changedPageIndices.Select(page => (double)page).ToList();

            _transport.SetChangedPageIndexes(EDocumentContext.Inline, doubleIndices);

            // The context keeps the original integer collection. Exports and next steps later read
            // it as ChangedPagesList.
            this._windowContext.ChangedPagesList = changedPageIndices;
        }

        /// <summary>
        /// A cancelled generation stays silent. Any other failure is logged and shows the
        /// change-list-specific error instead of the generic one.
        /// </summary>
        private void OnChangeListError(Exception exception)
        {
            if (IsCancellation(exception))
            {
                // Task was cancelled or caused by cancellation - do NOT show error dialog to user
                return;
            }

            Log.Error(exception.Message, exception);
            _dialog.Error(Lornetec.Culture.Export.CompareWindow_Error_GeneratingChangeList);
        }

        /// <summary>
        /// Pushes the cached change list into a newly loaded viewer. A failure goes through the
        /// same handler as a generation failure, so it cannot escape the ready callback.
        /// </summary>
        private void ReapplyLastChangeList()
        {
            if (_lastChangeList != null)
            {
                try
                {
                    this.UpdateChangedPagesList(_lastChangeList.ChangedPageIndices);
                    this.UpdateChangeListFilePath(_lastChangeList);
                }
                catch (Exception ex)
                {
                    this.OnChangeListError(ex);
                }
            }
        }

        private void SubscribeToThreePaneView(DocxRedlineComparisonResult result)
        {
            // Subscribe to three-pane view data generation for side-by-side tab
            result.ThreePaneViewDataTask?.ContinueWithResponse(UpdateThreePaneView, OnGenerationError);
        }

        private void SubscribeToRedlineDocx(DocxRedlineComparisonResult result)
        {
            // The temp file set is read once here and captured by the callback. Without a set, the
            // redline DOCX is never recorded, and the Redline export stays unavailable for
            // document comparisons.
            var tempFilesSet = _windowContext.RedlineTempFilesSet;
            if (tempFilesSet == null)
            {
                return;
            }

            result.RedlineDocxGenerationTask?.ContinueWithResponse(response =>
            {
                var file = response.RedlineFilePath;

                // A response without a file leaves the set and the next steps unchanged.
                if (file == null)
                {
                    return;
                }

                var tempFile = TempFile.From(file);
                tempFilesSet.RedlineDocxFile = tempFile;

                Log.Info("Redline DOCX file ready, updating next steps");
                UpdateNextSteps();
            }, OnGenerationError);
        }

        private void SubscribeToRedlinePdf(DocxRedlineComparisonResult result)
        {
            // Like the DOCX subscription, this captures the current temp file set. Once both
            // redline files are present, the rebuilt next steps no longer list Redline as
            // unavailable.
            var tempFilesSet = _windowContext.RedlineTempFilesSet;
            if (tempFilesSet == null)
            {
                return;
            }

            result.RedlinePdfGenerationTask?.ContinueWithResponse(response =>
            {
                var file = response.RedlinePdfFilePath;

                tempFilesSet.RedlineExportPdfFile = TempFile.From(file);

                Log.Info($"Redline PDF file ready, updating next steps");
                UpdateNextSteps();
            }, OnGenerationError);
        }

        /// <summary>
        /// Registers and sends four resources for the three-pane view: the original and modified
        /// PDFs, and the scroll maps that link each of them to the inline redline. Each URL is
        /// registered before it is sent, so the viewer never receives an unmapped address.
        /// </summary>
        private void UpdateThreePaneView(DocxThreePaneViewResponse response)
        {
            var originalPdfUrl = BundleResources.GetAddress(DocxComparisonPostProcessorHelper.GetUrlToPath(DocxComparisonResultResourceType.OriginalDocument, CurrentContext().Id.Value));
            _schemeHandlerFactory.RegisterUrl(originalPdfUrl, (string)response.OriginalPdf);
            _transport.SetDocument(EDocumentContext.Original, originalPdfUrl, false, false);

            var modifiedPdfUrl = BundleResources.GetAddress(DocxComparisonPostProcessorHelper.GetUrlToPath(DocxComparisonResultResourceType.ModifiedDocument, CurrentContext().Id.Value));
            _schemeHandlerFactory.RegisterUrl(modifiedPdfUrl, (string)response.ModifiedPdf);
            _transport.SetDocument(EDocumentContext.Modified, modifiedPdfUrl, false, false);

            var originalToRedlineScrollMapUrl = BundleResources.GetAddress(DocxComparisonPostProcessorHelper.GetUrlToPath(DocxComparisonResultResourceType.OriginalToRedlineScrollmap, CurrentContext().Id.Value));
            _schemeHandlerFactory.RegisterUrl(originalToRedlineScrollMapUrl, (string)response.OriginalToRevisionScrollMap);
            _transport.SetScrollMap(EDocumentContextPair.OriginalToInline, originalToRedlineScrollMapUrl);

            var modifiedToRedlineScrollMapUrl = BundleResources.GetAddress(DocxComparisonPostProcessorHelper.GetUrlToPath(DocxComparisonResultResourceType.ModifiedToRedlineScrollmap, CurrentContext().Id.Value));
            _schemeHandlerFactory.RegisterUrl(modifiedToRedlineScrollMapUrl, (string)response.ModifiedToRevisionScrollMap);
            _transport.SetScrollMap(EDocumentContextPair.ModifiedToInline, modifiedToRedlineScrollMapUrl);

            // Update viewer config with PDF URLs so they persist on page reload
            _windowContext.ViewerConfig.LinkOriginalPdf = originalPdfUrl;
            _windowContext.ViewerConfig.LinkModifiedPdf = modifiedPdfUrl;
            _windowContext.ViewerConfig.LinkScrollmapOriginalToInline = originalToRedlineScrollMapUrl;
            _windowContext.ViewerConfig.LinkScrollmapModifiedToInline = modifiedToRedlineScrollMapUrl;
        }

        /// <summary>
        /// Shared error path for the background generation tasks. Cancellations are dropped, and
        /// any other error is logged and shown through the generic unknown-error message.
        /// </summary>
        private void OnGenerationError(Exception exception)
        {
            if (IsCancellation(exception))
            {
                // Task was cancelled or caused by cancellation - do NOT show error dialog to user
                return;
            }

            Log.Error(exception.Message, exception);
            var message = string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.Error_Unknown, "{{CONTACT_PLACEHORDER}}");
            _dialog.Error(message);
        }

        /// <summary>
        /// Also looks inside aggregate exceptions. For example, an AggregateException whose
        /// flattened inner exceptions include a TaskCanceledException counts as a cancellation,
        /// because that type derives from OperationCanceledException.
        /// </summary>
        private static bool IsCancellation(Exception exception) =>
            exception is OperationCanceledException
            || (exception is AggregateException aggregate && aggregate.Flatten().InnerExceptions.Any((ie) => ie is OperationCanceledException));

        /// <summary>
        /// The three parsers ignore case and never throw. An unrecognised value falls back to Log,
        /// OperationList or Inline respectively.
        /// </summary>
        private static ELogLevel ParseLogLevel(string value) => Enum.TryParse<ELogLevel>(value, ignoreCase: true, out var parsed) ? parsed : ELogLevel.Log;

        private static ESidePanel ParseSidePanel(string value) => Enum.TryParse<ESidePanel>(value, ignoreCase: true, out var parsed) ? parsed : ESidePanel.OperationList;

        private static EViewType ParseViewType(string value) => Enum.TryParse<EViewType>(value, ignoreCase: true, out var parsed) ? parsed : EViewType.Inline;

        /// <summary>
        /// Every viewer log line is written at Info level with its level as a prefix. Error-level
        /// lines are also raised to the global exception handling as a ValidationException that
        /// carries the viewer's message.
        /// </summary>
        private static void OnViewerLog(string message, ELogLevel level)
        {
            Log.Info($"[VIEWER {level}] {message}");
            if (level == ELogLevel.Error)
            {
                ExceptionsPubSub.Instance.RequestHandling(new ValidationException(message), level.ToHost());
            }
        }

        private void OpenLink(string link)
        {
            if (!string.IsNullOrWhiteSpace(link))
            {
                if (!Uri.TryCreate(link, UriKind.Absolute, out var uri)
                    || !(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto))
                {
                    Log.Warn($"Ignoring link with unsupported scheme: {link}");
                    return;
                }

                Process.Start(new ProcessStartInfo
                {
                    FileName = link,
                    UseShellExecute = true
                });
            }
        }

        private void SetOpenedSidePanel(ESidePanel sidePanel)
        {
            if (sidePanel != this.OpenedSidePanel)
            {
                this.OpenedSidePanel = sidePanel;
            }
        }

        /// <summary>
        /// Saves text produced by the viewer. The content is encoded as UTF-8 into a temp file
        /// named after the parsed file name, and that temp file is offered through the save dialog.
        /// Any exception in the block, including those raised by the Assert.That checks, is logged,
        /// shown as a generic error and forwarded to the global exception handling.
        /// </summary>
        private void SaveFile(string content, string fileNameText)
        {

            try
            {
                Assert.That(!fileNameText.IsNullOrEmpty(), Lornetec.Culture.Export.SaveFile_MustProvideFileName);

                var fileName = FileName.Parse(fileNameText);
                Assert.That(fileName.Extension != FileExtension.None, Lornetec.Culture.Export.SaveFile_MustHaveExtension);

                var tempFile = _tempFileFactory.FromBytes(fileName, Encoding.UTF8.GetBytes(content));

                _saveFileDialogService.Show(tempFile.FilePath, fileName);
            }
            catch (Exception ex)
            {
                var message = Lornetec.Culture.Messages.Error_Unknown;
                Log.Error(message, ex);
                _dialog.Error(message);
                ExceptionsPubSub.Instance.RequestHandling(ex);
            }
        }

        /// <summary>
        /// Writes through the property, so a change coming from the viewer is logged in telemetry
        /// in the same way as a local change.
        /// </summary>
        private void SetSyncScroll(bool enabled)
        {
            if (enabled != this.SyncScrollEnabled)
            {
                this.SyncScrollEnabled = enabled;
            }
        }

        /// <summary>
        /// Persisted viewer values are merged, not replaced: the stored JSON and the viewer's patch
        /// are both parsed, merged by the helper, and the result is written back to the
        /// registry-backed setting. This is a read-modify-write with no locking in this method.
        /// </summary>
        private void PatchPersistedValues(string patchJson)
        {
            // Parse the existing persisted values from registry
            IPersistedViewerValues existingValues = PersistedViewerValuesHelper.ParseJsonString(FrontendConfigurationRegistry.PersistedViewerValues.Value);

            // Parse the new patch values coming from the viewer
            IPersistedViewerValues patchValues = PersistedViewerValuesHelper.ParseJsonString(patchJson);

            // Merge them
            string mergedJson = JsonConvert.SerializeObject(PersistedViewerValuesHelper.MergeValues(existingValues, patchValues));

            FrontendConfigurationRegistry.PersistedViewerValues.Value = mergedJson;
        }

        private static void ApplyViewType(EViewType viewType) => viewType.ToHost();

        /// <summary>
        /// A crash reported by the viewer asks the user whether to reload. Only a Yes answer
        /// reloads; otherwise the viewer is left as it is.
        /// </summary>
        private void OnApplicationException(string message)
        {
            if (ShowViewerFailureErrorDialog())
            {
                Reload();
            }
        }

        private bool OnRefreshComparison(Action completed)
        {
            // The re-run is started without awaiting, and the handler returns true at once. The
            // viewer learns the outcome through completed.
            _ = ReRunCompareAsyncTransport(completed);
            return true;
        }

        /// <summary>
        /// Repeats the current comparison with the context's own redline profile and no document
        /// swap. If the settings cannot be derived, AssertNotNull throws. That and any other
        /// failure are logged and still call completed so the viewer request does not stay open.
        /// </summary>
        private async Task ReRunCompareAsyncTransport(Action completed)
        {
            try
            {
                var context = _windowContext.Context;
                var settings = context.SettingsForRerun(context.Settings.RedlineProfile, false).AssertNotNull();
                await HandleRerunComparisonAsync(settings, context.LeftInput, context.RightInput, completed).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("Error during re-compare", ex);
                completed();
            }
        }

        private bool OnNewComparisonWithProfile(string profileName, Action completed)
        {
            _ = RunComparisonWithProfileAsync(profileName, completed);
            return true;
        }

        private async Task RunComparisonWithProfileAsync(string profileName, Action completed)
        {
            try
            {
                // An unknown profile name throws here, and the catch below logs it and calls
                // completed. A known profile is converted before the rerun settings are built.
                var redlineProfile = (_redlineProfilesService.GetProfile(profileName) ?? throw new ArgumentNullException(nameof(profileName))).ToRedlineProfile();
                var context = _windowContext.Context;
                    
                var settings = GetRerunSettings(redlineProfile, swapDocuments: false, completed);
                    
                if (settings != null)
                {
                    await HandleRerunComparisonAsync(settings, context.LeftInput, context.RightInput, completed).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error launching new comparison with profile {profileName}", ex);
                completed();
            }
        }

        private bool OnGetRedlineProfiles(Action<string[]> resolve)
        {
            // Reads the profiles on the dispatcher and always resolves. The result is the profile
            // names, or an empty array if loading fails.
            _dispatcher.Run(() =>
            {
                try
                {
                    var profiles = _redlineProfilesService.GetProfiles();
                    var profileNames = profiles.Select(p => p.Name).ToArray();
                    resolve(profileNames);
                }
                catch (Exception ex)
                {
                    Log.Error("Error getting redline profiles", ex);
                    resolve(Array.Empty<string>());
                }
            });

            return true;
        }

        /// <summary>
        /// Returns null when the context cannot be re-compared with these settings. In that case it
        /// has already shown an info message and called completed, so callers only need to skip the
        /// rerun.
        /// </summary>
        private ComparisonLaunchSettings? GetRerunSettings(RedlineProfile redlineProfile, bool swapDocuments, Action completed)
        {
            var comparisonLaunchSettings = this.CurrentContext().SettingsForRerun(redlineProfile, swapDocuments);
            if (comparisonLaunchSettings != null)
            {
                return comparisonLaunchSettings;
            }
            this._dialogService.Info(Lornetec.Culture.Messages.OpenRedline_CannotRecompare);
            completed();
            return null;
        }

        private bool OnPrepareSideBySide(Action<SideBySideViewLinks> resolve, Action<string> reject)
        {
            _ = PrepareSideBySideAsync(resolve, reject);
            return true;
        }

        /// <summary>
        /// Runs the side-by-side preparation for the window's current result and resolves with its
        /// links. Any failure rejects with the exception message. Cancellations are rejected
        /// without being logged.
        /// </summary>
        private async Task PrepareSideBySideAsync(Action<SideBySideViewLinks> resolve, Action<string> reject)
        {
            try
            {
                var result = await this._sideBySidePreparation.PrepareAsync(_windowContext.Result).ConfigureAwait(false);
                resolve(result);
            }
            catch (Exception ex)
            {
                if (!IsCancellation(ex))
                    Log.Error("Preparing the redline's side-by-side view failed", ex);
                reject(ex.Message);
            }
        }

        private async Task<RedlineSideBySideResponse> LayOutSideBySideAsync(DocxRedlineComparisonResult redline, DocxRedlineChangeListResponse changeList, RedlineViewDocuments documents, CancellationToken token)
        {
            // The child scope carries the comparison context for this layout task. The using
            // declaration keeps the scope alive until the awaited task has finished.
            using var scope = _container.StartChildScope(
                new ComparisonExecutionContextModule(redline.Ctx.AsComparisonContext(), null)
            );

            var task = scope.Resolve<RedlineSideBySideTask.Factory>().Invoke(redline.Ctx, token);

            return await task.Run(redline.Response, changeList, documents).ConfigureAwait(false);
        }

        private bool OnRunComparisonWithOptions(RunComparisonOptions options, Action completed)
        {
            _ = RunComparisonWithOptionsAsync(options, completed);
            return true;
        }

        /// <summary>
        /// Starts a comparison built from viewer options: it may swap sides, replace either side
        /// with a specific DMS version, use another redline profile, and open in a new tab or
        /// replace the current one. Failures are logged and complete the request.
        /// </summary>
        private async Task RunComparisonWithOptionsAsync(RunComparisonOptions options, Action completed)
        {
            try
            {
                Log.Info($"OnRunComparisonWithOptionsAsync called - profile: {options.ProfileName}, openInNewTab: {options.OpenInNewTab}, swapDocuments: {options.SwapDocuments}");

                var context = _windowContext.Context;

                // Determine input files (swap if needed)
                var leftInput = options.SwapDocuments ? context.RightInput : context.LeftInput;
                // The swap is applied before the version overrides. OriginalSourceInfo therefore
                // applies to whichever input ends up on the left.
                var rightInput = options.SwapDocuments ? context.LeftInput : context.RightInput;

                // Override input files from source info (e.g. specific DMS versions from the picker)
                if (!string.IsNullOrEmpty(options.OriginalSourceInfo))
                {
                    var overridden = await TryCreateInputFileWithVersionAsync(leftInput, options.OriginalSourceInfo);
                    if (overridden != null) leftInput = overridden;
                }
                if (!string.IsNullOrEmpty(options.ModifiedSourceInfo))
                {
                    var overridden = await TryCreateInputFileWithVersionAsync(rightInput, options.ModifiedSourceInfo);
                    if (overridden != null) rightInput = overridden;
                }

                // Resolve redline profile (use specified profile or fall back to current settings)
                var redlineProfile = string.IsNullOrEmpty(options.ProfileName)
                    ? context.Settings.RedlineProfile
                    : (_redlineProfilesService.GetProfile(options.ProfileName)?.ToRedlineProfile() ?? context.Settings.RedlineProfile);
                // An empty profile name keeps the current profile, and an unknown name also falls
                // back to it without an error. For example, ProfileName "X" with no saved profile
                // "X" re-runs with context.Settings.RedlineProfile.
                var settings = GetRerunSettings(redlineProfile, options.SwapDocuments, completed);

                if (settings != null)
                {
                    // A new tab receives the chosen inputs as a single-pair layout with the
                    // current comparison type and a fresh tab id. This tab's context is left
                    // untouched, and completed is called right after the request.
                    if (options.OpenInNewTab)
                    {
                        // Open in new tab
                        var shellManager = _container.Get<IShellManager>();
                        var comparisonInputs = new ComparisonInputFileContext(
                            Files: new[] { (leftInput, rightInput) },
                            Layout: ComparisonLayout.Single);
                        var descriptor = new QuickCompareSettings.CompareDescriptor(context.Settings.Descriptor.ComparisonType);

                        shellManager.OpenComparisonFromSelectorContext(settings, comparisonInputs, descriptor, new TabId());
                        completed();
                    }
                    else
                    {
                        // Run in current tab
                        await HandleRerunComparisonAsync(settings, leftInput, rightInput, completed).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error running comparison with options", ex);
                completed();
            }
        }

        private bool OnGetCurrentDocumentSources(Action<DocumentSourcesInfo> resolve)
        {
            // Each side is described as camel-cased JSON holding its source type and resource
            // path. On failure the viewer still receives an empty DocumentSourcesInfo.
            _dispatcher.Run(() =>
            {
                try
                {
                    var context = _windowContext.Context;
                    var sources = new DocumentSourcesInfo
                    {
                        OriginalSource = WebFrame.BundleUtils.SerializeCamelCase(new { sourceType = context.LeftInput.Source.ToString(), resourcePath = context.LeftInput.ResourcePath }),
                        ModifiedSource = WebFrame.BundleUtils.SerializeCamelCase(new { sourceType = context.RightInput.Source.ToString(), resourcePath = context.RightInput.ResourcePath })
                    };
                    resolve(sources);
                }
                catch (Exception ex)
                {
                    Log.Error("Error getting current document sources", ex);
                    resolve(new DocumentSourcesInfo());
                }
            });
            return true;
        }

        private bool OnCheckNewerVersionsAvailable(Action<NewerVersionsInfo> resolve)
        {
            _dispatcher.Run(() =>
            {
                try
                {   
                    resolve(new NewerVersionsInfo { OriginalHasNewer = false, ModifiedHasNewer = false });
                }
                catch (Exception ex)
                {
                    Log.Error("Error checking for newer versions", ex);
                    resolve(new NewerVersionsInfo());
                }
            });
            return true;
        }

        private bool OnGetComparisonDocumentInfo(Action<ComparisonDocumentInfo> resolve)
        {
            // Runs inside a DMS sign-in scope, since reading version lists may require the user to
            // sign in. Any failure resolves with an empty ComparisonDocumentInfo so the viewer is
            // not left waiting.
            DmsSignInScope.RunAllowingSignIn(() =>
            {
                try
                {
                    var context = _windowContext.Context;
                    var info = new ComparisonDocumentInfo
                    {
                        Original = this.GetDocumentSourceInfo(context.LeftInput),
                        Modified = this.GetDocumentSourceInfo(context.RightInput),
                        IsSameFile = SameDmsDocument(context.LeftInput, context.RightInput)
                    };
                    resolve(info);
                }
                catch (Exception ex)
                {
                    Log.Error($"Error getting comparison document info: {ex.Message}", ex);
                    resolve(new ComparisonDocumentInfo());
                }
            });
            return true;
        }

        private DocumentSourceInfo GetDocumentSourceInfo(IInputFile inputFile)
        {
            var sourceInfo = new DocumentSourceInfo { DisplayName = inputFile.DisplayFileName.ToString() };

            // Files that are not DMS files only get a display name, with no version id, source
            // info or version rows.
            if (inputFile is not IDmsInputFile dmsFile) return sourceInfo;

            sourceInfo.CurrentVersionId = dmsFile.Version;
            sourceInfo.SourceInfo = WebFrame.BundleUtils.SerializeCamelCase(new { documentId = dmsFile.DocumentId, version = dmsFile.Version });
            // The versions service is resolved lazily inside the delegate, so VersionRows can
            // catch a failure that occurs during resolution as well as during listing.
            sourceInfo.Versions = VersionRows(dmsFile, () => _container.Resolve<InputFileVersionsService>().GetVersionsDescending(dmsFile));
            return sourceInfo;
        }

        // Builds the per-file version flyout rows from a file and its newest-first version list.
        // On failure it logs and falls back to just the current version, so the flyout still shows.
        internal static List<DocumentVersionInfo> VersionRows(IDmsInputFile current, Func<IEnumerable<IDmsInputFile>> listVersions)
        {
            List<IDmsInputFile> versions;
            try
            {
                versions = listVersions().ToList();
            }
            catch (Exception ex)
            {
                Log.Warn($"Could not load versions for {current.DisplayFileName}: {ex.Message}");
                versions = new List<IDmsInputFile> { current };
            }

            // When the current file has no version, the first (newest) row is marked current.
            // Otherwise rows match case-insensitively. For example, current "3" over ["4","3","2"]
            // marks only the second row. In the fallback list [current], that single row is
            // current in both cases.
            return versions.Select((v, index) => new DocumentVersionInfo
            {
                VersionId = v.Version ?? "",
                VersionDisplayName = VersionLabel(v),
                IsCurrent = current.Version == null ? index == 0 : string.Equals(v.Version, current.Version, StringComparison.OrdinalIgnoreCase)
            }).ToList();
        }

        /// <summary>
        /// The label falls back from the display version to the raw version and then to the file's
        /// display name.
        /// </summary>
        internal static string VersionLabel(IDmsInputFile version) => version.DisplayVersion ?? version.Version ?? version.DisplayFileName.ToString();

        /// <summary>
        /// Two inputs count as the same file only when both are DMS files with equal document ids,
        /// compared case-insensitively. Different versions of one document therefore count as the
        /// same file.
        /// </summary>
        private static bool SameDmsDocument(IInputFile first, IInputFile second)
        {
            return first is IDmsInputFile dmsA && second is IDmsInputFile dmsB &&
                   string.Equals(dmsA.DocumentId, dmsB.DocumentId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Cancels the current active comparison operation if one is running.
        /// </summary>
        private bool OnCancelCurrentComparison(Action<bool> resolve)
        {
            try
            {
                // Resolves false when no re-comparison is running or when cancellation was already
                // requested. Only a real Cancel call resolves true.
                if (this._comparisonCancellation is { IsCancellationRequested: false })
                {
                    Log.Info("Cancelling current comparison...");
                    this._comparisonCancellation.Cancel();
                    resolve(true);
                }
                else
                {
                    Log.Info("No active comparison to cancel");
                    resolve(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error cancelling comparison: {ex.Message}", ex);
                resolve(false);
            }
            return true;
        }

        /// <summary>
        /// Runs a re-comparison in this tab. Any earlier run is cancelled and its token source
        /// replaced, then the window context is updated before the child scope is created, because
        /// the scope module takes its comparison context from it. Completion is handled by a
        /// one-shot handler on the execution manager, not by the awaited call.
        /// </summary>
        private async Task HandleRerunComparisonAsync(ComparisonLaunchSettings settings, IInputFile leftInput, IInputFile rightInput, Action completed)
        {
            // Dispose previous cancellation token source and create a new one
            this._comparisonCancellation?.Cancel();
            this._comparisonCancellation?.Dispose();
            this._comparisonCancellation = new CancellationTokenSource();
            var cancellationToken = this._comparisonCancellation.Token;
            
            this._windowContext.UpdateSettingsAndInputFiles(settings, leftInput, rightInput);

            var scope = new ComparisonExecutionContextModule(_windowContext.Context.AsComparisonContext(), null);
            var iocContainer = _container.StartChildScope(scope);
            var executionManager = iocContainer.Resolve<ComparisonExecutionManager>();

            // The handler removes itself in its finally block. Only the first finished comparison
            // of this run updates the viewer, even if the handler throws.
            EventHandler<IndividualComparisonFinishedEventArgs>? individualComparisonFinishedOnce = null;
            individualComparisonFinishedOnce = (sender, args) =>
            {
                try
                {
                    UpdateComparisonViewerWhenPostProcessed(sender, args, completed);
                }
                finally
                {
                    executionManager.IndividualComparisonFinishedEvent -= individualComparisonFinishedOnce;
                }
            };

            executionManager.IndividualComparisonFinishedEvent += individualComparisonFinishedOnce;
            
            // Run comparison with cancellation support
            await executionManager.RunComparison(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs when the re-comparison finishes. It clears the cancellation source, post-processes
        /// the result without subscribing, and queues the result on the dispatcher. A result that
        /// is not a viewer configuration just completes the request with no reload. An error
        /// schedules a plain reload.
        /// </summary>
        private void UpdateComparisonViewerWhenPostProcessed(object sender, IndividualComparisonFinishedEventArgs args, Action completed)
        {
            try
            {
                Log.Info("Re-compare completed, updating viewer");

                _comparisonCancellation?.Dispose();
                _comparisonCancellation = null;

                // Subscriptions are skipped here because ApplyRecompareResult subscribes after the
                // new temp file set is in place. Subscribing here would bind the callbacks to the
                // old set.
                var comparisonResult = this.RunPostProcessor(args.ComparisonResult, false);
                if (comparisonResult is not ViewerPostProcessorResult viewerConfigurationResult)
                {
                    Log.Warn("Re-compare produced no result configuration — resolving query without reload");
                    completed();
                    return;
                }
                
                // Background priority queues the update on the UI thread after pending input and
                // rendering work.
                this._dispatcher.BeginInvoke(() => this.ApplyRecompareResult(args.ComparisonResult, viewerConfigurationResult), DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                Log.Error("Error handling recompare completion", ex);
                this._dispatcher.BeginInvoke(() => this.Reload(), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Replaces the window state in order: the cached change list, then the result, the viewer
        /// config and the temp files. Only then does it subscribe to new DOCX tasks, whose
        /// callbacks capture the new temp file set. Non-DOCX results rebuild the next steps at
        /// once. A reload follows even when one of these steps fails.
        /// </summary>
        private void ApplyRecompareResult(IComparisonResult result, ViewerPostProcessorResult viewerResult)
        {
            try
            {
                _lastChangeList = null;
                _windowContext.UpdateResult(result);
                _windowContext.ViewerConfig = viewerResult.Config;
                _windowContext.UpdateTempFilesSet(viewerResult.ComparisonTempFilesSet);

                if (result is DocxRedlineComparisonResult docxResult)
                {
                    SubscribeToViewerPdf(docxResult);
                    SubscribeToChangeList(docxResult);
                    SubscribeToRedlineDocx(docxResult);
                    SubscribeToRedlinePdf(docxResult);
                    SubscribeToThreePaneView(docxResult);
                }
                else
                {
                    UpdateNextSteps();
                }
                
                // Reload the viewer with the updated configuration
                Reload();
                
                // Update the tab header with the new source extension
                this.UpdateTabHeader();
            }
            catch (Exception ex)
            {
                Log.Error("Error applying recompare result", ex);
                // Still reload even if there's an error updating the config
                Reload();
            }
        }
        private void ToggleShowDebugTools() => ShowDebugTools = !ShowDebugTools;

        private void OnAppReady(object sender, EventArgs e) => this.OnEmitReady();

        /// <summary>
        /// Empty or null id arrays are ignored. Otherwise the ids replace any pending selection and
        /// are sent at once if the transport reports ready. If it is not ready, RaiseEmitReady
        /// sends them later.
        /// </summary>
        public void PushSelectChanges(string[] operationIds)
        {
            if (operationIds is not { Length: > 0 }) return;

            _pendingSelectChanges = operationIds;
            if (_webFrameHost.Transport?.IsReady == true)
            {
                FlushPendingSelectChanges();
            }
        }

        private void OnDevToolsShown(object sender, EventArgs e) => _transport.SetDebugTools(true);

        private void OnOpenedSidePanelChanged(string value) => SetOpenedSidePanel(ParseSidePanel(value));

        private bool OnTriggerNextStep(TriggerNextStepRequest request, Action completed)
        {
            RunExport(request.CategoryId, request.OptionIds, request.OptionFileExtensions, request.OptionFileNames, request.ConfigItemIds, request.ConfigItemValues, request.ZipOutput, completed);
            return true;
        }

        public ComparisonId ComparisonId => CurrentContext().Id;

        private PreprocessedComparisonContext CurrentContext() => _windowContext.Context;

        private string LeftFileName() => CurrentContext().LeftInput.OriginalFileName.ToString();

        private string RightFileName() => CurrentContext().RightInput.OriginalFileName.ToString();

        /// <summary>
        /// Raises the ready event on the dispatcher at background priority. Subscribers and the
        /// replay steps therefore run on the UI thread.
        /// </summary>
        public void OnEmitReady()
        {
            _dispatcher.BeginInvoke(RaiseEmitReady, DispatcherPriority.Background);
        }

        /// <summary>
        /// Subscribers are told first. The cached change list is then reapplied before pending
        /// selections are sent, so the selected changes refer to data the viewer already has.
        /// </summary>
        private void RaiseEmitReady()
        {
            this._emitReady?.Invoke(this, EventArgs.Empty);

            this.ReapplyLastChangeList();
            this.FlushPendingSelectChanges();
        }

        private void FlushPendingSelectChanges()
        {
            // The field is cleared before sending, so each batch of ids is sent once even if ready
            // fires again.
            if (_pendingSelectChanges is not { Length: > 0 }) return;

            var ids = _pendingSelectChanges;
            _pendingSelectChanges = null;
            _transport.SelectChanges(ids);
        }

        public bool ShowViewerFailureErrorDialog()
        {
            // The dialog result can be null, for example when the dialog is closed without an
            // answer. Only an explicit Yes returns true.
            var result = _dialogService.AskYesNoQuestion(string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.Error_ViewerCrash, "{{CONTACT_PLACEHORDER}}"), null, Lornetec.Culture.Shared.Reload, Lornetec.Culture.Shared.Close);

            return result == true;
        }

        /// <summary>
        /// These members expose the same host under the shapes callers need: its WinForms form, the
        /// IWebFrame host and an internal handle.
        /// </summary>
        public Form Form => _webFrameHost.Form;

        IWebFrameHost IWebFrame.Host => _webFrameHost;

        string IWebFrame.DisplayName => WindowTitle;

        internal IWebFrameHost BrowserHost => _webFrameHost;

        public void ShowBrowserDevTools()
        {
            _webFrameHost.ShowDevTools();
        }

        public void ToggleViewerDebugTools()
        {
            _transport.ToggleDebugTools();
        }
        
        /// <summary>
        /// The current ViewerConfig is mounted before reloading. A reload after a re-compare
        /// therefore shows the new result's links, not the ones from construction.
        /// </summary>
        public void Reload()
        {
            _webFrameHost.SetMountConfig(_windowContext.ViewerConfig);
            _webFrameHost.Reload();

            // Re-emit next steps after reload so the newly mounted webview receives them
            this.UpdateNextSteps();
        }

        /// <summary>
        /// The side-by-side preparation is disposed before the host that its work is displayed in.
        /// </summary>
        public void Dispose()
        {
            _sideBySidePreparation.Dispose();
            _webFrameHost.Dispose();
        }

        /// <summary>
        /// Updates the tab header with a source file extension composed from available comparison data.
        /// </summary>
        private void UpdateTabHeader()
        {
            try
            {
                // Resolve the ComparisonTabContent by type from the IoC container.
                var content = _container.Resolve<ComparisonTabContent>();

                // The window title is what we want to show on the tab.
                var header = WindowTitle;

                // Source extension from the first input file (left), may be null.
                var sourceExt = CurrentContext().LeftInput.OriginalFileName?.Extension.ToLowerInvariantString() ?? "";

                // The header update is sent through the default weak-reference messenger and is
                // not applied here. Any failure in this method is only logged as a warning.
                WeakReferenceMessenger.Default.Send(new UpdateTabHeaderForViewMessage(content, header, sourceExt));
                Log.Info("Sent UpdateTabHeaderForViewMessage with header: " + header);
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to update tab header: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Picks the post-processor by the runtime type of the result. Only DOCX redline results
        /// can subscribe to background tasks, and only when the post-processor returned something
        /// and subscribe is true. Unrecognised result types yield null, which the re-compare path
        /// treats as "no viewer configuration".
        /// </summary>
        private IPostProcessorResult? RunPostProcessor(IComparisonResult result, bool subscribe = true)
        {
            IPostProcessorResult? postProcessorResult;
            if (result is DocxRedlineComparisonResult fileComparisonResult)
            {
                postProcessorResult = _docxPostProcessor.Run(fileComparisonResult);
                if (postProcessorResult != null && subscribe)
                {
                    SubscribeToViewerPdf(fileComparisonResult);
                    SubscribeToChangeList(fileComparisonResult);
                    SubscribeToRedlineDocx(fileComparisonResult);
                    SubscribeToRedlinePdf(fileComparisonResult);
                    SubscribeToThreePaneView(fileComparisonResult);
                }
            }
            else if (result is XlsxRedlineComparisonResult redlineComparisonResult)
            {
                postProcessorResult = _xlsxPostProcessor.Run(redlineComparisonResult);
            }
            else if (result is PptxRedlineComparisonResult redlineComparisonResult2)
            {
                postProcessorResult = _pptxPostProcessor.Run(redlineComparisonResult2);
            }
            else if (result is SideBySidePdfComparisonResult sbsComparisonResult)
            {
                postProcessorResult = _sideBySidePostProcessor.Run(sbsComparisonResult);
            }
            else
            {
                postProcessorResult = null;
            }

            return postProcessorResult;
        }

        /// <summary>
        /// Returns the DMS version named in the viewer's source info JSON, or null so the caller
        /// keeps its input. Null results come from a missing selectedVersion, an input that is not
        /// from the DMS, a request for the version already in use, a version not found in the list,
        /// or any exception. For example, {"selectedVersion":"2"} on a document currently at "3"
        /// returns the listed version "2".
        /// </summary>
        private IInputFile? TryCreateInputFileWithVersion(IInputFile originalInput, string sourceInfoJson)
        {
            try
            {
                // The anonymous object is only a type template for DeserializeAnonymousType; its
                // null value is never used.
                var sourceInfo = new { selectedVersion = (string?)null };
                var parsed = JsonConvert.DeserializeAnonymousType(sourceInfoJson, sourceInfo);

                if (parsed?.selectedVersion == null)
                {
                    Log.Info("TryCreateInputFileWithVersion: No selectedVersion in sourceInfo");
                    return null;
                }

                var selectedVersion = parsed.selectedVersion;
                Log.Info($"TryCreateInputFileWithVersion: selectedVersion = {selectedVersion}");

                if (originalInput is not IDmsInputFile dmsInput)
                {
                    Log.Info($"TryCreateInputFileWithVersion: Not a DMS file ({originalInput.GetType().Name})");
                    return null;
                }

                if (string.Equals(dmsInput.Version, selectedVersion, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Info($"TryCreateInputFileWithVersion: Already on version {selectedVersion}");
                    return null;
                }

                var versionsService = _container.Resolve<InputFileVersionsService>();
                var available = versionsService.GetVersionsDescending(dmsInput).ToList();
                Log.Info($"TryCreateInputFileWithVersion: Found {available.Count} available versions");

                var matchedVersion = available.FirstOrDefault(v => string.Equals(v.Version, selectedVersion, StringComparison.OrdinalIgnoreCase));
                if (matchedVersion != null)
                {
                    Log.Info($"TryCreateInputFileWithVersion: Found matching version: {matchedVersion.Version} ({matchedVersion.ResourcePath})");
                    return matchedVersion;
                }

                Log.Warn($"TryCreateInputFileWithVersion: No matching version found for '{selectedVersion}' among {string.Join(", ", available.Select(v => v.Version))}");
                return null;
            }
            catch (Exception ex)
            {
                Log.Error($"TryCreateInputFileWithVersion failed: {ex.Message}", ex);
                return null;
            }
        }

        private Task<IInputFile?> TryCreateInputFileWithVersionAsync(IInputFile fallbackInput, string sourceInfoJson)
        {
            // The version lookup runs inside a DMS sign-in scope, since listing versions may
            // prompt the user to sign in.
            return DmsSignInScope.RunAllowingSignIn<IInputFile?>(() => TryCreateInputFileWithVersion(fallbackInput, sourceInfoJson));
        }
    }
}
