/*
 * WPF window whose host element shows the view model's WinForms form and which closes itself when
 * the view model raises CloseWindow. DisposeAsync runs only once: it unhooks that event, then
 * disposes the view model and the host.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ElraVan.WebHost.FileManager;

public sealed partial class FileManagerWindow : IAsyncDisposable
{
    private readonly FileManagerWindowViewModel _viewModel;

    private bool _isDisposing;


    public FileManagerWindow(FileManagerWindowViewModel viewModel)
    {
        InitializeComponent();

        // The view model becomes the DataContext, so the XAML's bindings read from it.
        this.DataContext = _viewModel = viewModel;

        this.winFormsHost.Child = viewModel.Form;

        this.ViewModel.CloseWindow += this.OnCloseWindow;
    }


    public FileManagerWindowViewModel ViewModel => _viewModel;


    private void OnCloseWindow(object? sender, EventArgs e)
    {
        this.Close();
    }

    public async ValueTask DisposeAsync()
    {
        // A repeat call returns at once, so the view model and host are disposed only once.
        if (_isDisposing)
        {
            return;
        }

        this._isDisposing = true;

        this.ViewModel.CloseWindow -= this.OnCloseWindow;
        this.ViewModel.Dispose();
        this.winFormsHost.Dispose();

        // There is no real async work here; awaiting a completed task only satisfies the async
        // signature.
        await Task.CompletedTask;
    }
}
