/*
 * Hosts the view model's WinForms Form inside a WPF WindowsFormsHost. The host stays fully
 * transparent until the control's first Loaded event has been handled at Loaded dispatcher
 * priority, and only then is shown. The view model's EmitReady event is re-raised as this
 * control's own EmitReady. DisposeAsync unsubscribes from the view model, then disposes the view
 * model and the host, and repeated calls do nothing.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using Lornetec.DesktopCommunicationUtils;
using log4net;

namespace Lornetec.CompareTool.ComparisonDisplay;

public sealed partial class CompareView : System.Windows.Controls.UserControl, System.IAsyncDisposable
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(CompareView));

	private CompareWindowViewModel _viewModel;

	private bool _disposed;

	public event System.EventHandler EmitReady;

	public CompareView(CompareWindowViewModel viewModel)
	{
		InitializeComponent();
		// ViewModel must be set before AttachForm runs, because AttachForm dereferences it.
		base.DataContext = (ViewModel = viewModel);
		// Hidden here and made visible by ShowHost, which is queued from OnLoaded.
		winFormsHost.Opacity = 0.0;
		base.Loaded += OnLoaded;
		AttachForm();
	}

	public void SetExpectedContainerSize(double width, double height)
	{
		// Zero, negative or form-less calls are ignored; for example, 799.6 × 600.4 becomes a 800
		// × 600 client size.
		if (width > 0.0 && height > 0.0 && ViewModel.Form != null)
		{
			ViewModel.Form.ClientSize = new System.Drawing.Size((int)System.Math.Round(width), (int)System.Math.Round(height));
		}
	}

	private void OnLoaded(object sender, RoutedEventArgs a)
	{
		// Unsubscribing makes the reveal run only for the first Loaded event.
		base.Loaded -= OnLoaded;
		base.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(ShowHost));
	}

	private void AttachForm()
	{
		// Subscribing before ViewModel.OnLoaded means an EmitReady raised during that call is
		// already forwarded.
		ViewModel.EmitReady += OnViewModelEmitReady;
		winFormsHost.Child = ViewModel.Form;
		ViewModel.OnLoaded();
	}

	public CompareWindowViewModel ViewModel
	{
		get
		{
			return _viewModel;
		}
		private set
		{
			_viewModel = value;
		}
	}

	private void DevToolsButton_Click(object sender, RoutedEventArgs a)
	{
		ViewModel.ShowBrowserDevTools();
	}

	private void ReloadButton_Click(object sender, RoutedEventArgs a)
	{
		ViewModel.Reload();
	}

	private void ViewerDebugToolsButton_Click(object sender, RoutedEventArgs a)
	{
		ViewModel.ToggleViewerDebugTools();
	}

	public async ValueTask DisposeAsync()
	{
		if (!_disposed)
		{
			// Setting the flag first makes a second call skip all disposal steps.
			_disposed = true;
			ViewModel.EmitReady -= OnViewModelEmitReady;
			ViewModel.Dispose();
			winFormsHost.Dispose();
			await Task.Run(NoOperation);
		}
	}

	private void NoOperation()
	{
	}

	private void ShowHost()
	{
		winFormsHost.Opacity = 1.0;
	}

	private void OnViewModelEmitReady(object s, EventArgs a)
	{
		// The view model's original sender and args are passed through unchanged.
		EmitReady?.Invoke(s, a);
	}
}
