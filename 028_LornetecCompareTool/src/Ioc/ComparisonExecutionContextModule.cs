/*
 * Builds the container for one comparison run. When the run is a background job it first adds a
 * progress reporter tied to the job tracker. It then registers the execution manager, the task and
 * comparison types, and the estimation and factory services. Last come the run's context,
 * settings, session temp-file factory and optional descriptor as fixed instances. The constructor
 * only stores the context and descriptor, and everything is read when Register runs or, for the
 * reporter, when that reporter is first resolved.
 */
using Autofac;
using Autofac.Core;
using Lornetec.CompareTool.ComparisonExecution;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Ioc;

public class ComparisonExecutionContextModule : BaseIocModule
{
	private readonly ComparisonContext comparisonContext;
	private readonly CompareDescriptor compareDescriptor;

    public ComparisonExecutionContextModule(ComparisonContext comparisonContext, CompareDescriptor compareDescriptor)
	{
		this.comparisonContext = comparisonContext;
		this.compareDescriptor = compareDescriptor;
	}

	public override void Register(IocContainer container)
	{
		// Runs that are not background jobs get no IProgressReporter registration from this
		// module.
		if (comparisonContext.Settings.IsBackgroundJob)
		{
			// The factory runs on first resolution: it resolves JobTracker and reads the settings
			// Id only then. SingleInstance keeps that one reporter for the rest of this
			// container's life.
			container.Builder.Register(a =>
			{
				var tracker = a.Resolve<JobTracker>();
				var id = comparisonContext.Settings.Id.Value;
				return new BackgroundJobProgressReporter(tracker, id, comparisonContext);
			}).As<IProgressReporter>().SingleInstance();
		}

		container.RegisterType<ComparisonExecutionManager>();

		container.RegisterType<DocxChangeListTask>();
		container.RegisterType<DocxRedlineDeparturesTableTask>();
		container.RegisterType<DocxRedlinePdfFilterPagesTask>();
		container.RegisterType<DocxThreePaneViewTask>();
		container.RegisterType<DocxRedlinePdfTask>();
		container.RegisterType<DocxRedlineTask>();
		container.RegisterType<DocxRedlineBaseTask>();
		container.RegisterType<DocxRedlineFromBaseTask>();
		container.RegisterType<DocxRevisionTask>();
		container.RegisterType<DocxViewerPdfTask>();
		container.RegisterType<ExcelRedlineTask>();
		container.RegisterType<NativeOfficeLaunchTask>();
		container.RegisterType<PdfComparisonTask>();
		container.RegisterType<RedlineSideBySideTask>();
		container.RegisterType<RedlineViewDocumentsTask>();
		container.RegisterType<PowerPointRedlineTask>();
		container.RegisterType<AnnotateMetadataTask>();
		container.RegisterType<PptxViewerPdfTask>();

		// ExternallyOwned tells Autofac not to dispose these comparison instances when the scope
		// ends, so whoever resolves one must dispose it.
		container.RegisterType<DocxRedlineBulkComparison>().ExternallyOwned();
		container.RegisterType<DocxRedlineChangedPagesComparison>().ExternallyOwned();
		container.RegisterType<DocxRedlineExportComparison>().ExternallyOwned();
		container.RegisterType<DocxRedlinePdfExportComparison>().ExternallyOwned();
		container.RegisterType<DocxRedlineComparison>().ExternallyOwned();
		container.RegisterType<DocxRevisionExportComparison>().ExternallyOwned();
		container.RegisterType<DocxDeparturesTableComparison>().ExternallyOwned();
		container.RegisterType<XlsxRedlineExportComparison>().ExternallyOwned();
		container.RegisterType<XlsxRedlineComparison>().ExternallyOwned();
		container.RegisterType<NativeOfficeComparison>().ExternallyOwned();
		container.RegisterType<SideBySidePdfComparison>().ExternallyOwned();
		container.RegisterType<PptxRedlineExportComparison>().ExternallyOwned();
		container.RegisterType<PptxRedlineComparison>().ExternallyOwned();

		container.RegisterType<TaskEstimationService>();
		container.RegisterType<ComparisonFactory>();

		container.Builder.RegisterInstance(comparisonContext);
		container.Builder.RegisterInstance(comparisonContext.Settings);
		// The temp-file factory is keyed by the settings Id, read once here at registration. The
		// null-forgiving operator only quiets the compiler's nullability check and adds no runtime
		// check on the Id.
		container.Builder.RegisterInstance(TempFileFactory.ForSession(comparisonContext.Settings.Id.Value!)).As<ITempFileFactory>();
		// With no descriptor nothing is registered, so any service that needs CompareDescriptor
		// cannot be resolved from this container.
		if (compareDescriptor != null)
			container.Builder.RegisterInstance(compareDescriptor);
	}
}
