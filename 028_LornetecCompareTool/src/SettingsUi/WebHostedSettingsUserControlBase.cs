using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using log4net;

namespace Lornetec.CompareTool.SettingsUi;

/// <summary>
/// Base class for settings tabs that embed a web UI via WinForms control.
/// Provides shared mounting/unmounting logic and DPI handling.
/// </summary>
public abstract class WebHostedSettingsUserControlBase : UserControl
{
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Assigned only through SetWinFormsHost; until a derived class calls it, OnDpiChanged, Mount
    /// and Unmount all return without effect.
    /// </summary>
    private ClippingWindowsFormsHost _winFormsHost = null!;
    private IWebHostedSettingsViewModel _viewModel = null!;

    /// <summary>
    /// Log prefix for debugging (e.g., "SettingsWebUserControl" or "SearchAndClickSettingsControl").
    /// </summary>
    protected abstract string LogPrefix { get; }

    /// <summary>
    /// Sets the WinFormsHost from the derived class XAML.
    /// </summary>
    protected void SetWinFormsHost(ClippingWindowsFormsHost winFormsHost)
    {
        _winFormsHost = winFormsHost;
    }

    /// <summary>
    /// WPF sizes are in device-independent units while the hosted WinForms form works in physical
    /// pixels, so a monitor change needs the form resized.
    /// </summary>
    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);

        if (_winFormsHost is null)
            return;

        // Update form dimensions on DPI change
        if (_viewModel?.Form is not null && _winFormsHost.Height > 0)
        {
            var form = _viewModel.Form;
            // Only the height is rescaled here; for example a 500-unit host at 1.5 scale gives a
            // 750-pixel form. The width is left to the host.
            var targetHeight = (int)(_winFormsHost.Height * newDpi.DpiScaleY);
            form.Height = targetHeight;
            form.PerformLayout();
        }

        // Force redraw on DPI change - critical for dragging across monitors
        this.InvalidateMeasure();
        this.InvalidateArrange();
        this.InvalidateVisual();
        // Invalidating the WPF side alone does not repaint the web page, so the view model is
        // asked to redraw as well.
        _viewModel?.ForceRedraw();
    }

    public void SetViewModel(IWebHostedSettingsViewModel viewModel)
    {
        _viewModel = viewModel;
    }

    /// <summary>
    /// Mounts the view model's form to the host control. Called when the tab becomes visible.
    /// </summary>
    public void Mount()
    {
        // Mount is a silent no-op when either the view model or the host has not been supplied
        // yet.
        if (_viewModel is null || _winFormsHost is null)
            return;

        // Initialize runs on every Mount, so it is called again each time the tab becomes visible.
        _viewModel.Initialize();
        if (_viewModel.Form is not null)
        {
            // A white background avoids a differently coloured flash before the page paints.
            _viewModel.Form.BackColor = System.Drawing.Color.White;
            _winFormsHost.Child = _viewModel.Form;
        }
    }

    /// <summary>
    /// Unmounts the view model's form from the host control. Called when the tab is hidden.
    /// </summary>
    public void Unmount()
    {
        if (_winFormsHost is not null)
        {
            // Only the host's child is cleared; the form itself stays with the view model for
            // reuse.
            _winFormsHost.Child = null;
        }
    }
}
