/*
 * Keeps a single CompareSelector window per launcher and hands out its session id. Launch first
 * runs window creation and foregrounding on the dispatcher under a lock, then, for a silent
 * launch, asks the same view model to load the given parameters. The view model comes from the IoC
 * container when the window is first created. Closing the window disposes that view model and
 * clears the window so the next launch builds a new one.
 */
using System;
using Lornetec.CompareTool.BackgroundWorker;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.Utilities.NetStandard;
using Lornetec.Ioc;
using static Lornetec.ExceptionHandling.FileSelectionSource;

namespace Lornetec.CompareTool.CompareSelector
{
	public class CompareSelectorLauncher : ICompareSelectorLauncher
	{
		/// <summary>
		/// Null while no window is open; LaunchInternal sets it and OnClose clears it, so this
		/// launcher never holds two windows at once.
		/// </summary>
		private CompareSelector singleInstance;
		private CompareSelectorViewModel viewModel;
		private readonly object lockObject = new object();

		private readonly IDispatcherWrapper dispatcherWrapper;

		public CompareSelectorLauncher(IDispatcherWrapper dispatcherWrapper)
		{
			this.dispatcherWrapper = dispatcherWrapper;
		}

		public CompareSelectorSessionId Launch(IComparisonLauncherParams launcherParams = null)
		{
			EnsureLaunchedInteractable();

			if (launcherParams != null) // Silent launch
			{
				// EnsureLaunchedInteractable has already run, so viewModel is set before loading;
				// ArgsOrPipe comes from the static import of FileSelectionSource.
				lock (lockObject) { dispatcherWrapper.Run(() => viewModel.TryToLoadFromLaunchParams(launcherParams, ArgsOrPipe)); }
			}

			return viewModel.CompareSelectorSessionId;

		}

		private void EnsureLaunchedInteractable()
		{
			lock (lockObject) { dispatcherWrapper.Run(EnsureLaunchedInteractableInternal); }
		}

		private void LaunchInternal()
		{
			if (singleInstance == null)
			{
				viewModel = IocContainer.Instance.Get<CompareSelectorViewModel>();

				singleInstance = new CompareSelector { DataContext = viewModel };
				singleInstance.Closed += OnClose;
				singleInstance.Show();
			}
		}

		private void OnClose(object sender, EventArgs e)
		{
			viewModel?.Dispose();
			if (singleInstance != null) singleInstance.Closed -= OnClose;
			// Without this reset the next Launch would skip creation and try to foreground a
			// closed window.
			singleInstance = null;
		}

		private void EnsureLaunchedInteractableInternal()
		{
			LaunchInternal();
			singleInstance.TryToBeForeground();
		}
	}
}
