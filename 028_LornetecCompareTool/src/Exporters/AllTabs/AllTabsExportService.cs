/*
 * Runs a bulk export of several comparison tabs and lets only one run at a time per service
 * instance. Export pins each tab's compare inputs and shows the configuration dialog through the
 * dispatcher. If the dialog returns a request, RunExport builds a child IOC scope and one
 * preparation step per selected tab. A collate step then merges the tabs' targets and applies
 * compression. A background task shows progress and finalizes through BulkExportRun, then settles
 * the tab tasks, disposes the scope and the pins, and clears the busy flag; from that point it
 * owns these resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.BulkSaveProgress;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Exporters.Preparation;
using Lornetec.CompareTool.Notifications;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Culture;
using Lornetec.Dms;
using Lornetec.Ioc;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using CultureComparisonProgress = Lornetec.Culture.ComparisonProgress;

namespace Lornetec.CompareTool.Exporters.AllTabs;

/// <summary>
/// Handles the "Export all tabs" workflow: shows the configuration dialog, prepares the export targets
/// of each selected tab, applies the chosen compression and hands the result to the shared bulk export
/// run for saving and the summary notification.
/// </summary>
public sealed class AllTabsExportService
{
  private static readonly ILog log = LogManager.GetLogger( typeof(AllTabsExportService) );

  private readonly IocContainer _container;
  private readonly IDispatcherWrapper _dispatcher;
  private readonly IWindowConfigurationProvider _windowConfigurationProvider;
  private readonly IEnumerable<IOutputExporter> _exporters;
  private readonly IDialogService _dialogService;
  private readonly FilesZipper _filesZipper;
  private readonly BulkExportRun _run;

  /// <summary>
  /// 0 when idle and 1 while an export runs; it is switched with Interlocked so a second Export
  /// call during a run sees 1 and returns.
  /// </summary>
  private int _isExporting;

  /// <summary>
  /// Each read builds a new OutcomeText from the localized success and failure strings.
  /// </summary>
  private static BulkExportRun.OutcomeText TabsSavedOutcome =>
    new( CultureComparisonProgress.TabsSavedNotification_Success, CultureComparisonProgress.TabsSavedNotification_Failure );

  public AllTabsExportService(
    IocContainer container,
    IDispatcherWrapper dispatcher,
    IWindowConfigurationProvider windowConfigurationProvider,
    IEnumerable<IOutputExporter> exporters,
    IDesktopSettingsProvider desktopSettingsProvider,
    INotificationManager notificationManager,
    IDialogService dialogService,
    FilesZipper filesZipper )
  {
    _container = container;
    _dispatcher = dispatcher;
    _windowConfigurationProvider = windowConfigurationProvider;
    _exporters = exporters;
    _dialogService = dialogService;
    _filesZipper = filesZipper;
    _run = new BulkExportRun( windowConfigurationProvider, dispatcher, exporters, desktopSettingsProvider, notificationManager, dialogService );
  }

  public void Export( IEnumerable<TabItemModel> tabs )
  {
    ArgumentNullException.ThrowIfNull( tabs );

    // Exchange sets the flag to 1 and returns the old value, so an old value of 1 means another
    // call owns the run; returning here leaves the flag and pins untouched.
    if ( Interlocked.Exchange( ref _isExporting, 1 ) == 1 )
      return;

    // Set to true only after RunExport has handed the pins and flag to the background task;
    // otherwise the finally block must release them itself.
    var succeeded = false;
    List<IDisposable>? runs = null;

    try
    {
      var tabsList = tabs.ToList();
      var candidates = AllTabsExportCandidates.From( tabsList );

      // Pin compare inputs while export work, including the dialog and configuration step, uses them.
      runs = tabsList.Select( t => t.Run?.Share() ).OfType<IDisposable>().ToList();

      var request = ShowConfigurationDialog( candidates );
      // A null result means the dialog closed without a request; the finally block then clears the
      // flag and disposes the pins.
      if ( request is null )
        return;

      RunExport( request, runs );

      succeeded = true;
    }
    catch ( Exception ex )
    {
      log.Error( "Export all tabs failed.", ex );
      throw;
    }
    finally
    {
      if ( !succeeded )
      {
        Interlocked.Exchange( ref _isExporting, 0 );
        runs?.ForEach( r => r.Dispose() );
      }
    }
  }

  private AllTabsExportRequest? ShowConfigurationDialog( IReadOnlyList<TabExportCandidate> candidates )
  {
    var viewModel = new ExportAllTabsViewModel( candidates, _windowConfigurationProvider, _exporters );

    // The window is built and shown modally inside the dispatcher delegate, and the view model's
    // Result is read once Run returns.
    _dispatcher.Run(
      () =>
      {
        var window = new ExportAllTabsDialogWindow
        {
          DataContext = viewModel
        };
        WindowDialogHelper.SetWindowStartupLocation( window, typeof(CompareSelectorWindow) );

        viewModel.CloseWindowEventHandler += window.CloseWindow;
        window.ShowDialog();
        // Unsubscribing after ShowDialog returns stops the view model from keeping a reference to
        // the closed window.
        viewModel.CloseWindowEventHandler -= window.CloseWindow;
      } );

    return viewModel.Result;
  }

  private void RunExport( AllTabsExportRequest request, IReadOnlyList<IDisposable> runs )
  {
    var operationId = ComparisonId.Create();

    // One scope per export session.
    var scope = _container.StartChildScope(
      new WizardIocModule(),
      new AllTabsExportIocModule( TempFileFactory.ForSession( operationId.Value ) ) );

    // Starts out null so the catch block can tell whether the step builder existed when setup
    // failed.
    var steps = default(TaskStepBuilder);

    try
    {
      var preparer = scope.Get<ExportTargetsPreparer>();
      var progressSource = scope.Get<TaskProgressService>();
      var tempFileFactory = scope.Get<ITempFileFactory>();

      steps = new TaskStepBuilder( operationId );
      var cancellationToken = steps.CancellationTokenSource.Token;

      // Each selection adds one step. ToList runs the lazy Select now, so every step exists before
      // WhenAll and Collate see the list.
      var tasks = request.Selections.Select( selection => steps.Add( () => PrepareTab( preparer, selection, cancellationToken ) ) ).ToList();
      // The collate step runs after all tab steps finish.
      var collate = steps.WhenAll( tasks, () => Task.FromResult( Collate( tasks, request, tempFileFactory ) ) );

      // Not awaited; the returned task disposes the scope and pins and clears the flag when it
      // ends, so Export can return while the export continues.
      _ = RunAndFinalizeAsync( request, tasks, collate, steps, progressSource, scope, runs, cancellationToken );
    }
    catch
    {
      // Reached only if setup fails before the background task starts. The exception then reaches
      // Export, whose finally block releases the pins and the flag.
      steps?.Dispose();
      ( (IDisposable)scope ).Dispose();
      throw;
    }
  }

  private static async Task<List<ExportTarget>> PrepareTab( ExportTargetsPreparer preparer, AllTabsExportSelection selection, CancellationToken ct )
  {
    // A candidate with no comparison result adds nothing and does not fail its step.
    var result = selection.Candidate.Result;
    if ( result is null )
      return [];

    var targets = await preparer.PrepareAsync( result, selection.FileTypes, ct ).ConfigureAwait( false );
    return targets.ToList();
  }

  private List<ExportTarget> Collate(
    IReadOnlyList<Task<List<ExportTarget>>> tasks,
    AllTabsExportRequest request,
    ITempFileFactory tempFileFactory )
  {
    // Only tasks that ran to completion are read, so a faulted or cancelled tab drops its targets
    // without blocking the other tabs. Distinct removes duplicate targets under their equality.
    var targets = tasks
      .Where( t => t.Status == TaskStatus.RanToCompletion )
      .SelectMany( t => t.Result )
      .Distinct()
      .ToList();

    // The timestamp is taken at collation time, so a run at 14:05:09 on 2024-03-01 yields
    // "Lornetec comparisons - 2024-03-01-140509.zip".
    var workflowName = FileName.Parse( $"Lornetec comparisons - {DateTime.Now:yyyy-MM-dd-HHmmss}.zip" );
    return BulkExportRun.ApplyCompression( targets, request.Compression, workflowName, tempFileFactory, _filesZipper, _dialogService );
  }

  private async Task RunAndFinalizeAsync(
    AllTabsExportRequest request,
    IReadOnlyList<Task<List<ExportTarget>>> tasks,
    Task<List<ExportTarget>> collate,
    TaskStepBuilder steps,
    TaskProgressService progressSource,
    IocContainer scope,
    IReadOnlyList<IDisposable> runs,
    CancellationToken cancellationToken )
  {
    try
    {
      await _run.ShowProgressAndCollateAsync( "Export all tabs", steps, progressSource, collate ).ConfigureAwait( false );

      // The titles are in the same order as tasks because both come from request.Selections.
      var failedLabels = BulkExportRun.FailedLabels( tasks, request.Selections.Select( s => s.Candidate.Title ).ToList(), true );

      // Started with CancellationToken.None, so finalization still runs and reports even when the
      // export token has been cancelled.
      await Task.Run( () => _run.FinalizeExport( "Export all tabs", TabsSavedOutcome, collate, request.Exporter, cancellationToken, failedLabels ), CancellationToken.None ).ConfigureAwait( false );
    }
    finally
    {
      // Settle every preparer task before tearing the scope down, so child diffs and exports never run
      // against a scope the IOC has already disposed.
      await Task.WhenAll( tasks ).ContinueWith( _ => { }, TaskScheduler.Default ).ConfigureAwait( false );

      await scope.DisposeAsync().ConfigureAwait( false );
      foreach ( var run in runs )
        run.Dispose();

      // The flag is cleared last, so a new Export can only start after the scope and pins are
      // released.
      Interlocked.Exchange( ref _isExporting, 0 );
    }
  }
}
