/*
 * Turns the injected output exporters into save options for the direct export dialog, one for each
 * exporter that is not in a fixed list of three excluded ids and that the current licence enables
 * for desktop use. Each option holds a command that exports the single result file together with
 * the comparison's left and right inputs, then passes the outcome to the shared result handler. On
 * success it runs the caller's completion callback through the dispatcher. Exceptions are logged
 * and shown through the dialog service rather than thrown, and count as failure.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Exporters;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;
using Constants = Lornetec.Culture.Messages;

namespace Lornetec.CompareTool.CompareSelector.DirectExportDialog;

public class AdditionalSaveOptionBuilder
{
	/// <summary>
	/// The factory delegate lets a container supply every dependency except the per-comparison
	/// context, which the caller passes in.
	/// </summary>
	public delegate AdditionalSaveOptionBuilder Factory(PreprocessedComparisonContext preprocessedComparisonContext);

	private static readonly ILog Log = LogManager.GetLogger(typeof(AdditionalSaveOptionBuilder));

	private readonly IDesktopSettingsProvider _desktopSettingsProvider;
	private readonly Func<LicensedFeatures> _licensedFeatures;
	private readonly IEnumerable<IOutputExporter> _outputExporters;
	private readonly IDialogService _dialogService;
	private readonly IDispatcherWrapper _dispatcherWrapper;
	private readonly OutputExporterResultHandler _outputExporterResultHandler;
	private readonly PreprocessedComparisonContext _preprocessedComparisonContext;

	public AdditionalSaveOptionBuilder(
		PreprocessedComparisonContext preprocessedComparisonContext,
		IDesktopSettingsProvider desktopSettingsProvider,
		Func<LicensedFeatures> licensedFeatures,
		IEnumerable<IOutputExporter> outputExporters,
		IDialogService dialogService,
		IDispatcherWrapper dispatcherWrapper,
		OutputExporterResultHandler outputExporterResultHandler)
	{
		_desktopSettingsProvider = desktopSettingsProvider;
		_licensedFeatures = licensedFeatures;
		_outputExporters = outputExporters;
		_dialogService = dialogService;
		_dispatcherWrapper = dispatcherWrapper;
		_outputExporterResultHandler = outputExporterResultHandler;
		_preprocessedComparisonContext = preprocessedComparisonContext;
	}

	public IEnumerable<AdditionalSaveOptionViewModel>
		GetAdditionalSaveOptions(FilePath filePath, FileName filename, Action onCompletion)
	{
		// Licensed features are read once per call, before the deferred query runs, and the filter
		// reuses that value.
		var licensedFeatures = _licensedFeatures();

		// The query is deferred, so exporters are filtered and new view models are built again
		// each time the result is enumerated.
		return _outputExporters
			.Where(exporter => !exporter.Id.IsAnyOf(ExporterId.WordDrive, ExporterId.Relativity, ExporterId.Velocity))
			.Where(exporter => licensedFeatures.IsActionEnabled(exporter.Id, ActionSource.Desktop))
			.Select(exporter => CreateExportCommand(exporter, filePath, filename, onCompletion));
	}

	private AdditionalSaveOptionViewModel CreateExportCommand(IOutputExporter exporter,
		FilePath                                                             filePath,
		FileName                                                             filename,
		Action                                                               onCompletion)
	{
		return new AdditionalSaveOptionViewModel(commandAction: () =>
			{
				if (Export(exporter, filePath, filename))
				{
					// Completion runs only after a successful export. It goes through the
					// dispatcher because the view model runs this action on a thread-pool task.
					_dispatcherWrapper.Run(onCompletion);
				}
			}
			, displayText: exporter.Label);
	}

	private bool Export(IOutputExporter outputExporter, FilePath filePath, FileName filename)
	{
		try
		{
			var exportTargets = new[] { new ExportTarget(filePath, filename) };
			var exporterOptions = new ExporterOptions(
				ExportInitialDirectoryPolicy: _desktopSettingsProvider.ExportInitialDirectoryPolicy,
				InputFiles: (_preprocessedComparisonContext.LeftInput,
					_preprocessedComparisonContext.RightInput));
			var exporterResult = outputExporter.Export(exportTargets, exporterOptions);
			_outputExporterResultHandler.HandleResult(exporterResult);
			// A null Success counts as failure, so onCompletion is not run.
			return exporterResult.Success ?? false;
		}
		catch (Exception e)
		{
			Log.Error(e);
			_dialogService.Error(Constants.Error_Upload_Unknown);
		}
		return false;
	}
}
