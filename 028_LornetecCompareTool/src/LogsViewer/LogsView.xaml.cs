/*
 * Hosts a Windows Forms control supplied by the view model inside a WPF control, and shows or
 * hides that host as the control's visibility changes and as it loads or unloads. Disposal runs
 * only once: it unhooks the three event handlers, then disposes the view model and the host, and
 * any later call returns at once.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using log4net;

namespace Lornetec.CompareTool.LogsViewer;

/// <summary>
/// Logs Viewer View
/// </summary>
public partial class LogsView : UserControl, IAsyncDisposable
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private bool _disposed;
    private readonly LogsViewModel _viewModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="LogsView"/> class.
    /// </summary>
    /// <param name="viewModel">
    /// The view model.
    /// </param>
    public LogsView(LogsViewModel viewModel)
    {
        this.InitializeComponent();
        this.DataContext = this._viewModel = viewModel;
        Logger.Info("LogsView created, assigning browser form");
        // The hosted form is created by the view model, not by this view.
        this.WinFormsHost.Child = viewModel.Form;
        this.IsVisibleChanged += this.OnIsVisibleChanged;
        this.Loaded += this.OnLoaded;
        this.Unloaded += this.OnUnloaded;
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is bool isVisible)
        {
            // Hidden rather than Collapsed, so the host keeps its layout space while not shown.
            this.WinFormsHost.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Loaded can fire again when the control is re-added, and the flag keeps a disposed host
        // from being shown.
        if (!this._disposed)
        {
            this.WinFormsHost.Visibility = Visibility.Visible;
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        this.WinFormsHost.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Gets the view model.
    /// </summary>
    public LogsViewModel ViewModel => this._viewModel;

    /// <inheritdoc />
    public ValueTask DisposeAsync()
    {
        if (this._disposed)
        {
            return default(ValueTask);
        }

        // The flag is set before teardown, so a repeated call or a later Loaded event does
        // nothing.
        this._disposed = true;

        this.IsVisibleChanged -= this.OnIsVisibleChanged;
        this.Loaded -= this.OnLoaded;
        this.Unloaded -= this.OnUnloaded;

        // Dispose browser views.
        this.ViewModel.Dispose();
        this.WinFormsHost.Dispose();
        return default(ValueTask);
    }
}
