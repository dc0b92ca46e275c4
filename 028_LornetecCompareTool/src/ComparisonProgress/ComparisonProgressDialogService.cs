/*
 * Opens comparison progress windows on the UI dispatcher and reports whether the comparison
 * succeeded. Each show method builds a view model through an injected factory, creates the window
 * inside a dispatcher callback and records it under the launch settings' Id, so CloseDialog can
 * later find and close it. The single-comparison path shows a non-modal window, disables its owner
 * and blocks the calling thread on an event until the window closes. The multiple-comparison path
 * uses ShowDialog instead. Both remove the Id entry afterwards and return the view model's
 * Success.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareTool.ComparisonProgress
{
    public class ComparisonProgressDialogService : IComparisonProgressDialogService
    {
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly MultipleComparisonProgress.MultipleComparisonProgressViewModel.Factory _multpipleComparisonProgressViewModelFactory;
        private readonly SingleComparisonProgressViewModel.Factory _singleComparisonProgressViewModelFactory;
        /// <summary>
        /// Open windows keyed by comparison Id. Entries are added inside dispatcher callbacks and
        /// removed from the calling thread and from CloseDialog, so a concurrent dictionary backs
        /// it.
        /// </summary>
        private IDictionary<ComparisonId, ICloseable> _comparisonPerWindow;

        public ComparisonProgressDialogService(
            IDispatcherWrapper dispatcherWrapper,
            SingleComparisonProgressViewModel.Factory singleComparisonProgressViewModelFactory,
            MultipleComparisonProgress.MultipleComparisonProgressViewModel.Factory multpipleComparisonProgressViewModelFactory
        )
        {
            _comparisonPerWindow = new ConcurrentDictionary<ComparisonId, ICloseable>();
            _dispatcherWrapper = dispatcherWrapper;
            _singleComparisonProgressViewModelFactory = singleComparisonProgressViewModelFactory;
            _multpipleComparisonProgressViewModelFactory = multpipleComparisonProgressViewModelFactory;
        }

        /// <summary>
        /// Returns the view model's Success once the window has closed, and blocks the calling
        /// thread until then.
        /// </summary>
        public bool ShowSingleComparisonDialog(
            ComparisonLaunchSettings launcherSettings,
            ComparisonInputFileContext comparisonInputFileContext,
            CompareDescriptor compareDescriptor
        )
        {
            // Despite its name, this holds the view model's Success. The Closed handler writes it
            // on the dispatcher thread before signalling, and it is read only after WaitOne
            // returns, so the returned value is the one taken at close time.
            var ownerDialogWasEnabled = false;
            var viewModel = _singleComparisonProgressViewModelFactory(launcherSettings, comparisonInputFileContext, compareDescriptor);

            // Starts unsignalled. The using disposal happens only after WaitOne returns, which is
            // after the Closed handler has set it.
            using var manualResetEvent = new ManualResetEvent(false);

            _dispatcherWrapper.Run(() =>
            {
                var comparisonProgressWindow = new SingleComparisonProgressWindow(viewModel);
                // Registering before Show lets CloseDialog reach the window as soon as it is
                // visible. A second call with the same Id overwrites the earlier entry.
                _comparisonPerWindow[viewModel.LauncherSettings.Id] = comparisonProgressWindow;

                WindowDialogHelper.SetWindowStartupLocation(comparisonProgressWindow, typeof(CompareSelectorViewModel));

                // Blocks input to the owner while this non-modal window is open; the Closed
                // handler turns it back on.
                if (comparisonProgressWindow.Owner is not null)
                {
                    comparisonProgressWindow.Owner.IsEnabled = false;
                }

                comparisonProgressWindow.Show();

                // Closed is raised however the window shuts, including through CloseDialog, so the
                // owner is re-enabled and the waiting thread is released in each case.
                comparisonProgressWindow.Closed += async (_, _) =>
                {
                    if (comparisonProgressWindow.Owner is not null)
                    {
                        comparisonProgressWindow.Owner.IsEnabled = true;
                    }

                    ownerDialogWasEnabled = viewModel.Success;

                    manualResetEvent.Set();
                };
            });

            // Waits here until the Closed handler calls Set.
            manualResetEvent.WaitOne();

#pragma warning disable 4014
            // Removes the entry when the window closed by itself. If CloseDialog already removed
            // it, Remove returns false and nothing changes.
            _comparisonPerWindow.Remove(viewModel.LauncherSettings.Id);
#pragma warning restore 4014

            return ownerDialogWasEnabled;
        }

        public bool ShowMultipleComparisonDialog(
            ComparisonLaunchSettings launcherSettings,
            ComparisonInputFileContext comparisonInputFileContext,
            CompareDescriptor compareDescriptor
        )
        {
            var viewModel = _multpipleComparisonProgressViewModelFactory(launcherSettings, comparisonInputFileContext, compareDescriptor);

            _dispatcherWrapper.Run(() =>
            {
                var comparisonProgressWindow = new MultipleComparisonProgress.MultipleComparisonProgressWindow(viewModel);
                _comparisonPerWindow[viewModel.LauncherSettings.Id] = comparisonProgressWindow;

                WindowDialogHelper.SetWindowStartupLocation(comparisonProgressWindow, typeof(CompareSelectorViewModel));

                comparisonProgressWindow
                    .ShowDialog();
            });

#pragma warning disable 4014
            // Drops the Id entry. A prior removal by CloseDialog makes this return false with no
            // effect.
            _comparisonPerWindow.Remove(viewModel.LauncherSettings.Id);
#pragma warning restore 4014

            return viewModel.Success;
        }

        /// <summary>
        /// Closes the window registered for this comparison on the dispatcher thread and forgets
        /// it. An Id with no open window is ignored.
        /// </summary>
        public void CloseDialog(ComparisonLaunchSettings launcherSettings)
        {
            if (_comparisonPerWindow.TryGetValue(launcherSettings.Id, out var window))
            {
                _dispatcherWrapper.Run(() => window.Close());
                _comparisonPerWindow.Remove(launcherSettings.Id);
            }
        }
    }
}
