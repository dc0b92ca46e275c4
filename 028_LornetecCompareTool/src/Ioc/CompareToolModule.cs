/*
 * Wires the desktop compare application into an Autofac container. The constructor fixes the list
 * of modules this one depends on and the splash instance. Register then maps services to
 * implementations for shell windows, document preparation, MIP decryption, runners, export and
 * background jobs, named-pipe messaging, input loading from the various document systems, and
 * output exporters. Many registrations are plain type mappings. The lambda ones build objects
 * whose constructors need values the container cannot supply, choose an implementation when
 * resolved, or defer a lookup through a Func so later settings, license or tenant changes are
 * seen. Several interfaces receive many implementations, and the JobTracker group resolves a
 * dependency cycle lazily through Func<JobTracker>.
 */
extern alias activation;
using System;
using System.Collections.Generic;
using Autofac;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;
using Lornetec.CompareTool.Splash;
using Lornetec.Office.InstallationInfo;
using Lornetec.Office.OpenDocuments;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.CompareTool.BackgroundWorker.Communication;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.CompareTool.Exporters.Configuration;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonDisplay.EmailShare;
using Lornetec.CompareTool.ComparisonDisplay.SavingDialog;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.Exporters.AllTabs;
using Lornetec.CompareTool.Exporters.Composition;
using Lornetec.CompareTool.Exporters.Finalization;
using Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations;
using Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations;
using Lornetec.CompareTool.BackgroundWorker.Handlers.ComparisonOperations;
using Lornetec.CompareTool.BackgroundWorker.Handlers.AddInIntegration;
using Lornetec.CompareTool.BackgroundWorker.Handlers.JobManagement;
using Lornetec.Identity;
using Lornetec.CompareTool.Services.VersionOrdering;
using Lornetec.CompareTool.AppInsightsAccess;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.BackgroundWorker.FileProcessing;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.Notifications;
using Lornetec.Office.Mip;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.CompareSelector.MultipleFilesInputs;
using Lornetec.CompareTool.CompareSelector.PasswordUi;
using Lornetec.CompareTool.DotLornetec;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.InputFile;
using Lornetec.Dms.Services;
using Lornetec.CompareTool.Keyboard;
using Lornetec.CompareTool.Licensing;
using Lornetec.Dms;
using Lornetec.CompareTool.Shell;
using Lornetec.CompareTool.Shell.Content;
using Lornetec.CompareTool.CompareSelector.TextOnlyPreview;
using Lornetec.CompareTool.NetDocs;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.Recent;
using Lornetec.CompareTool.WebFrameManagement;
using Lornetec.CompareTool.Services;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles;
using Lornetec.CompareTool.SystemVerificationControl;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.TermsAndConditions;
using Lornetec.CompareTool.Updater;
using Lornetec.Aspose.Cells;
using Lornetec.Aspose.Slides;
using ElraVan.WebHost;
using Lornetec.Dms.Renvobex;
using Lornetec.Dms.Quaritra;
using Lornetec.Dms.Quaritra.Rest;
using Lornetec.Dms.Imanage.Tools;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.Imanage.CefAuth;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Local;
using Lornetec.Dms.NetDocuments;
using Lornetec.Dms.NetDocuments.Adapters;
using Lornetec.Dms.NetFramework;
using Lornetec.Dms.SharePoint.Adapters;
using Lornetec.Dms.Worldox;
using Lornetec.Ioc;
using activation::Lornetec.Licensing.Activation.ProductKeys;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Validation;
using Lornetec.LocalStorage;
using Lornetec.FileManager;
using Lornetec.ExceptionHandling;
using Lornetec.CompareTool.CompareSelector.DragAndDrop;
using Lornetec.CompareTool.CustomControls.Dialog;
using Lornetec.HttpListener.CompareTool;
using Lornetec.HttpListener.CompareTool.Config;
using Lornetec.HttpListener.CompareTool.Services;
using Lornetec.Dms.Imanage;
using Lornetec.CompareTool.Imanage;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Utilities.NetFramework;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Tabs.Avalonia;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.BackgroundWorker.Core;
using Lornetec.CompareTool.BackgroundWorker.Services;
using Lornetec.CompareTool.PrecomputedRedline;
using Lornetec.CompareTool.SimpleCefsWindow;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard;
using Lornetec.Velopack;
using Lornetec.WebFrame;
using Lornetec.WebFrame.Abstractions;
using Lornetec.WebFrame.PreWarm;
using Lornetec.CompareTool.BackgroundWorker;
using Lornetec.CompareTool.ComparisonPostProcessors.InteractivePostProcessors;

namespace Lornetec.CompareTool.Ioc;

/// <summary>
/// Configures the host application services.
/// </summary>
public class CompareToolModule : BaseIocModule
{
    /// <summary>
    /// Registered as the IStartupSplash instance in Register. It is never null after construction,
    /// because a missing constructor argument is replaced by StartupSplash.None.
    /// </summary>
    private readonly IStartupSplash _startupSplash;
	/// <summary>
	/// Built once in the constructor and handed out unchanged by Dependencies, so every read
	/// returns the same list of module objects.
	/// </summary>
	private readonly IReadOnlyCollection<BaseIocModule> _dependencies;

    /// <summary>
    /// Serves two roles: the Autofac name of the MIP auth coordinator, and the folder name under
    /// ElraVanLocalAppData where the decrypt service keeps its data. Renaming it changes both the
    /// lookup key and where that data is stored.
    /// </summary>
    internal const string MipAuthCoordinatorName = "mip";

    /// <param name="startupSplash">Startup splash to be registered; when omitted, no splash is shown.</param>
    public CompareToolModule(IStartupSplash? startupSplash = null)
    {
		// A collection expression fixes the module list. The Word interop module gets a new
		// WordInteropPolicy. The Quaritra module gets ResolveDefaultQuaritraTenantUrl and
		// CefQuaritraDialogClient.AcquireToken as delegates, not their results, so the tenant URL
		// is not read while this constructor runs.
		_dependencies = [
			new LegacyNativeLibraryLoaderModule(),
			new Lornetec.Licensing.LicenseValidationModule(),
			new CompareToolLicenseActivationModule(),
			new ImanageModule(),
			new Lornetec.Dms.Windows.DmsWindowsModule(),
			new Lornetec.Dms.NetDocuments.NetDocsModule(),
			new Lornetec.Dms.SharePoint.SharePointModule(),
			new Lornetec.Dms.Quaritra.QuaritraModule(
				ResolveDefaultQuaritraTenantUrl,
				Lornetec.Dms.Quaritra.CefQuaritraDialogClient.AcquireToken),
			new ExceptionsHandlingModule(),
			new Lornetec.PDF.Compare.PdfCompareModule(),
			new Lornetec.ExportComparisonAsPdf.ExportComparisonAsPdfModule(),
			new Lornetec.Office.WordInteropModule(new Lornetec.Office.Word.WordInteropPolicy()),
			new Lornetec.Aspose.Cells.AsposeCellsModule(),
			new Lornetec.Aspose.Slides.AsposeSlidesModule(),
			new Lornetec.Aspose.Words.AsposeWordsModule(),
			new SettingsModule()
		];

		// Substituting StartupSplash.None keeps RegisterInstance from receiving null, which
		// Autofac rejects, so IStartupSplash can always be resolved.
		_startupSplash = startupSplash ?? StartupSplash.None;
    }

