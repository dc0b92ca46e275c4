/*
 * Drives one file-pair comparison behind a progress view. The constructor builds a rooted run
 * scope from the first input pair and resolves the execution manager from it; OnLoaded then starts
 * the steps once, and the manager's finish event raises Completed with the result and the scope.
 * Cancel and Dispose both go through CancelIfRunning, which cancels the scope's token unless the
 * run already succeeded or was cancelled. Failures in RunSteps become warning, error or
 * comparison-error dialogs, while cancellations and aborts caused by disposal end quietly. The
 * volatile success and cancelRequested flags are read and written from whichever thread raises the
 * finish event or calls cancel.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.CustomControls.Dialog;
using Lornetec.CompareTool.CustomControls.DisplayStep;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.CompareTool.Ioc;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Ioc;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.ComparisonProgress
{
  public sealed class SingleComparisonProgressViewModel : LornetecViewModelBase, IComparisonProgressViewModel, IDisposable
  {
    public delegate SingleComparisonProgressViewModel Factory(
      ComparisonLaunchSettings launcherSettings, ComparisonInputFileContext comparisonInputFileContext, CompareDescriptor compareDescriptor);
    
    private static readonly ILog Logger = LogManager.GetLogger(typeof(SingleComparisonProgressViewModel));
    private readonly IDialog comparisonErrorDialog;
    private readonly ComparisonExecutionManager executionManager;
    private readonly IDialogService dialogService;
    private readonly IDesktopSettingsProvider desktopSettings;

    private readonly ComparisonRunScope runScope;

    private volatile bool cancelRequested;
    private volatile bool success;

    /// <summary>
    /// Is 0 until OnLoaded first runs, then 1; the atomic swap lets only the first OnLoaded call
    /// start the comparison.
    /// </summary>
    private int startGuard;
    private FileName rightFileDisplayName;

    private FileName leftFileDisplayName;

    private bool disposed;
    private IComparisonResult? comparisonResult;

    public event EventHandler? Cancelled;
    public event EventHandler<ComparisonCompletedEventArgs>? Completed;

    public FileName LeftFileDisplayName
    {
      get => leftFileDisplayName;
      private set
      {
        if (Equals(value, leftFileDisplayName))
        {
          return;
        }

        leftFileDisplayName = value;
        OnPropertyChanged();
      }
    }

    public FileName RightFileDisplayName
    {
      get => rightFileDisplayName;
      private set
      {
        if (Equals(value, rightFileDisplayName))
        {
          return;
        }

        rightFileDisplayName = value;
        OnPropertyChanged();
      }
    }

    private RelayCommand? cancelCmd;
    /// <summary>
    /// Created on first access and reused after that.
    /// </summary>
    public RelayCommand CancelCmd => cancelCmd ??= new RelayCommand(Cancel);

    /// <summary>May be read from another thread for observability; treat as a snapshot.</summary>
    public bool Success => success && !cancelRequested;

    public DisplayStepListViewModel DisplayStepListViewModel { get; }
    public readonly ComparisonLaunchSettings LauncherSettings;
    public TaskProgressService ProgressSource { get; }

    public SingleComparisonProgressViewModel(
      IWindowConfigurationProvider windowConfigurationProvider, IDialogService dialogService, IDialog comparisonErrorDialog,
      ComparisonLaunchSettings launcherSettings, IDesktopSettingsProvider desktopSettingsProvider,
      DisplayStepListViewModel taskListsViewModel, TaskProgressService progressSource,
      ComparisonInputFileContext comparisonInputFileContext, IocContainer container)
      : base(windowConfigurationProvider)
    {
      this.DisplayStepListViewModel = taskListsViewModel;
      ProgressSource = progressSource;
      this.dialogService = dialogService;
      this.comparisonErrorDialog = comparisonErrorDialog;
      desktopSettings = desktopSettingsProvider;
      LauncherSettings = launcherSettings;

      // Only the first file pair is compared; an empty Files collection throws here.
      var files = comparisonInputFileContext.Files[0];
      LeftFileDisplayName = files.Original.DisplayFileName;
      RightFileDisplayName = files.Modified.DisplayFileName;

      var comparisonExecutionContextModule = new ComparisonExecutionContextModule(
        new ComparisonContext(files.Original, files.Modified, launcherSettings, null, null),
        launcherSettings.Descriptor);
      // RunSteps passes runScope.Token to the manager, CancelIfRunning cancels that token, and
      // Dispose disposes the scope.
      runScope = ComparisonRunScope.StartRooted(container, comparisonExecutionContextModule);

      executionManager = runScope.Scope.Resolve<ComparisonExecutionManager>();
      // Dispose removes this handler before it disposes the scope.
      executionManager.IndividualComparisonFinishedEvent += ExecutionManagerOnIndividualComparisonFinishedEvent;
    }

    public void OnLoaded()
    {
      if (Interlocked.Exchange(ref startGuard, 1) == 1)
      {
        return; // load again (e.g. re-show) without restarting the same host
      }

      // Registers the manager's steps with both the progress service and the displayed step list
      // before the run starts.
      PrepareProgress();
      // The task is discarded; RunSteps catches exceptions from the comparison itself and reports
      // them.
      _ = RunSteps();
    }

    private void PrepareProgress()
    {
      ProgressSource.AddStepsGroup(executionManager.Steps);

      DisplayStepListViewModel.AddSteps(executionManager.Steps);
    }

    private void ExecutionManagerOnIndividualComparisonFinishedEvent(object? sender, IndividualComparisonFinishedEventArgs e)
    {
      // A finish that arrives after cancellation is ignored: no result is stored and Completed is
      // not raised.
      if (cancelRequested)
      {
        return;
      }

      // Setting success here makes any later CancelIfRunning call a no-op, so a finished run's
      // scope is not cancelled.
      success = true;
      ComparisonResult = e.ComparisonResult;
      var comparisonCompletedEventArgs = new ComparisonCompletedEventArgs(true, e.ComparisonResult, runScope);
      Completed?.Invoke(this, comparisonCompletedEventArgs);
    }

    public IComparisonResult? ComparisonResult
    {
      get { return comparisonResult; }
      private set
      {
        if (Equals(value, comparisonResult))
        {
          return;
        }

        comparisonResult = value;
        OnPropertyChanged();
      }
    }

    public async Task RunSteps()
    {
      using IDisposable _ = ProgressSource.BeginGradualProgression();
      try
      {
        // ConfigureAwait(false) means the code after the await, including the dialog calls below,
        // may run off the original thread.
        await executionManager.RunComparison(runScope.Token).ConfigureAwait(false);
      }
      catch (Exception e) when (e.IsCancellation())
      {
        Logger.Info("Comparison cancelled by user");
      }
      catch (ObjectDisposedException e) when (cancelRequested || disposed)
      {
        // The window/scope was torn down while the worker was still running; the comparison
        // is now unwanted, so finish without an error dialog.
        Logger.Info("Comparison aborted because host was disposed.", e);
      }
      catch (WorkerTimeoutException e)
      {
        Logger.Error(e);
        dialogService.Error(e.Message);
      }
      catch (PreparationMipException mipEx)
      {
        // Only the error's type name is logged; the user sees the text that MipErrorText builds
        // for that error.
        Logger.Warn($"Purview protection blocked the comparison: {mipEx.MipError.GetType().Name}");
        dialogService.Warn(MipErrorText.For(mipEx.MipError));
      }
      catch (Exception e)
      {
        Logger.Error(e);
        (string v1, string v2)? filePair = null;
        // Without a launch context no file paths are gathered and the dialog receives null.
        if (executionManager.ComparisonLaunchContext != null)
        {
          filePair = GetFileComparerDebugInfo(executionManager.ComparisonLaunchContext);
        }

        comparisonErrorDialog.ShowComparisonDialogError(filePair);
      }
    }

    private (string, string)? GetFileComparerDebugInfo(PreprocessedComparisonContext preparationResult)
    {
      try
      {
        var leftPath = preparationResult.Left.FilePath;
        var rightPath = preparationResult.Right.FilePath;

        // Paths are returned only when both files still exist and the never-share setting is off;
        // otherwise the method returns null.
        if (File.Exists((string)leftPath) && File.Exists((string)rightPath) && !desktopSettings.NeverShareObfuscatedDocuments)
        {
          return ((string)leftPath, (string)rightPath);
        }
      }
      catch (Exception e)
      {
        // A failure while checking paths is logged and yields null, so the error dialog is still
        // shown.
        Logger.Error(e);
      }

      return null;
    }

    /// <summary>
    /// Cancels the running comparison and raises <see cref="Cancelled"/>.
    /// </summary>
    private void Cancel()
    {
      Logger.Info("Cancel triggered.");
      // The run is cancelled before Cancelled is raised, so subscribers see a run that is already
      // stopping.
      CancelIfRunning();
      Cancelled?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// No-dialog compare teardown. Idempotent; doesn&apos;t fire <see cref="Cancelled"/>.
    /// Cancels the shared run scope.
    /// </summary>
    public void CancelIfRunning()
    {
      // Example: if the finish event has already set success, a later Cancel still raises
      // Cancelled but leaves the scope's token untouched.
      if (success || cancelRequested)
      {
        return;
      }

      cancelRequested = true;
      runScope.Cancel();
    }

    public void Dispose()
    {
      // disposed is set before teardown, so an ObjectDisposedException that reaches RunSteps
      // afterwards passes its filter and is logged as an abort.
      if (disposed)
      {
        return;
      }

      disposed = true;

      try
      {
        // Stops the still-running worker and unblocks the awaiting RunSteps task before tearing
        // the scope down; without it the in-flight task keeps touching disposed lifetimes
        CancelIfRunning();

        // Unsubscribing before the scope is disposed stops the manager from calling back into this
        // instance afterwards.
        executionManager.IndividualComparisonFinishedEvent -= ExecutionManagerOnIndividualComparisonFinishedEvent;
        runScope.Dispose();
      }
      catch (Exception e)
      {
        // Teardown errors are logged as warnings, so Dispose does not throw.
        Logger.Warn("Exception during dispose.", e);
      }


      GC.SuppressFinalize(this);
    }
  }
}
