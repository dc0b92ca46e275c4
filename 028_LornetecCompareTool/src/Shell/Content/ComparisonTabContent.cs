/*
 * Presents one comparison's WinForms browser form as native tab content, owning its
 * CompareWindowViewModel and disposing it when the tab closes. The base class builds the host
 * lazily through CreateHost, which passes the form to CefContentHost. The view model's EmitReady
 * is raised again with this content as sender. DisposeCore unsubscribes from it before disposing
 * the view model.
 */
using System;
using System.Windows.Forms;
using Lornetec.CompareTool.ComparisonDisplay;
using log4net;

namespace Lornetec.CompareTool.Shell.Content;

/// <summary>
/// A native comparison tab: the comparison's browser form, hosted in the tab.
/// </summary>
internal sealed class ComparisonTabContent : NativeTabContentBase
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ComparisonTabContent));

    /// <summary>
    /// The comparison id's string is the content name that log lines and the CreateHost exception
    /// use.
    /// </summary>
    public ComparisonTabContent(CompareWindowViewModel viewModel)
        : base(viewModel.ComparisonId.ToString(), Log)
    {
        ViewModel = viewModel;
        ViewModel.EmitReady += OnEmitReady;
    }

    public CompareWindowViewModel ViewModel { get; }

    public Utilities.NetStandard.ComparisonId ComparisonId => ViewModel.ComparisonId;

    public override TabKind Kind => TabKind.Unknown;

    public override Control? Form => ViewModel.Form;

    public override Lornetec.WebFrame.IWebFrameHost? BrowserHost => ViewModel.BrowserHost;

    public override bool DisposeOnClose => true;

    public event EventHandler? EmitReady;

    /// <summary>
    /// Sizes the form's client area to the expected container size; non-positive sizes are ignored.
    /// </summary>
    public void SetExpectedContainerSize(double width, double height)
    {
        // Skips a zero or negative width or height, and also a view model with no form.
        if (width <= 0 || height <= 0 || ViewModel.Form is not { } form)
        {
            return;
        }

        // Rounds before casting, so 799.6 becomes 800 instead of truncating to 799. Math.Round
        // rounds halves to even, so 800.5 gives 800.
        form.ClientSize = new System.Drawing.Size((int)Math.Round(width), (int)Math.Round(height));
    }

    public void ShowBrowserDevTools() => ViewModel.ShowBrowserDevTools();

    public void ToggleViewerDebugTools() => ViewModel.ToggleViewerDebugTools();

    public void Reload() => ViewModel.Reload();

    /// <summary>
    /// Runs on first Host access and throws when the view model has no form, since the host needs
    /// one to embed.
    /// </summary>
    protected override Avalonia.Controls.NativeControlHost CreateHost() =>
        CefContentHost.Create(
            Name,
            Form ?? throw new InvalidOperationException($"{Name}: CompareWindowViewModel.Form is null"),
            LogInfo,
            LogError);

    /// <summary>
    /// Unsubscribes before disposing, so nothing the view model raises during teardown reaches this
    /// content's listeners.
    /// </summary>
    protected override void DisposeCore()
    {
        ViewModel.EmitReady -= OnEmitReady;
        ViewModel.Dispose();
    }

    private void OnEmitReady(object? sender, EventArgs e) => EmitReady?.Invoke(this, e);
}
