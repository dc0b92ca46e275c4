/*
 * Registers the services of one comparison window as singletons in that window's container. These
 * are the captured window context and result, the result's Ctx, and the export, print, save and
 * viewer view models. They also include the export composition steps with a viewer-specific
 * selector, report content builders, a viewer request client and a session temp-file factory. The
 * interface-to-class pairs decide which implementation each consumer inside this window receives.
 */
using Autofac;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonDisplay.SaveFileFromViewerDialog;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.CompareTool.Exporters.Composition;
using Lornetec.CompareTool.Exporters.Configuration;
using Lornetec.CompareTool.Exporters.Finalization;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.CompareTool.DotLornetec;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Shell.Content;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Ioc;

public class ComparisonWindowModule(ComparisonWindowContext windowContext, IComparisonResult comparisonResult) : BaseIocModule
{
	private readonly ComparisonWindowContext windowContext = windowContext;
	private readonly IComparisonResult comparisonResult = comparisonResult;

	public override void Register(IocContainer container)
	{
		container.RegisterSingleton(() => windowContext);
		container.RegisterSingleton(() => comparisonResult);
		// The lambda reads Ctx when it is first resolved, not when the module registers.
		container.RegisterSingleton(() => comparisonResult.Ctx);
		container.RegisterSingleton<ExportsViewModel>();
		container.RegisterSingleton<PrintViewModel>();
		container.RegisterSingleton<SaveFileFromViewerDialogService>();
		container.RegisterSingleton<SaveFileFromViewerViewModel>();
		container.RegisterSingleton<SaveSideToPdfOperation>();
		container.RegisterSingleton<LornetecProjectFileSerializer>();
		container.RegisterSingleton<ComparisonTabContent>();
		container.RegisterSingleton<CompareWindowViewModel>();
		container.RegisterSingleton<ExportFileFinalizer>();
		// Registered under its implemented interfaces, so consumers reach it through those
		// interfaces and not through its class.
		container.RegisterSingletonAsImplementedInterfaces<ExportOutputGenerator>();
		container.RegisterSingleton<FileGenerationService>();
		// Unlike the Ctx singleton above, this reads Ctx.Id during Register, so the result must
		// already have a non-null Ctx with an Id at that point.
		container.Builder.RegisterInstance(TempFileFactory.ForSession(comparisonResult.Ctx.Id.Value!)).As<ITempFileFactory>();
		container.RegisterSingleton<ViewerExportCompositionStep>();
		container.RegisterSingleton<DirectExportCompositionStep>();
		container.RegisterSingleton<BackgroundExportCompositionStep>();
		// These mappings put the viewer-specific selector and report providers behind the shared
		// export interfaces for this window.
		container.RegisterSingleton<IExportCompositionStepSelector, ViewerExportCompositionStepSelector>();
		container.RegisterSingleton<InteractiveViewerScopeSource>();
		container.RegisterSingleton<IChangesReportProvider, ViewerChangesReportProvider>();
		container.RegisterSingleton<IChangesReportContentBuilder, NativeChangesReportContentBuilder>();
		container.RegisterSingleton<IAiRedlineContentBuilder, NativeAiRedlineContentBuilder>();
		// Resolved lazily, so the window context's transport handler is read when the client is first needed.
		container.RegisterSingleton<IViewerRequestClient>(c =>
		{
			// A window context with no transport handler at first resolution gets the stub.
			// Because the client is a singleton, that choice then lasts for the window's life even
			// if a handler is set later.
			var ctx = c.Resolve<ComparisonWindowContext>();
			return ctx.TransportHandler != null
				? new ViewerRequestClient(ctx.TransportHandler)
				: new ViewerRequestStub();
		});
		container.RegisterSingleton<SummaryPageGenerator>();
		container.RegisterSingleton<ExportAdditionalPagesComposer>();
		container.RegisterSingleton<IExportOptionsBuilder, ExportOptionsBuilder>();
		container.RegisterSingleton<NativeOfficeTrackChangesLauncher>();
	}
}
