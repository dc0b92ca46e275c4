/*
 * WPF window that hosts the view model's WinForms Form in winFormsHost and re-raises the view
 * model's EmitReady as its own event. It closes itself when the view model asks to close from the
 * menu, and calls CancelRequest on the view model as closing starts. The toolbar handlers pass dev
 * tools, reload and debug-tool toggles straight to the view model. DisposeAsync releases the view
 * model, the window context and the host.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.Ioc;
using log4net;

namespace Lornetec.CompareTool.ComparisonDisplay
{
	/// <summary>
	/// Interaction logic for CompareWindow.xaml
	/// </summary>
	public sealed partial class CompareWindow : LornetecWindowBase, IAsyncDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly ComparisonWindowContext _comparisonWindowContext;
		private readonly IocContainer _container;
		public event EventHandler EmitReady;
		private bool isDisposed;

		public CompareWindow(CompareWindowViewModel viewModel, ComparisonWindowContext comparisonWindowContext, IocContainer container)
		{
			InitializeComponent();
			_comparisonWindowContext = comparisonWindowContext;
			_container = container;
			// One instance serves as both DataContext and ViewModel, so bindings and code-behind
			// act on the same view model.
			DataContext = ViewModel = viewModel ;

			ViewModel.EmitReady += OnEmitReady;
			winFormsHost.Child = viewModel.Form;

			ViewModel.CloseFromMenuRequested += OnCloseFromMenu;
			Closing += OnClosing;

		}


		private void OnClosing(object sender, CancelEventArgs e)
		{
			ViewModel.CancelRequest();
		}


		public CompareWindowViewModel ViewModel { get; }


		#region Event Handlers
		private void OnCloseFromMenu(object sender, EventArgs e)
		{
			Close();
		}

		private void OnEmitReady(object sender, EventArgs e)
		{
			EmitReady?.Invoke(sender, e);
		}
		#endregion

		private void OnDevToolsButtonClick(object sender , RoutedEventArgs e)
		{
			ViewModel.ShowBrowserDevTools();
		}

		private void OnReloadButtonClick(object sender, RoutedEventArgs e)
		{
			ViewModel.Reload();
		}

		private void OnDevModeButtonClick(object sender, RoutedEventArgs e)
		{
			ViewModel.ToggleViewerDebugTools();
		}


		public async ValueTask DisposeAsync()
		{
			// The isDisposed flag makes every call after the first return at once, so the view
			// model, context and host are disposed only once.
			if (isDisposed)
				return;

			isDisposed = true;

			Dispose();
			await Task.Run(() => { });
		}

		private void Dispose()
		{
			ViewModel.CloseFromMenuRequested -= OnCloseFromMenu;
			ViewModel.EmitReady -= EmitReady;

			ViewModel.Dispose();
			_comparisonWindowContext.Dispose();
			winFormsHost.Dispose();
		}
	}
}
