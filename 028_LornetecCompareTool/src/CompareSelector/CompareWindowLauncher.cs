/*
 * Opens a comparison window on the dispatcher thread. It builds a window context from the result's
 * Ctx, the temp files and the config, and starts a child IoC scope with a module over that context
 * and the result. It then resolves the window from the scope, shows it and brings it forward. The
 * scope lives as long as the window and is disposed asynchronously when the window closes.
 */
#nullable enable
using System;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.CompareTool.Ioc;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Ioc;
using Lornetec.FrontendBundle.ComparisonViewer;

namespace Lornetec.CompareTool.CompareSelector
{
	public class CompareWindowLauncher
	{
		private readonly IDispatcherWrapper dispatcherWrapper;
		private readonly IocContainer container;

		public CompareWindowLauncher(IDispatcherWrapper dispatcherWrapper, IocContainer container)
		{
			this.dispatcherWrapper = dispatcherWrapper;
			this.container = container;
		}

		public CompareWindow Launch(IComparisonResult result, CompareWindowTempFilesSetBase compareWindowTempFilesSet, ComparisonViewerConfig config)
		{
			return dispatcherWrapper.Run(() => LaunchInternal(result, compareWindowTempFilesSet, config));
		}

		private CompareWindow LaunchInternal(IComparisonResult result, CompareWindowTempFilesSetBase compareWindowTempFilesSet, ComparisonViewerConfig config)
		{
			var comparisonWindowContext = new ComparisonWindowContext(result.Ctx, compareWindowTempFilesSet, config);

			// This local shadows the field, so from here on container means the child scope that
			// owns the window's dependencies.
			var container = this.container.StartChildScope(new ComparisonWindowModule(comparisonWindowContext, result));

			var win = container.Resolve<CompareWindow>();

			win.Show();
			win.TryToBeForeground();
			
			win.Closed += async (_, _) => await container.DisposeAsync();

			return win;
		}
	}
}
