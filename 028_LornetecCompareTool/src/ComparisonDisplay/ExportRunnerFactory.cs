/*
 * Holds the services shared by the exports of one comparison window and builds ExportRunner
 * instances from them, so callers supply only the operation label and the generation delegate.
 */
using System;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Notifications;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Dms.Local;

namespace Lornetec.CompareTool.ComparisonDisplay;

public class ExportRunnerFactory
{
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly ComparisonWindowContext _comparisonWindowContext;
    private readonly ISaveFileDialogService _saveFileDialogService;
    private readonly IDialogService _dialogService;
    private readonly IInitialNavigationPathResolver _initialNavigationPathResolver;
    private readonly INotificationManager _notificationManager;

    public ExportRunnerFactory(
        IDispatcherWrapper dispatcherWrapper,
        ComparisonWindowContext comparisonWindowContext,
        ISaveFileDialogService saveFileDialogService,
        INotificationManager notificationManager,
        IDialogService dialogService,
        IInitialNavigationPathResolver initialNavigationPathResolver)
    {
        _dispatcherWrapper = dispatcherWrapper;
        _comparisonWindowContext = comparisonWindowContext;
        _saveFileDialogService = saveFileDialogService;
        _notificationManager = notificationManager;
        _dialogService = dialogService;
        _initialNavigationPathResolver = initialNavigationPathResolver;
    }

    /// <summary>
    /// Each call returns a new runner with its own cached export path, so reusing an already
    /// generated file requires keeping the same runner. The label is passed to the save dialog and
    /// the background-thread helper. coreRun must return success together with the generated file's
    /// path. The runner caches that path and skips generation while the file still exists.
    /// </summary>
    public ExportRunner Build(string label, Func<(bool Success, string? CoreResult)> coreRun) =>
        new(_dispatcherWrapper, _comparisonWindowContext, _saveFileDialogService,
            _notificationManager, _dialogService, label, coreRun, _initialNavigationPathResolver);
}
