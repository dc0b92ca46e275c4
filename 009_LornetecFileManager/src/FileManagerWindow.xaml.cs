/*
 * Embeds the view model's Windows Forms form in this WPF window through winFormsHost and closes
 * the window whenever the view model raises CloseWindow. After a DPI change, it tells the web
 * frame host that it has moved. Disposal runs once: it unhooks the event, then disposes the view
 * model and the host.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using Lornetec.Utilities.NetFramework.Extensions;

namespace Lornetec.FileManager;

public sealed partial class FileManagerWindow : IAsyncDisposable
{
    private readonly FileManagerWindowViewModel _viewModel;
    private bool _isDisposed;

    public FileManagerWindow(FileManagerWindowViewModel viewModel)
    {
        InitializeComponent();

        // The view model is both the binding source and the value behind the ViewModel property.
        this.DataContext = _viewModel = viewModel;

        winFormsHost.Child = viewModel.Form;

        ViewModel.CloseWindow += ViewModelOnCloseWindow;
    }

    public FileManagerWindowViewModel ViewModel => _viewModel;

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
        // Background priority queues the notification behind the dispatcher's pending layout and
        // render work for the new DPI.
        Dispatcher.BeginInvoke(new Action(OnDpiChangedFinished), DispatcherPriority.Background);
    }

    private void OnDpiChangedFinished() => ViewModel.Host.NotifyHostMoved();

    private void ViewModelOnCloseWindow(object? sender, EventArgs e) => Close();

    public async ValueTask DisposeAsync()
    {
        // Repeated calls return at once, so the view model and host are disposed only once.
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        // The handler is unhooked first, so the view model can no longer close this window once
        // teardown has begun.
        ViewModel.CloseWindow -= ViewModelOnCloseWindow;
        ViewModel.Dispose();
        winFormsHost.Dispose();
        // All the work is synchronous, and the completed task only fits the async signature.
        await Task.CompletedTask;
    }
}
