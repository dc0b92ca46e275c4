/*
 * Turns incoming IPC message strings into actions of the desktop compare tool: each string is
 * parsed, and single-file-path messages go to an aggregator while every other message type is
 * dispatched by a type switch. Launch requests become launcher parameter objects that
 * HandleSession passes to the main UI launcher under a shared lock, and most launch paths first
 * record an insights metric. The aggregator reports its combined many-files message through an
 * event back into the same comparison-run path. HTML compare messages are answered in place with a
 * content or failure response, using one static image variant cache for all instances. Dispose
 * detaches from and disposes the aggregator.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Lornetec.CompareTool.DotLornetec;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.MvvmWizard.CompareTool;
using Lornetec.ExceptionHandling;
using Lornetec.Culture;
using Lornetec.Html.Compare;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.CompareTool.BackgroundWorker
{
	/// <summary>
	/// Implements IIpcMessageHandler; owns the aggregator it creates and releases it in Dispose.
	/// </summary>
	public sealed class IpcMessageHandler : IIpcMessageHandler, IDisposable
	{
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
		/// Created per instance in the constructor and subscribed to there, so its event handler
		/// stays attached until Dispose.
		/// </summary>
		private readonly IpcMessageAggregator _messageAggregator;

		private readonly IMainUiLauncher _mainUiLauncher;
		private readonly IDialogService _dialogService;
		private readonly LornetecProjectFileLauncher _lornetecProjectFileLauncher;
		private readonly ComparisonLauncherParamsBuilder _comparisonLauncherParamsBuilder;
		private readonly IVersionedInputHandler _versionedInputHandler;
		private readonly IDesktopSettingsProvider _desktopSettingsProvider;
		/// <summary>
		/// Guards both project-file opening and HandleSession, so at most one of these UI launches
		/// runs at a time, whether it comes from a direct IPC call or from the aggregator's event.
		/// </summary>
		private readonly object _lockObject = new();

		// Shared image variant cache for all HTML comparisons across IPC requests.
		private static readonly ImageVariantCache s_imageVariantCache = new(50);

		public IpcMessageHandler(
			IMainUiLauncher mainUiLauncher,
			IDialogService dialogService,
			LornetecProjectFileLauncher lornetecProjectFileLauncher,
			ComparisonLauncherParamsBuilder comparisonLauncherParamsBuilder,
			IVersionedInputHandler versionedInputHandler, 
			IDesktopSettingsProvider desktopSettingsProvider)
		{
			// The 300 ms window is what AggregationWindow reports to callers.
			_messageAggregator = new IpcMessageAggregator(TimeSpan.FromMilliseconds(300));
			
			_mainUiLauncher = mainUiLauncher;
			_dialogService = dialogService;
			_lornetecProjectFileLauncher = lornetecProjectFileLauncher;
			_comparisonLauncherParamsBuilder = comparisonLauncherParamsBuilder;
			_versionedInputHandler = versionedInputHandler;
			_desktopSettingsProvider = desktopSettingsProvider;
			
			// Aggregated single-file messages come back through this event rather than through
			// HandleMessage, so their errors cannot reach an IPC response.
			_messageAggregator.IpcMessageReceived += OnHandleAggregatedManyFilesMessage;
		}
		
		public TimeSpan AggregationWindow => _messageAggregator.AggregationWindow;

		/// <summary>
		/// Public entry point. A single file path is answered with Empty right after it is queued,
		/// before any file has been opened; every other message is awaited through the private
		/// overload.
		/// </summary>
		public async Task<IpcMessageResponse> HandleMessage(string message)
		{
			var parsedMessage = IpcMessageParser.Parse(message);
			
			// Handle SingleFilePath messages for aggregation
			// These are treated specially to support bulk file opening with delayed aggregation
			if (parsedMessage is IpcMessage.SingleFilePath singleFilePathMessage)
			{
				// Queue the message for aggregation - don't open immediately
				_messageAggregator.Handle(singleFilePathMessage);
				return new IpcMessageResponse.Empty();
			}
			
			// Handle all other IPC messages
			return await HandleMessage(parsedMessage).ConfigureAwait(false);
		}

		/// <summary>
		/// Event handler for the aggregator's combined message. With no caller to return a response
		/// to, any failure is logged, passed to the exception pub-sub and shown as an error dialog
		/// instead of being thrown.
		/// </summary>
		private void OnHandleAggregatedManyFilesMessage(object? _, IpcMessage.ComparisonManyFiles? message)
		{
			try
			{
				// A null event payload has nothing to launch and is ignored.
				if (message is null)
				{
					return;
				}
				
				HandleComparisonRun(message);
			}
			catch (Exception ex)
			{
				logger.Error(ex);
				ExceptionsPubSub.Instance.RequestHandling(ex); // report this exception to insights
				ShowUnknownCliParamError();
			}
		}

		private async Task<IpcMessageResponse> HandleMessage(IpcMessage message)
		{
			// Source metrics are recorded for every message implementing ILornetecScheme before
			// dispatch, in addition to any per-type metric sent by the handler below, so one
			// request can produce two metric entries.
			if (message is ILornetecScheme minimalScheme && minimalScheme.Source is not null)
			{
				SendMetricsForMinimalScheme(minimalScheme.Source);
			}

			// Launch-type cases run their handler synchronously and reply Empty; only the HTML
			// cases build a real reply. Message types not listed here also get Empty, with no
			// action.
			switch (message)
			{
				case IpcMessage.Empty:
					// An Empty message counts as an app open and also launches the main UI with no
					// comparison input.
					SendMetricsForOpenCount();
					return new IpcMessageResponse.Empty();
					
				case IpcMessage.Silent:
					// A Silent message only records a metric and launches nothing.
					SendMetricsForCloseCount();
					return new IpcMessageResponse.Empty();
				
				case IpcMessage.LornetecProjectFile lornetecProjectFile:
					HandleProjectFile(lornetecProjectFile);
					return new IpcMessageResponse.Empty();
				
				case IpcMessage.DelimitedArguments delimitedArgs:
					HandleDelimitedArgs(delimitedArgs);
					return new IpcMessageResponse.Empty();
				
				case IpcMessage.LegacyAddIn legacyAddin:
					HandleLegacyAddIn(legacyAddin);
					return new IpcMessageResponse.Empty();
					
				case IpcMessage.VstoAddInSingleFile vstoAddinS:
					HandleVstoAddInSingleFile(vstoAddinS);
					return new IpcMessageResponse.Empty();

				case IpcMessage.VstoAddInTwoFiles vstoAddinT:
					HandleVstoAddInTwoFiles(vstoAddinT);
					return new IpcMessageResponse.Empty();
					
				case IpcMessage.CompareVersions compareVersions:
					HandleCompareVersions(compareVersions);
					return new IpcMessageResponse.Empty();

				case IpcMessage.ComparisonManyFiles compareManyFiles:
					HandleComparisonRun(compareManyFiles);
					return new IpcMessageResponse.Empty();
			
				case IpcMessage.ComparisonPair comparePair: // from new JS clients
					HandleComparisonPair(comparePair);
					return new IpcMessageResponse.Empty();

				case IpcMessage.OneClickMany oneClickMany:
					HandleOneClickMany(oneClickMany);
					return new IpcMessageResponse.Empty();

				case IpcMessage.OneClickPair oneClickPair:
					HandleOneClickPair(oneClickPair);
					return new IpcMessageResponse.Empty();
					
				// HTML Compare API handlers
				case IpcMessage.HtmlCompare htmlCompare:
					return HandleHtmlCompare(htmlCompare);

				case IpcMessage.HtmlAnnotateRevisions htmlAnnotate:
					return HandleHtmlAnnotateRevisions(htmlAnnotate);

				case IpcMessage.HtmlAcceptRevision htmlAccept:
					return HandleHtmlAcceptRevision(htmlAccept);

				case IpcMessage.HtmlRejectRevision htmlReject:
					return HandleHtmlRejectRevision(htmlReject);

				case IpcMessage.HtmlClearAnnotations htmlClear:
					return HandleHtmlClearAnnotations(htmlClear);

				default:
					return new IpcMessageResponse.Empty();
			}
		}

		/// <summary>
		/// Records the open-app metric with the custom-protocol source, then opens the main UI
		/// without parameters.
		/// </summary>
		private void SendMetricsForOpenCount()
		{
			var loggingDto = LoggingDtoBuilder.BuildForStartArgs(StartArgsType.UtilityExecutableOpenApp, StartArgSource.CustomProtocol.ToString());
			TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
			HandleSession();
		}
		
		private static void SendMetricsForCloseCount()
		{
			var loggingDto = LoggingDtoBuilder.BuildForStartArgs(StartArgsType.UtilityExecutableSilent, StartArgSource.CustomProtocol.ToString());
			TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
		}
		
		/// <summary>
		/// Opens the project file under the same lock as HandleSession so it cannot overlap a UI
		/// launch.
		/// </summary>
		private void HandleProjectFile(IpcMessage.LornetecProjectFile message)
		{
			lock (_lockObject)
			{
				_lornetecProjectFileLauncher.OpenProjectFile(message.FilePath);
			}
		}

		/// <summary>
		/// Logs every argument on its own line, then lets the params builder turn the raw values
		/// into launch parameters.
		/// </summary>
		private void HandleDelimitedArgs(IpcMessage.DelimitedArguments message)
		{
			logger.Info($"Handling delimited arguments:\n{string.Join("\n", message.Values)}");
			var comparisonParams = _comparisonLauncherParamsBuilder.FromArgs(message.Values.ToArray());
			
			HandleSession(comparisonParams);
		}
		
		private void HandleLegacyAddIn(IpcMessage.LegacyAddIn _)
		{
			// Uses the message's Source when present, else the fixed "legacyAddIn" label.
			TrackInsightsPubSub.Instance.TrackCustomRequest(
				LoggingDtoBuilder.BuildForAddInStart(_.Source ?? "legacyAddIn"));
			HandleSession(); // legacy addin doesn't support lightweight because it doesn't remember the relevant document data
		}
		
		private void HandleVstoAddInSingleFile(IpcMessage.VstoAddInSingleFile message)
		{
			TrackInsightsPubSub.Instance.TrackCustomRequest(LoggingDtoBuilder.BuildForVstoAddInStart("Word"));

			// A single path from the Word add-in is wrapped as a many-file launch of one file.
			var managedPair = new ManyFileLauncherParams(message.FilePath);
			HandleSession(managedPair);
		}

		private void HandleVstoAddInTwoFiles(IpcMessage.VstoAddInTwoFiles message)
		{
			TrackInsightsPubSub.Instance.TrackCustomRequest(LoggingDtoBuilder.BuildForVstoAddInStart("Word"));

			// The two paths are passed in original-then-modified order.
			var comparisonLauncherParams = new ManyFileLauncherParams([message.OriginalPath, message.ModifiedPath]);

			HandleSession(comparisonLauncherParams);
		}

		private void HandleComparisonRun(IpcMessage.ComparisonManyFiles message)
		{
			var loggingDto = LoggingDtoBuilder.BuildForStartArgs(StartArgsType.UtilityViaCliArgs, StartArgSource.CliArgs.ToString());
			TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
			
			// Used both for direct ComparisonManyFiles messages and for the aggregator's combined
			// message, so both record the CLI-args metric.
			var comparisonParams = new ManyFileLauncherParams(message.ResourceIdentifiers, message.Run);

			HandleSession(comparisonParams);
		}
		
		private void HandleCompareVersions(IpcMessage.CompareVersions message)
		{
			// Expands the one resource identifier into the list of version resource paths chosen
			// by the message's mode before launching.
			var comparisonParams = new ManyFileLauncherParams(
				_versionedInputHandler
					.GetInputFiles(message.ResourceIdentifier, message.Mode)
					.Select(f => f.ResourcePath)
					.AsImmutableList(),
				message.Run);

			HandleSession(comparisonParams);
		}

		private void HandleComparisonPair(IpcMessage.ComparisonPair message)
		{
			var loggingDto = LoggingDtoBuilder.BuildForStartArgs(StartArgsType.UtilityViaCliArgs, StartArgSource.CliArgs.ToString());
			TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
			
			// A missing HideChanges value means changes are shown.
			var isHideChanges = message.HideChanges ?? false;
			var comparisonParams = new ComparisonPairLauncherParams(
				                       message.OriginalResourceIdentifier, 
				                       message.ModifiedResourceIdentifier,
				                       message.Run, 
				                       isHideChanges);

			HandleSession(comparisonParams);
		}

		private void HandleOneClickMany(IpcMessage.OneClickMany message)
		{
			SendMetricsForJsClick(message.Source ?? "");

			// Exactly one identifier is expanded into a version pair via GetDefaultVersionCouple;
			// any other count, including zero, is passed through unchanged.
			var comparisonParams = message.ResourceIdentifiers.Count == 1
				                       ? new ManyFileLauncherParams(
					                       GetDefaultVersionCouple(message.ResourceIdentifiers[0]), // pseudopair if only one file certain 1.­-click sources
					                       message.Run)
				                       : new ManyFileLauncherParams(
					                       message.ResourceIdentifiers, 
					                       message.Run);
			
			HandleSession(comparisonParams);
		}
		
		private void HandleOneClickPair(IpcMessage.OneClickPair message)
		{
			SendMetricsForJsClick(message.Source ?? "");
			
			// When only one side is given, that identifier is expanded into its default version
			// couple and launched as a many-file comparison instead of a pair.
			if (message.OriginalResourceIdentifier is null || message.ModifiedResourceIdentifier is null)
			{
				var pair = message.OriginalResourceIdentifier ?? message.ModifiedResourceIdentifier;
				var comparisonParams = new ManyFileLauncherParams(
					GetDefaultVersionCouple(pair!), // ? is certain coz of null coalesce, ! coz of `is null` guard above
					message.Run);
				HandleSession(comparisonParams);
			}
			else
			{
				var comparisonParams = new ComparisonPairLauncherParams(
					message.OriginalResourceIdentifier, 
					message.ModifiedResourceIdentifier, 
					message.Run);
				HandleSession(comparisonParams);
			}
		}
		
		/// <summary>
		/// Runs the asynchronous compare and blocks on its result, so this message does not
		/// complete until the HTML diff is built. Any exception becomes a Failed response carrying
		/// only the exception message.
		/// </summary>
		private static IpcMessageResponse HandleHtmlCompare(IpcMessage.HtmlCompare message)
		{
			try
			{
				// LayoutOptimisation is passed from the message into the compare data unchanged.
				var data = new HtmlCompareData(message.Original, message.Modified, message.LayoutOptimisation);
				var result = HtmlCompareApi.Compare(data, s_imageVariantCache).GetAwaiter().GetResult();
				return new IpcMessageResponse.ContentResponse(result.Document);
			}
			catch (Exception ex)
			{
				return new IpcMessageResponse.Failed(ex.Message);
			}
		}

		/// <summary>
		/// Marks revisions in an existing redline document; errors are reported as Failed with only
		/// the exception message.
		/// </summary>
		private static IpcMessageResponse HandleHtmlAnnotateRevisions(IpcMessage.HtmlAnnotateRevisions message)
		{
			try
			{
				var data = new HtmlAnnotationData(message.Redline);
				var result = HtmlCompareApi.AnnotateRevisions(data, s_imageVariantCache);
				return new IpcMessageResponse.ContentResponse(result.Document);
			}
			catch (Exception ex)
			{
				return new IpcMessageResponse.Failed(ex.Message);
			}
		}

		/// <summary>
		/// Accepts the revision with the given id in an annotated redline and returns the resulting
		/// document.
		/// </summary>
		private static IpcMessageResponse HandleHtmlAcceptRevision(IpcMessage.HtmlAcceptRevision message)
		{
			try
			{
				var data = new HtmlAcceptData(message.AnnotatedRedline, message.RevisionId);
				var result = HtmlCompareApi.AcceptRevision(data, s_imageVariantCache);
				return new IpcMessageResponse.ContentResponse(result.Document);
			}
			catch (Exception ex)
			{
				return new IpcMessageResponse.Failed(ex.Message);
			}
		}

		/// <summary>
		/// Reuses HtmlAcceptData for rejecting, since both need the annotated redline and a
		/// revision id.
		/// </summary>
		private static IpcMessageResponse HandleHtmlRejectRevision(IpcMessage.HtmlRejectRevision message)
		{
			try
			{
				var data = new HtmlAcceptData(message.AnnotatedRedline, message.RevisionId);
				var result = HtmlCompareApi.RejectRevision(data, s_imageVariantCache);
				return new IpcMessageResponse.ContentResponse(result.Document);
			}
			catch (Exception ex)
			{
				return new IpcMessageResponse.Failed(ex.Message);
			}
		}

		/// <summary>
		/// Unlike the other HTML operations, clearing annotations does not use the shared image
		/// variant cache.
		/// </summary>
		private static IpcMessageResponse HandleHtmlClearAnnotations(IpcMessage.HtmlClearAnnotations message)
		{
			try
			{
				var data = new HtmlAnnotationData(message.Redline);
				var result = HtmlCompareApi.ClearAnnotations(data);
				return new IpcMessageResponse.ContentResponse(result.Document);
			}
			catch (Exception ex)
			{
				return new IpcMessageResponse.Failed(ex.Message);
			}
		}
		
		/// <summary>
		/// The desktop setting picks the version mode: AutoPick when loading the latest DMS pair is
		/// enabled, otherwise InitialThenLatest. The versioned input handler's files are reduced to
		/// their resource paths.
		/// </summary>
		private ImmutableList<string> GetDefaultVersionCouple(string textId)
		{
			var compareVersionsMode =
				_desktopSettingsProvider.IsLoadLatestDmsPairEnabled
					? CompareVersionsMode.AutoPick
					: CompareVersionsMode.InitialThenLatest;
			
			return _versionedInputHandler.GetInputFiles(textId, compareVersionsMode).Select(f => f.ResourcePath).AsImmutableList();
		}

		private static void SendMetricsForJsClick(string jsClickSource)
		{
			var loggingDto = LoggingDtoBuilder.BuildForStartArgs(StartArgsType.UtilityViaJsClickEvent, jsClickSource ?? "");
			TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
		}
		
		/// <summary>
		/// Formats the localized unknown-CLI-parameter text with the current culture and shows it
		/// as an error dialog.
		/// </summary>
		private void ShowUnknownCliParamError()
		{
			var message = string.Format(
				System.Globalization.CultureInfo.CurrentCulture,
				Messages.Error_UnknownCliParam,
				"{{CONTACT_PLACEHORDER}}"
			);
			_dialogService.Error(message);
		}

		/// <summary>
		/// A null parameter launches the main UI with no comparison input; every launch is
		/// serialized through the lock.
		/// </summary>
		private void HandleSession(IComparisonLauncherParams? launchParams = null)
		{
			lock (_lockObject)
			{
				_mainUiLauncher.Launch(launchParams);
			}
		}

		private static void SendMetricsForMinimalScheme(string source)
		{
			// Matches the source exactly, case included; an unrecognised source yields null and
			// records no metric.
			LoggingDto? loggingDto = source switch
			{
				"outlook"      => LoggingDtoBuilder.BuildForVstoAddInStart("Outlook"),
				"word"         => LoggingDtoBuilder.BuildForVstoAddInStart("Word"),
				"imanage"      => LoggingDtoBuilder.BuildForImanageStart(),
				"netdocuments" => LoggingDtoBuilder.BuildForNetDocumentsStart(),
				"worldox"      => LoggingDtoBuilder.BuildForWorldoxStart(),
				"renvobex"        => LoggingDtoBuilder.BuildForRenvobexStart(),
				_              => null
			};
			
			if (loggingDto is not null)
			{
				TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
			}
		}

		/// <summary>
		/// Unsubscribes before disposing so the aggregator stops calling into this handler.
		/// </summary>
		public void Dispose()
		{
			_messageAggregator.IpcMessageReceived -= OnHandleAggregatedManyFilesMessage;
			_messageAggregator.Dispose();
		}
	}
}