    public override IReadOnlyCollection<BaseIocModule> Dependencies => _dependencies;

    /// <summary>
    /// Lambdas here run when a service is resolved, not when it is registered. A registration may
    /// therefore refer to a service registered further down, as the JobTracker lambda does with
    /// IExportOptionsBuilder.
    /// </summary>
    public override void Register(IocContainer container)
    {
		// The instance chosen in the constructor is registered as it is. Consumers of
		// IStartupSplash receive that object rather than one the container builds.
		container.Builder.RegisterInstance(_startupSplash).As<IStartupSplash>();

		container.RegisterSingleton<DesktopFileTypesTools>();

		container.RegisterSingleton<Messaging.IGlobalMessenger, Messaging.GlobalMessenger>();
		// The runner type read from this provider decides which runners service the
		// IRunnersService lambda below returns.
		container.RegisterSingleton<ICompareRunnerStartFlagsProvider, CompareRunnerStartFlagsProvider>();

		container.RegisterSingleton<IUpdateProgressDialogService, UpdateProgressDialogService>();
		container.RegisterSingleton<ITermsAndConditionsDialogService, TermsAndConditionsDialogService>();
		container.RegisterSingleton<ICefDialogService, CefDialogService>();
		container.RegisterSingleton<IDialogService, CustomDialogService>();
		container.RegisterSingleton<LanguageRestartPromptService>();
		// IDialog maps to the comparison error dialog service through a transient registration,
		// with its view model registered the same way.
		container.RegisterTransient<IDialog, ComparisonErrorDialogService>();
		container.RegisterTransient<ComparisonErrorDialogViewModel>();

		container.RegisterType<CombinedDocumentPreparationService>();
		container.RegisterType<PdfStructureCompatibilityChecker>();
		container.RegisterSingleton<InputPasswordProvider>();
		container.RegisterSingleton<DocumentPreparationService>();
		// Forwards the interface to whatever the DocumentPreparationService registration yields
		// instead of constructing a second service. Code asking for IDocumentPreparationRunner and
		// code asking for the concrete type reach the object that registration controls.
		container.RegisterSingleton<IDocumentPreparationRunner>(ctx => ctx.Resolve<DocumentPreparationService>());
		container.RegisterSingleton<DocumentPreparationPipelineBuilder>();
		container.RegisterSingleton<PreparationStepFactory>();

		container.RegisterSingleton<PreparationCachingService>();

		// MIP document decryption: a named auth coordinator, the interactive sign-in
		// built on it and the decrypt service that stores its data under "mip".
		container.Builder.Register(ctx =>
		{
			// The settings provider is resolved once here. The two lambdas below read MipClientId
			// and MipAuthority each time the coordinator calls them, so it sees the current values
			// rather than those at creation.
			var settings = ctx.Resolve<IDesktopSettingsProvider>();
			return MipComposition.CreateAuthCoordinator(() => settings.MipClientId, () => settings.MipAuthority);
		}).Named<IAuthCoordinator>(MipAuthCoordinatorName).SingleInstance();

		// Resolves the coordinator by its name. Because that registration is SingleInstance, the
		// interactive sign-in and the decrypt service below are handed the same coordinator
		// object.
		container.RegisterSingleton<MipInteractiveSignIn>(ctx =>
			new MipInteractiveSignIn(ctx.ResolveNamed<IAuthCoordinator>(MipAuthCoordinatorName)));

		// Unlike the coordinator, this reads MipClientId once, when the service is built, and
		// passes the value. Its storage directory is ElraVanLocalAppData joined with the name
		// constant, a child folder named mip.
		container.RegisterSingleton<IMipDecryptService>(ctx =>
			MipComposition.CreateDecryptService(
				ctx.ResolveNamed<IAuthCoordinator>(MipAuthCoordinatorName),
				ctx.Resolve<IDesktopSettingsProvider>().MipClientId,
				PathExtensions.Child(ProductDirectories.ElraVanLocalAppData, MipAuthCoordinatorName)));

		container.RegisterSingleton<AsposePptxConverter>();
		container.RegisterSingleton<AsposeXlsxConverter>();
		container.RegisterSingleton<HtmlToAsposeDocumentConverter>();
		container.RegisterSingleton<PasswordInputWindowDialogService>();
		container.RegisterSingleton<TroubleshootingSettingsViewModel>();
		// The verification control view model and dialog are registered as transient, so each
		// resolve builds fresh objects.
		container.RegisterTransient<SystemVerificationControlViewModel>();
		container.RegisterTransient<SystemVerificationControlDialog>();
		container.RegisterSingleton<IStartOnStartupService, StartOnStartupService>();
		container.RegisterSingleton<FilesZipper>();
		container.RegisterSingleton<IExcelComparisonLicenseNameProvider, ExcelComparisonLicenseNameProvider>();
		container.RegisterSingleton<IDesktopSettingsProvider, DesktopSettingsProvider>();
		container.RegisterSingleton<IFrontendSettingsProvider, DesktopSettingsProvider>();
		container.RegisterSingleton<IDbPathProvider, DesktopSettingsProvider>();
		container.RegisterSingleton<IFileManagerConfigProvider, FileManagerConfigProvider>();

		container.RegisterSingleton<UsedTempFilesSink>();

		// Plain Autofac registrations with InstancePerDependency: each resolve of the shell window
		// or of its view model yields a new object, so separate windows never receive the same
		// view model instance.
		container.Builder.RegisterType<CompareShellWindow>().InstancePerDependency().AsSelf();
		container.Builder.RegisterType<MainWindowViewModel>().InstancePerDependency().AsSelf();

		container.RegisterSingleton<RunnersService>();
		container.RegisterSingleton<PersistentRunnersService>();
		container.RegisterSingleton<OrleansRunnersService>();
		container.RegisterSingleton<IRunnersService>(ctx =>
		{
			// Chooses the runner from the start flags. WorkerProcess on Windows maps to
			// RunnersService and WorkerThread to PersistentRunnersService. Anything else,
			// including WorkerProcess on another operating system, maps to OrleansRunnersService.
			// Only the chosen service is resolved; all three concrete types are registered so that
			// ctx.Resolve can build whichever one is picked.
			IRunnersService baseService = ctx.Resolve<ICompareRunnerStartFlagsProvider>().RunnerType switch
			{
				TaskRunnerType.WorkerProcess when OperatingSystem.IsWindows() => ctx.Resolve<RunnersService>(),
				TaskRunnerType.WorkerThread => ctx.Resolve<PersistentRunnersService>(),
				_ => ctx.Resolve<OrleansRunnersService>()
			};

			// Every choice is wrapped in LoggingRunnersService, so consumers of IRunnersService
			// never receive the concrete runner directly. Code that needs the unwrapped runner
			// must resolve its concrete type.
			return new LoggingRunnersService(baseService);
		});

		container.RegisterSingleton<FileDialogService>();

		// One Autofac registration exposes the registry both as itself and as IShellLocator with
		// SingleInstance. Both service types therefore resolve to the same object and share its
		// state.
		container.Builder.RegisterType<ShellWindowRegistry>().AsSelf().As<IShellLocator>().SingleInstance();
		container.RegisterSingleton<ITabWindowFactory, CompareTabWindowFactory>();
		// Registered under every interface ShellRecentlyClosedTabs implements, rather than under a
		// single named service type.
		container.RegisterSingletonAsImplementedInterfaces<ShellRecentlyClosedTabs>();
		// ShellTabRestorer is InstancePerDependency, so each resolve creates a new restorer.
		container.Builder.RegisterType<ShellTabRestorer>().InstancePerDependency().AsSelf();
		container.RegisterSingleton<ShellLauncher>();
		// The content store is produced by the static ShellContentStore.Create passed as a factory
		// delegate, instead of by the container choosing a constructor.
		container.RegisterSingleton<ElraVan.Hosting.Avalonia.NativeContentStore>(Shell.ShellContentStore.Create);
		container.RegisterSingleton<IShellManager, ShellManager>();
		container.RegisterSingleton<IApplicationExit, ApplicationExit>();
		// Both constructors are internal, so the container is given a lambda: the registry gets the
		// system clock (registered by LicenseActivationModule) and the factory prewarms hosts through
		// WebFramePreWarmer.Begin, whose signature is the factory's PreWarmStart delegate.
		container.RegisterSingleton(ctx => new KeyboardCommandRegistry(ctx.Resolve<TimeProvider>()));
		// The factory receives the registry from the KeyboardCommandRegistry registration above,
		// not a separately constructed one.
		container.RegisterSingleton(ctx => new WebFrameHostFactory(ctx.Resolve<KeyboardCommandRegistry>(), WebFramePreWarmer.Begin));
		container.RegisterSingleton<WpfTabContentFactory>();
		container.RegisterSingleton<IWebFrameManager, WebFrameManager>();
		container.RegisterSingleton<WebFramePreWarmRegistry>();

		// One set builder per lifetime scope, so temp files collected in one scope are not mixed
		// with those of another.
		// Two builders share the name: CompareSelector's (export preparation, SBS artifacts) and ComparisonPostProcessors' (side-by-side post-processor).
		container.RegisterPerLifetime<CompareSelector.CompareWindowTempFilesSetBuilder>();
		container.RegisterPerLifetime<ComparisonPostProcessors.CompareWindowTempFilesSetBuilder>();

		container.RegisterSingleton<IFileManagerFileProvider, Dms.SharePoint.FileManager.SharePointFileProvider>();
		container.RegisterSingleton<IFileManagerWindowLauncher, FileManagerWindowLauncher>();

		// Registers a ready-made Func<WebFrameHost>. The host factory is resolved once, when this
		// delegate is built. Each call of the returned delegate then creates a new
		// ComparisonViewer host through that factory, with the fixed second and third arguments
		// null and true.
		container.RegisterSingleton(ctx =>
		{
			var webFrameHostFactory = ctx.Resolve<WebFrameHostFactory>();
			return new Func<WebFrameHost>(() => webFrameHostFactory.Create(EBundledApplicationName.ComparisonViewer, null, true));
		});

		container.RegisterSingleton<IDispatcherWrapper, DispatcherWrapper>();
		container.RegisterSingleton<GlobalCefSetup>();

		container.RegisterSingleton(ctx => new BundleSchemeHandlerFactory(BundleResources.Default));

		container.RegisterSingleton<IPrintService, PrintService>();

		// GetActivatedProductKeyFunc reads SensitiveConfigurationRegistry each time it is invoked
		// rather than capturing a value at startup. A key activated later is therefore seen by the
		// same reader instance.
		var productKeyReaderConfig = new ProductKeyReaderConfig
		{
			GetActivatedProductKeyFunc = () => SensitiveConfigurationRegistry.ActivatedProductKey.Value,
			PolicyNamespace = "Compare",
		};
		// The reader is constructed during Register, before the container is built, and registered
		// as a fixed single instance. It takes nothing from the container, only the config object
		// above.
		container.Builder.RegisterInstance(new ProductKeyReader(productKeyReaderConfig)).As<IProductKeyReader>().SingleInstance();

		// These three are registered AsSelf only, so they are resolved by concrete type, each as a
		// single shared instance.
		container.Builder.RegisterType<StartupLicenseCheck>().AsSelf().SingleInstance();
		container.Builder.RegisterType<UserActionLicenseCheck>().AsSelf().SingleInstance();
		container.Builder.RegisterType<ActivationCompletion>().AsSelf().SingleInstance();

		container.RegisterSingleton<IIdealDataService, IdealDataService>();

#pragma warning disable IOC001 // Should be only used for temporary instances that are stored somewhere eventually
		// JobTracker, ExportOptionsBuilder and BackgroundChangesReportProvider form a cycle: the
		// tracker needs IExportOptionsBuilder, which needs the changes report provider, which
		// needs the tracker. The provider takes Func<JobTracker>, Autofac's deferred factory, so
		// the tracker is resolved only when the provider invokes it. Taking JobTracker directly
		// would make Autofac fail with a circular dependency error.
		container.RegisterSingleton(ctx =>
			new JobTracker(
				ctx.Resolve<IExportOptionsBuilder>(),
				ctx.Resolve<IIdealDataService>()));

		container.RegisterSingleton(ctx =>
			new BackgroundChangesReportProvider(
				ctx.Resolve<Func<JobTracker>>(),
				ctx.Resolve<ITempFileFactory>(),
				ctx.Resolve<IRunnersService>()));

		// ExportOptionsBuilder receives the changes report provider directly. The cycle is broken
		// only at the provider's Func<JobTracker>, so that parameter must stay a Func.
		container.RegisterSingleton<IExportOptionsBuilder>(ctx =>
			new ExportOptionsBuilder(
				ctx.Resolve<BackgroundChangesReportProvider>(),
				ctx.Resolve<IDesktopSettingsProvider>()));

		container.RegisterSingleton<ComparisonLauncherParamsBuilder>();

		// Both content builders also take Func<JobTracker> together with IIdealDataService, so the
		// tracker is resolved when a builder first invokes the delegate, not when the builder is
		// constructed.
		container.RegisterSingleton<IChangesReportContentBuilder>(ctx =>
			new JobOrChangeListChangesReportContentBuilder(
				ctx.Resolve<Func<JobTracker>>(),
				ctx.Resolve<IIdealDataService>()));

		container.RegisterSingleton<IAiRedlineContentBuilder>(
			ctx => new JobOrChangeListAiRedlineContentBuilder(
				ctx.Resolve<Func<JobTracker>>(),
				ctx.Resolve<IIdealDataService>()));

		// Two implementations are registered under one interface. A consumer taking
		// IEnumerable<IComparisonEnhancementService> receives both.
		container.RegisterSingleton<IComparisonEnhancementService, DocxRedlineEnhancementService>();
		container.RegisterSingleton<IComparisonEnhancementService, PptxRedlineEnhancementService>();

		container.RegisterSingleton<ArtifactCoordinatorService>();

		container.RegisterSingleton<JobExportService>();

		container.RegisterSingletonAsImplementedInterfaces<ExportOutputGenerator>();
		container.RegisterSingleton<ExportFileFinalizer>();
		container.RegisterSingleton<FileGenerationService>();
		// Eight IFileGenerator implementations are registered per lifetime. Each lifetime scope
		// gets its own set of generators, like the temp file set builders and the ITempFileFactory
		// registered for each scope.
		container.RegisterPerLifetime<IFileGenerator, HighlightPdfGenerator>();
		container.RegisterPerLifetime<IFileGenerator, SideBySidePdfGenerator>();
		container.RegisterPerLifetime<IFileGenerator, SinglePageSideBySideGenerator>();
		container.RegisterPerLifetime<IFileGenerator, InputFileExportGenerator>();
		container.RegisterPerLifetime<IFileGenerator, RedlineExportGenerator>();
		container.RegisterPerLifetime<IFileGenerator, ChangesReportGenerator>();
		container.RegisterPerLifetime<IFileGenerator, DeparturesTableGenerator>();
		container.RegisterPerLifetime<IFileGenerator, AiReadyRedlineGenerator>();

		container.RegisterSingleton<BackgroundExportCompositionStep>();
		container.RegisterSingleton<IExportCompositionStepSelector, BackgroundExportCompositionStepSelector>();

		container.RegisterSingleton<JobViewerService>();

		// Builder registrations with no lifetime call default to InstancePerDependency, so each
		// resolve builds a fresh Factory. The runners service and temp file factory are resolved
		// once, when that Factory is built, and captured by the lambda, so every task it creates
		// shares them. Because ITempFileFactory is per lifetime, these tasks use the temp file
		// factory of the scope that resolved the Factory.
		container.Builder.Register(ctx =>
		{
			var runnersService = ctx.Resolve<IRunnersService>();
			var tempFileFactory = ctx.Resolve<ITempFileFactory>();
			return new DocxViewerPdfTask.Factory(
				(context, token) =>
				{
					return new DocxViewerPdfTask(
						context,
						token,
						runnersService,
						tempFileFactory
					);
				});
		});

		// Same pattern without a temp file factory: only the runners service is captured, once per
		// resolved Factory, and passed to every DocxRedlineFromBaseTask it creates.
		container.Builder.Register(ctx =>
		{
			var runnersService = ctx.Resolve<IRunnersService>();
			return new DocxRedlineFromBaseTask.Factory(
				(context, token) =>
				{
					return new DocxRedlineFromBaseTask(
						context,
						token,
						runnersService);
				});
		});

		container.Builder.Register(ctx =>
		{
			var runnersService = ctx.Resolve<IRunnersService>();
			var tempFileFactory = ctx.Resolve<ITempFileFactory>();
			return new DocxRedlinePdfTask.Factory(
				(context, token) =>
				{
					return new DocxRedlinePdfTask(
						context,
						token,
						runnersService,
						tempFileFactory);
				});
		});

		// The filter-pages task also captures IDesktopSettingsProvider. The provider object is
		// captured, not a copy of its values, so a task reads whatever the settings hold when it
		// queries them.
		container.Builder.Register(ctx =>
		{
			var runnersService = ctx.Resolve<IRunnersService>();
			var tempFileFactory = ctx.Resolve<ITempFileFactory>();
			var settingsProvider = ctx.Resolve<IDesktopSettingsProvider>();
			return new DocxRedlinePdfFilterPagesTask.Factory(
				(context, token) =>
				{
					return new DocxRedlinePdfFilterPagesTask(
						context,
						token,
						runnersService,
						tempFileFactory,
						settingsProvider);
				});
		});

		// Like DocxRedlineFromBaseTask, the PPTX viewer task captures only the runners service,
		// resolved once per Factory.
		container.Builder.Register(ctx =>
		{
			var runnersService = ctx.Resolve<IRunnersService>();
			return new PptxViewerPdfTask.Factory(
				(context, token) =>
				{
					return new PptxViewerPdfTask(
						context,
						token,
						runnersService);
				});
		});
#pragma warning restore IOC001

		container.RegisterSingleton<JobOperationsService>();
		// Server and clients (Bootstrapper, 040's controllers) share one pipe config, so the token the
		// server sends first is the one the clients check.
		container.Builder.RegisterInstance(NamedPipeServerConstants.Instance).As<INamedPipeConfig>();
		container.RegisterSingleton<NamedPipeServer>();
		container.RegisterSingleton<NamedPipeClient>();
		container.RegisterSingleton<IIpcMessageHandler, IpcMessageRouter>();

		container.RegisterSingleton<IpcServerManager>();
		container.RegisterSingleton<ICompareEmailsService, CompareEmailsService>();
		container.RegisterSingleton<SummaryPageGenerator>();
		container.RegisterSingleton<ExportAdditionalPagesComposer>();
		container.RegisterSingleton<ViewerFailureObserver>();
		container.RegisterSingleton<OoxmlMetadataProvider>();
		// The metadata provider is the OOXML provider wrapped by
		// BackgroundDocumentMetadataProvider. VersionOrderingMatcher below receives this wrapped
		// form through IDocumentMetadataProvider.
		container.RegisterSingleton<IDocumentMetadataProvider>(ctx => new BackgroundDocumentMetadataProvider(ctx.Resolve<OoxmlMetadataProvider>()));
		// The enabled flag is passed as a lambda over the settings provider, so switching
		// automatic version ordering on or off takes effect without rebuilding the matcher.
		container.RegisterSingleton<IVersionOrdering>(ctx =>
		{
			var settingsProvider = ctx.Resolve<IDesktopSettingsProvider>();
			return new VersionOrderingMatcher(
				() => settingsProvider.AutomaticVersionOrderingEnabled,
				ctx.Resolve<IDocumentMetadataProvider>());
		});
		container.RegisterSingleton<Lornetec.CompareTool.SettingsUi.SettingsState>();
		container.RegisterSingleton<Lornetec.CompareTool.Notifications.NotificationState>();
		container.RegisterSingleton<ISystemInfoProvider, SystemInfoProvider>();
		container.RegisterSingleton<IOnboardingDialogService, OnboardingDialogService>();
		container.RegisterTransient<OnboardingWizardWindowViewModel>();
		container.RegisterTransient<ActivationInitialStepView>();
		container.RegisterTransient<ActivationTrialStepView>();
		container.RegisterTransient<ActivationSummaryStepView>();
		container.RegisterTransient<ActivationPurchaseStepView>();
		container.RegisterTransient<ActivationInitialStepViewModel>();
		container.RegisterTransient<ActivationTrialStepViewModel>();
		container.RegisterTransient<SummaryStepViewModel>();
		container.RegisterTransient<PurchaseStepViewModel>();
		container.RegisterTransient<OfficeAddInStepView>();
		container.RegisterTransient<OfficeAddInStepViewModel>();
		container.RegisterTransient<UserStatisticsStepView>();
		container.RegisterTransient<UserStatisticsStepViewModel>();
		container.RegisterTransient<UserStatisticsControlViewModel>();
		container.RegisterTransient<SystemVerificationStep>();
		container.RegisterTransient<SystemVerificationStepViewModel>();
		container.RegisterSingleton<ISettingsFacade, SettingsFacade>();
		container.RegisterSingleton<IMainUiLauncher, MainUiLauncher>();
		container.RegisterSingleton<IFileAccessWrapper, FileAccessWrapper>();
		container.RegisterSingleton<NotifyIconViewModel>();
		container.RegisterSingleton<TaskBarIconProvider>();
		container.RegisterSingleton<NotificationControlViewModel>();
		container.RegisterSingleton<CompareToolInitializer>();
		container.RegisterSingleton<AppFirstRunService>();
		container.RegisterSingleton<LornetecProjectFileLauncher>();
		container.RegisterSingleton<AppInsightsSender>();
		container.RegisterSingleton<AppInsightsSystemInfoProvider>();
		container.RegisterSingleton<INotificationManager, NotificationManager>();
		container.RegisterSingleton<IViewerDefaultStateProvider, ViewerDefaultStateProvider>();
		container.RegisterSingleton<IUserFeatureSettings, RegistryUserFeatureSettings>();
		// InstancePerDependency means every resolve runs IOfflineLicenseValidator.Validate again.
		// This includes each call of an injected Func<LicensedFeatures>. The result is combined
		// with the user feature settings and the Office installation finder, so it reflects the
		// license at that moment. The service type is LicensedFeatures itself, the return type of
		// the lambda.
		container.Builder.Register(ctx =>
				LicensedFeatures.From(
					ctx.Resolve<IOfflineLicenseValidator>().Validate(),
					ctx.Resolve<IUserFeatureSettings>(),
					ctx.Resolve<IOfficeInstallationFinder>()))
			.InstancePerDependency();
		container.RegisterSingleton<EmailExportsDialogService>();
		container.RegisterSingleton<BulkExportOutputDialogService>();
		container.RegisterSingleton<AllTabsExportService>();
		container.RegisterSingleton<ILicenseActivationSettings, CompareLicenseActivationSettings>();
		container.RegisterSingleton<IImanageAuthBrowser, ImanageAuthBrowser>();
		container.RegisterSingleton<IImanageSystemBrowserConfirmer, WpfImanageSystemBrowserConfirmer>();
		container.RegisterSingleton<IImanageLoginUiPump, DispatcherImanageLoginUiPump>();
		container.RegisterSingleton<IImanageOAuthPolicy, CompareImanageOAuthPolicy>();
		container.RegisterSingleton<IImanageTokenStorePathProvider, CompareImanageTokenStorePathProvider>();
		// A parameterless factory. The four dialog captions are read from Culture.Shared when the
		// instance is created, in whatever UI culture is current at that moment.
		container.RegisterSingleton(() => new ImanageDialogStrings(
			Culture.Shared.Imanage_Dialog_SaveDocument,
			Culture.Shared.Imanage_Dialog_SelectDocumentForNewVersion,
			Culture.Shared.Imanage_Dialog_SaveNewVersion,
			Culture.Shared.Imanage_Dialog_SelectFolder));
		container.RegisterSingleton<IImanageDialogTools, CefImanageDialogTools>();

		container.RegisterSingleton<IImanageConfigurationRegistry, LiveImanageConfigurationRegistry>();
		container.RegisterSingleton<IImanageConfig, ImanageConfig>();
		container.RegisterSingleton<DefaultImanageConfig>();
		container.RegisterSingleton<Dms.Imanage.Config.IImanageEndpointProvider, DefaultImanageEndpointProvider>();
		container.RegisterSingleton<IImanageEndpointStore, RegistryImanageEndpointStore>();
		container.RegisterSingleton<IImanageService, ImanageServiceWrapper>();
		container.RegisterSingleton<IImanageUserSettings, ImanageUserSettings>();
		container.RegisterSingleton<IPipeNameProvider, EnvironmentPipeNameProvider>();
		container.RegisterSingleton<AspNetCoreHost>();
		container.RegisterSingleton<HttpListenerConfig>();
		container.RegisterSingleton<RedlineInEmailLicenseService>();
		container.RegisterSingleton<RedlineInEmailLicenseRenewal>();
		container.RegisterSingleton<RenvobexService>();
        container.RegisterSingleton<IWindowConfigurationProvider, WindowConfigurationProvider>();
		container.RegisterSingleton<RedlineProfileRepository>();
		container.RegisterSingleton<LegacyProfileProvider>();

		container.RegisterSingleton<IRedlineProfilesService, RedlineProfilesService>();

		container.RegisterSingleton<RedlineProfileExportImportService>();
		container.RegisterSingleton<VstoAddInService>();
		container.RegisterSingleton<KnowledgeBaseService>();
		container.RegisterSingleton<ChannelVersionsProbe>();
        container.RegisterSingleton<UpdateStatusHolder>();
        container.RegisterSingleton<IOfficeInstallationFinder, OfficeInstallationFinder>();
        container.RegisterSingleton<LogsExporter>();
        container.RegisterSingleton<SettingsSerializer>();
        container.RegisterSingleton<SqliteDbFacade>();
        container.RegisterSingleton<RecentFilesLocalStorage>();
		container.RegisterSingleton<IRecentDocumentsService, RecentDocumentsService>();
		container.RegisterTransient<SelectFromMultipleFilesViewModel>();
		container.RegisterTransient<MultipleFilesInputDialogService>();
		container.RegisterTransient<VersionPickerCoordinator>();
		container.RegisterSingleton<IExtensionProvider, DesktopFileTypesTools>();
		container.RegisterSingleton<InputFileLoaderService>();
		// The wrapper's constructor is internal, so the container cannot pick it by itself.
		container.RegisterSingleton(ctx => new InputFileLoaderServiceWrapper(
			ctx.Resolve<InputFileLoaderService>(),
			ctx.Resolve<Func<LicensedFeatures>>()));

		// Register loaders for each DMS type
		container.RegisterSingleton<IInputFileLoader<LocalInputFile>, LocalInputFileLoader>();
		// Each loader is keyed by the closed generic interface for its descriptor type, so asking
		// for IInputFileLoader of a given descriptor yields the loader registered for it. OneDrive
		// and SharePoint local descriptors have loaders here but no selectors below.
		container.RegisterSingleton<IInputFileLoader<WorldoxFileDescriptor>, WorldoxInputFileLoader>();
		container.RegisterSingleton<IInputFileLoader<ImanageFileDescriptor>, ImanageInputFileLoader>();
		container.RegisterSingleton<IInputFileLoader<NetDocsFileDescriptor>, NetDocsInputFileLoader>();
		container.RegisterSingleton<IInputFileLoader<Dms.Local.OneDriveFileDescriptor>, OneDriveInputFileLoader>();
		container.RegisterSingleton<IInputFileLoader<SharePointFileDescriptor>, SharePointInputFileLoader>();
		container.RegisterSingleton<IInputFileLoader<Dms.SharePoint.Adapters.SharePointLocalFileDescriptor>, SharePointLocalInputFileLoader>();
		container.RegisterSingleton<IInputFileLoader<RenvobexFileDescriptor>, RenvobexInputFileLoader>();
		container.RegisterSingleton<IInputFileLoader<QuaritraFileDescriptor>, QuaritraInputFileLoader>();

		container.RegisterSingleton<InputFilesSelectorService>();

		// Selectors cover seven descriptor types: local, Worldox, Imanage, NetDocs, SharePoint,
		// Renvobex and Quaritra.
		container.RegisterSingleton<IInputFileSelector<LocalInputFile>, LocalInputFileSelector>();
		container.RegisterSingleton<IInputFileSelector<WorldoxFileDescriptor>, WorldoxInputFileSelector>();
		container.RegisterSingleton<IInputFileSelector<ImanageFileDescriptor>, ImanageInputFileSelector>();
		container.RegisterSingleton<IInputFileSelector<NetDocsFileDescriptor>, NetDocsInputFileSelector>();
		container.RegisterSingleton<IInputFileSelector<SharePointFileDescriptor>, SharePointInputFileSelector>();
		container.RegisterSingleton<IInputFileSelector<RenvobexFileDescriptor>, RenvobexInputFileSelector>();
		container.RegisterSingleton<IInputFileSelector<QuaritraFileDescriptor>, QuaritraInputFileSelector>();
		// The client receives ResolveDefaultQuaritraTenantUrl as a delegate, not a URL string, so
		// no tenant URL is fixed when this registration is made.
		container.RegisterSingleton<IQuaritraDialogClient>(() => new CefQuaritraDialogClient(ResolveDefaultQuaritraTenantUrl));

		// Version providers are registered only for Imanage, SharePoint, NetDocs and Renvobex
		// descriptors. Other descriptor types have no provider here.
		container.RegisterSingleton<InputFileVersionsService>();
		container.RegisterSingleton<IDmsInputFileVersionsProvider<ImanageFileDescriptor>, ImanageFileVersionsProvider>();
		container.RegisterSingleton<IDmsInputFileVersionsProvider<SharePointFileDescriptor>, SharePointFileVersionsProvider>();
		container.RegisterSingleton<IDmsInputFileVersionsProvider<NetDocsFileDescriptor>, NetDocsFileVersionsProvider>();
		container.RegisterSingleton<IDmsInputFileVersionsProvider<RenvobexFileDescriptor>, RenvobexFileVersionsProvider>();

		container.RegisterSingleton<DragAndDropInputFileFactory>();
		// Ten drag-and-drop providers share IDragAndDropProvider. Autofac yields an IEnumerable of
		// them in registration order, so moving a line changes the order consumers see.
		container.RegisterSingleton<IDragAndDropProvider, FileExplorerDragAndDropProvider>();
		container.RegisterSingleton<IDragAndDropProvider, ClassicOutlookDragAndDropProvider>();
		container.RegisterSingleton<IDragAndDropProvider, ModernOutlookDragAndDropProvider>();
		container.RegisterSingleton<IDragAndDropProvider, BrowserDragAndDropProvider>();
		container.RegisterSingleton<IDragAndDropProvider, Dms.Windows.Imanage.CloudImanageDragAndDropProvider>();
		container.RegisterSingleton<IDragAndDropProvider, Dms.Windows.Imanage.LegacyImanageDragAndDropProvider>();
		container.RegisterSingleton<IDragAndDropProvider, Dms.Windows.SharePoint.SharePointDragAndDropProvider>();
		container.RegisterSingleton<IDragAndDropProvider, RenvobexDragAndDropProvider>();
		container.RegisterSingleton<IDragAndDropProvider, ResourceIdentifierDragAndDropProvider>();
		container.RegisterSingleton<IDragAndDropProvider, TextDroppedDragAndDropProvider>();

		container.RegisterSingleton<IInputResourceIdentifierResolverService, InputResourceIdentifierResolverService>();
		container.RegisterSingleton<RenvobexOneDriveInputFileRemap>();
		// Resolvers share IInputResourceIdentifierResolver in the same way: thirteen in all,
		// counting the Quaritra SharePoint URL resolver built by lambda below.
		container.RegisterSingleton<IInputResourceIdentifierResolver, LocalInputResourceIdentifierResolver>();
		container.RegisterSingleton<IInputResourceIdentifierResolver, Dms.NetDocuments.Adapters.NetDocsInputFileResolver>();
		container.RegisterSingleton<IInputResourceIdentifierResolver, Dms.NetDocuments.Adapters.NetDocsEchoInputFileResolver>();
		container.RegisterSingleton<IInputResourceIdentifierResolver, ImanageInputResourceIdentifierResolver>();
		container.RegisterSingleton<IInputResourceIdentifierResolver, ImanageLocalFileResolver>();
		container.RegisterSingleton<IInputResourceIdentifierResolver, ImanageCoAuthorInputFileResolver>();
		container.RegisterSingleton<IInputResourceIdentifierResolver, ImanageDriveFileResolver>();
		container.RegisterSingleton<IInputResourceIdentifierResolver, OneDriveUrlResolver>();
		container.RegisterSingleton<IInputResourceIdentifierResolver, SharePointInputResourceIdentifierResolver>();
		container.RegisterSingleton<IInputResourceIdentifierResolver, SharePointUrlResolver>();
		container.RegisterSingleton<IInputResourceIdentifierResolver, Dms.Renvobex.RenvobexInputResourceIdentifierResolver>();
		// A parameterless lambda gives the resolver a delegate that reads QuaritraTenantsJson on
		// each call, plus a fixed true argument. Changes to the tenant JSON are read when the
		// delegate runs, not at registration.
		container.RegisterSingleton<IInputResourceIdentifierResolver, QuaritraInputResourceIdentifierResolver>(() =>
			new QuaritraInputResourceIdentifierResolver(
				() => FeatureConfigurationRegistry.QuaritraTenantsJson.Value, true));

		// The license check is made through a Func on each use, so this resolver responds to
		// Quaritra being enabled or disabled without being rebuilt.
		container.RegisterSingleton<IInputResourceIdentifierResolver>(ctx =>
		{
			// The Func is resolved once. Each call of it yields a new LicensedFeatures under the
			// per-dependency registration above, and so validates the license again.
			var licensedFeatures = ctx.Resolve<Func<LicensedFeatures>>();
			return new QuaritraSharePointUrlResolver(
				() => FeatureConfigurationRegistry.QuaritraTenantsJson.Value,
				ctx.Resolve<IQuaritraTokenCache>(),
				ctx.Resolve<IQuaritraRestClient>(),
				() => licensedFeatures().IsFileSourceEnabled(Dms.FileSource.Quaritra));
		});

		container.RegisterSingleton<IVersionedInputHandler, VersionComparisonService>();

		container.RegisterSingleton<INetDocsConfig>(() =>
		{
			// NetDocs settings are looked up by key in the appSettings section through
			// ConfigurationManager, which returns null for a key that is absent.
			return new Lornetec.Dms.NetDocuments.NetDocsConfig(
				key => System.Configuration.ConfigurationManager.AppSettings[key]);
		});

		container.RegisterSingleton<INetDocsSession, NetDocsSessionWrapper>();
		container.RegisterSingleton<OutputExporterResultHandler>();
		container.RegisterSingleton<TempFileRegistry>();
		// All output exporters are registered under IOutputExporter, eighteen in all, including
		// the Quaritra exporter built with its non-public constructor.
		container.RegisterSingleton<IOutputExporter, OpenOutputExporter>();
		container.RegisterSingleton<IOutputExporter, ImanageOutputExporter>();
		container.RegisterSingleton<IOutputExporter, ImanageOutputWithRelatedExporter>();
		container.RegisterSingleton<IOutputExporter, ImanageVersionOutputExporter>();
		container.RegisterSingleton<IOutputExporter, NetDocumentsOutputExporter>();
		container.RegisterSingleton<IOutputExporter, NetDocumentsAttachmentsOutputExporter>();
		container.RegisterSingleton<IOutputExporter, NetDocumentsAttachmentsToOlderOutputExporter>();
		container.RegisterSingleton<IOutputExporter, NetDocumentsAttachmentsToNewerOutputExporter>();
		container.RegisterSingleton<IOutputExporter, SharePointOutputExporter>();
		container.RegisterSingleton<IOutputExporter, PrintOutputExporter>();
		container.RegisterSingleton<IOutputExporter, ClipboardOutputExporter>();
		container.RegisterSingleton<IOutputExporter, OutlookOutputExporter>();
		container.RegisterSingleton<IOutputExporter, TempFileOutputExporter>();
		container.RegisterSingleton<IOutputExporter, RenvobexOutputExporter>();
		// As in 079: the constructor is internal (032), so the non-public one is used and the
		// optional clock left null (it then falls back to UtcNow).
		container.Builder.RegisterType<Dms.Quaritra.QuaritraOutputExporter>().FindConstructorsWith(t => t.GetConstructors(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
			.WithParameter(TypedParameter.From<Func<DateTimeOffset>>(null))
			.As<IOutputExporter>()
			.SingleInstance();
		container.RegisterSingleton<IOutputExporter, SaveOutputExporter>();
		container.RegisterSingleton<IOutputExporter, OneClickSaveOutputExporter>();
		container.RegisterSingleton<IOutputExporter, WorldoxOutputExporter>();
		container.RegisterSingleton<IInitialNavigationPathResolver, InitialNavigationPathResolver>();
		container.RegisterTransient<ILocalFileSaver, LocalFileSaver>();
		container.RegisterSingleton<IPreviousWindowsLocationProvider, PreviousWindowsLocationProvider>();
		container.RegisterSingleton<IFolderPickerDialogService, FolderPickerDialogService>();
		container.RegisterSingleton<ISaveFileDialogService, SaveFileDialogService>();
		container.RegisterSingleton<CompareSelector.DirectExportDialog.DirectExportQuickAction>();
		// Each lifetime scope gets its own temp file factory from TempFileFactory.ForSession.
		// Services resolved within one scope share it, separate from every other scope.
		container.RegisterPerLifetime<ITempFileFactory>(() =>
		{
			var directory = TempFileFactory.ForSession();
			return directory;
		});
		container.RegisterSingleton<ClipboardService>();

		container.RegisterSingleton<ChangedPagesInfoDialog>();
		// Post-processors are keyed by the closed IPostProcessor of each comparison result type
		// and registered per lifetime scope.
		container.RegisterPerLifetime<IPostProcessor<DocxRedlineComparisonResult>, DocxRedlinePostProcessor>();
		container.RegisterPerLifetime<IPostProcessor<XlsxRedlineComparisonResult>, XlsxRedlinePostProcessor>();
		container.RegisterPerLifetime<IPostProcessor<SideBySidePdfComparisonResult>, SideBySidePdfPostProcessor>();
		container.RegisterPerLifetime<RedlineSideBySideViewerFiles>();
		container.RegisterPerLifetime<IPostProcessor<PptxRedlineComparisonResult>, PptxRedlinePostProcessor>();
		// Seven result types map to DirectExportPostProcessor, each through its own registration.
		container.RegisterPerLifetime<IPostProcessor<DocxRedlineExportComparisonResult>, DirectExportPostProcessor>();
		container.RegisterPerLifetime<IPostProcessor<DocxRevisionComparisonResult>, DirectExportPostProcessor>();
		container.RegisterPerLifetime<IPostProcessor<DocxTextOnlyComparisonResult>, DirectExportPostProcessor>();
		container.RegisterPerLifetime<IPostProcessor<PptxRedlineExportComparisonResult>, DirectExportPostProcessor>();
		container.RegisterPerLifetime<IPostProcessor<XlsxRedlineExportComparisonResult>, DirectExportPostProcessor>();
		container.RegisterPerLifetime<IPostProcessor<DocxDeparturesTableComparisonResult>, DirectExportPostProcessor>();
		container.RegisterPerLifetime<IPostProcessor<DocxRedlineChangedPagesComparisonResult>, DirectExportPostProcessor>();
		container.RegisterSingleton<BackgroundComparisonService>();
		container.RegisterSingleton<EmptyMessageHandler>();
		container.RegisterSingleton<LornetecProjectFileHandler>();
		container.RegisterSingleton<DelimitedArgumentsHandler>();
		container.RegisterSingleton<LegacyAddInHandler>();
		container.RegisterSingleton<VstoSingleFileHandler>();
		container.RegisterSingleton<VstoTwoFilesHandler>();
		container.RegisterSingleton<CompareVersionsHandler>();
		container.RegisterSingleton<ComparisonManyFilesHandler>();
		container.RegisterSingleton<PreLaunchExtractionService>();
		container.RegisterSingleton<ComparisonPairHandler>();
		container.RegisterSingleton<OneClickManyHandler>();
		container.RegisterSingleton<OneClickPairHandler>();
		// The downloader follows redirects itself (checking each hop against the allowed hosts), so
		// its handler must not follow them automatically.
		container.RegisterSingleton(ctx => new RevisionDownloader(ctx.Resolve<ITempFileFactory>(),
			new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false }));
		container.RegisterSingleton<OpenRedlineHandler>();
		container.RegisterSingleton<HtmlCompareHandler>();
		container.RegisterSingleton<HtmlCompareSelectionHandler>();
		container.RegisterSingleton<HtmlAnnotateRevisionsHandler>();
		container.RegisterSingleton<HtmlSerializeEditorRedlineHandler>();
		container.RegisterSingleton<HtmlPrepareEditorRedlineHandler>();
		container.RegisterSingleton<HtmlAcceptRevisionHandler>();
		container.RegisterSingleton<HtmlRejectRevisionHandler>();
		container.RegisterSingleton<HtmlAcceptAllHandler>();
		container.RegisterSingleton<HtmlRejectAllHandler>();
		container.RegisterSingleton<HtmlClearAnnotationsHandler>();
		container.RegisterSingleton<HtmlObfuscateEmailsHandler>();
		container.RegisterSingleton<HtmlCopyToClipboardHandler>();
		container.RegisterSingleton<DmsQueryHandler>();
		container.RegisterSingleton<DmsBatchQueryHandler>();
		container.RegisterSingleton<RecentFilesHandler>();
		container.RegisterSingleton<OpenOfficeDocumentsProbe>();
		container.RegisterSingleton<OpenOfficeDocumentsHandler>();
		container.RegisterSingleton<DesktopInfoHandler>();
		container.RegisterSingleton<ProfilesHandler>();
		container.RegisterSingleton<DocumentVersionsHandler>();
		container.RegisterSingleton<RedlineInEmailLicenseHandler>();
		container.RegisterSingleton<PickFromDmsHandler>();
		container.RegisterSingleton<SettingQueryHandler>();
		container.RegisterSingleton<TempFileQueryHandler>();
		container.RegisterSingleton<IFilePersistenceDetectionService, FilePersistenceDetectionService>();
		container.RegisterSingleton<JobStatusHandler>();
		container.RegisterSingleton<JobCancelHandler>();
		container.RegisterSingleton<JobExportOptionsHandler>();
		container.RegisterSingleton<JobMultiExportExecutionHandler>();
		container.RegisterSingleton<JobViewerHandler>();
		container.RegisterSingleton<JobChangesDataHandler>();
        // Velopack's logging interface is routed to the log4net wrapper. The locator below is
        // built with that logger.
        container.RegisterSingleton<global::Velopack.Logging.IVelopackLogger, Log4NetLoggerWrapper>();
        // WindowsVelopackLocator is constructed by hand, with null as its first argument and the
        // registered IVelopackLogger as its second.
        container.RegisterSingleton<global::Velopack.Locators.IVelopackLocator>(ctx => new global::Velopack.Locators.WindowsVelopackLocator(null, ctx.Resolve<global::Velopack.Logging.IVelopackLogger>()));
        container.RegisterSingleton<IChannelManager, ChannelManager>();
	}

	/// <summary>
	/// Reads QuaritraTenantsJson on every call, so the result follows the current value. When
	/// ResolveDefaultUrl returns null, callers receive an empty string instead.
	/// </summary>
	private static string ResolveDefaultQuaritraTenantUrl()
	{
		return QuaritraTenants.ResolveDefaultUrl(FeatureConfigurationRegistry.QuaritraTenantsJson.Value) ?? string.Empty;
	}
}
