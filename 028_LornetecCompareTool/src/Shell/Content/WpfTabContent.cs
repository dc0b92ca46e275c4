using System.Windows;
using System.Windows.Media;
using Avalonia.Controls;
using log4net;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.CompareSelector.DirectExportDialog;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.CompareTool.Keyboard;
using Lornetec.CompareTool.MvvmWizard.Controls;
using Lornetec.CompareTool.Responsive;
using ElraVan.Hosting.Avalonia;

namespace Lornetec.CompareTool.Shell.Content;

/// <summary>
/// Wraps a WPF <see cref="FrameworkElement"/> in a <see cref="WpfHwndHost"/>
/// so it can sit alongside (or replace) the active web embed in the shell's
/// content slot.
/// </summary>
/// <remarks>
/// Takes the element as an already-constructed object, handed over directly by
/// <see cref="WpfTabContentFactory"/>.
/// </remarks>
internal sealed class WpfTabContent : NativeTabContentBase
{
    private static readonly ILog SizingLog = LogManager.GetLogger(typeof(WpfTabContent));
    private readonly KeyboardCommandRegistry _keyboardRegistry;

    private readonly FrameworkElement _element;
    private WpfHwndHost? _hwndHost;
    /// <summary>
    /// This stays true once set. Nothing in this class resets it to false.
    /// </summary>
    private bool _isFrameOnScreen;
    /// <summary>
    /// This is a multicast delegate that gathers every action parked before the frame reaches the
    /// screen.
    /// </summary>
    private Action? _whenOnScreen;

    /// <summary>The <c>DynamicResource</c> key an <see cref="Element"/> exposes its surface colour under, if its theme has one.</summary>
    internal const string SurfaceBrushKey = "WhiteBrush";

    public override FrameworkElement Element => _element;

    public WpfTabContent(
        string name,
        FrameworkElement element,
        KeyboardCommandRegistry keyboardRegistry)
        : base(name, SizingLog)
    {
        ArgumentNullException.ThrowIfNull(element);
        _element = element;
        // The registry is not null-checked, unlike element, but CreateHost later dereferences it
        // for the key-up hook.
        _keyboardRegistry = keyboardRegistry;
    }

    /// <summary>
    /// Maps the shell content this host owns back to its display category, derived from the
    /// inner <see cref="Element"/>'s <c>DataContext</c>.
    /// </summary>
    public override TabKind Kind
    {
        get
        {
            switch (Element.DataContext)
            {
                // The step name is matched as a literal string, so renaming a wizard step silently
                // sends that step to the CompareSelector default.
                case CompareWizardViewModel wizard:
                    // Compare wizard is multiplexed via its CurrentStep — the progress page
                    // and the direct-export flow have their own ViewModels reached from the
                    // wizard, but share this host, so step name is the only reliable signal.
                    return wizard.CurrentStep?.Name switch
                    {
                        "ComparisonProgress" => ClassifyProgress(wizard.CurrentStep?.UnderlyingDataContext),
                        "DirectExport" => TabKind.DirectExport,
                        _ => TabKind.CompareSelector,
                    };
                // A progress view model can also be the DataContext directly, without the wizard
                // around it, and it is classified the same way.
                case ComparisonProgressWizardStepViewModel progress:
                    return ClassifyProgress(progress);
                case DirectExportStepViewModel:
                    return TabKind.DirectExport;
                // Any other DataContext, including null, is treated as the compare selector.
                default:
                    return TabKind.CompareSelector;
            }
        }
    }

    /// <summary>
    /// Splits the shared compare-progress host by which ViewModel actually runs the comparison,
    /// so a bulk run and a single compare land in their own views instead of competing for one.
    /// </summary>
    private static TabKind ClassifyProgress(object? progressStepDataContext) =>
        (progressStepDataContext as ComparisonProgressWizardStepViewModel)?.ComparisonProgressViewModel
            is MultipleComparisonProgressViewModel
                ? TabKind.BulkComparing
                : TabKind.Comparing;

    /// <summary>
    /// Disposal also reaches the element's view model through DisposeCore.
    /// </summary>
    public override bool DisposeOnClose => true;

    /// <summary>
    /// Forces an island repaint when the host moves, so the moved content is
    /// redrawn instead of staying stuck until the next drag event.
    /// </summary>
    public override void NotifyHostMoved() => InvalidateWpfRenderSurface();

    /// <summary>
    /// Repaints the island and logs its layout state at the moment of presentation.
    /// </summary>
    public override void OnPresented()
    {
        // The repaint comes before the log so the logged state follows the redraw request. Before
        // CreateHost runs, both calls do nothing.
        InvalidateWpfRenderSurface();
        LogMeasureState("presented");
    }

    /// <summary>
    /// Defers the content form's first show to the host window's first
    /// present, so the content's first measure runs with the host's true
    /// width; see <see cref="INativeTabContent.DefersFirstShow"/>.
    /// </summary>
    public override bool DefersFirstShow => true;

    /// <summary>
    /// Marks the frame as on screen and runs every action parked by <see cref="WhenOnScreen"/>.
    /// One-shot: the pending actions are cleared before they run.
    /// </summary>
    public override void OnFrameOnScreen()
    {
        _isFrameOnScreen = true;
        // The delegate is detached before it is invoked, so an action that calls WhenOnScreen
        // again runs right away and is not re-queued, and each action runs once.
        var pending = _whenOnScreen;
        _whenOnScreen = null;
        pending?.Invoke();
    }

    /// <summary>
    /// Runs <paramref name="action"/> once this content's frame is on screen —
    /// immediately if it already is, otherwise when <see cref="OnFrameOnScreen"/> fires.
    /// Callers must treat deferral as best-effort.
    /// </summary>
    public void WhenOnScreen(Action action)
    {
        // This is not synchronized, so it assumes callers and OnFrameOnScreen run on the same
        // thread.
        if (_isFrameOnScreen)
        {
            action();
            return;
        }

        _whenOnScreen += action;
    }

    private System.Nullable<System.Windows.Media.Color> SurfaceColor()
    {
        // TryFindResource walks up the element's resource and application scopes, so a brush
        // defined anywhere above the element counts.
        if (Element.TryFindResource(SurfaceBrushKey) is SolidColorBrush surface)
        {
            return surface.Color;
        }

        SizingLog.Warn($"[{Name}] no {SurfaceBrushKey} in the theme; the island shows black where WPF has not drawn");
        // Returning null leaves the host's first background to its own default, which the warning
        // above calls black.
        return default;
    }

    protected override NativeControlHost CreateHost()
    {
        // The host is stored so that repaint and measure logging can reach it later. Both do
        // nothing until this has run.
        return _hwndHost = new WpfHwndHost(
            Name,
            Element,
            LogInfo,
            LogError,
            // The host offers (key, control, alt, shift); the handler takes shift before alt.
            onUnhandledKey: (key, control, alt, shift) => HandlePreviewKeyDown(key, control, shift, alt),
            onIslandCreated: () => LogMeasureState("created"),
            surface: SurfaceColor(),
            onKeyUp: _keyboardRegistry.NoteKeyUp);
    }

    protected override void DisposeCore()
    {
        // Dispose the content's view model if it is disposable.
        if (Element.DataContext is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }

    private void InvalidateWpfRenderSurface() => _hwndHost?.Repaint();

    /// <summary>
    /// Logs the island's dpi, responsive size class and scope size at the given lifecycle moment.
    /// </summary>
    private void LogMeasureState(string moment)
    {
        // Logging is skipped until the host exists, because the dpi and island root come from it.
        if (_hwndHost is not { } host)
        {
            return;
        }

        var container = host.IslandRoot as FrameworkElement;
        // Both Responsive parts are needed because the Responsive namespace and the Responsive
        // type inside it share a name.
        var sizeClass = container is null ? default(Responsive.Responsive.SizeClass?) : Responsive.Responsive.GetScopeSizeClass(container);

        SizingLog.Info($"[{Name}] island {moment} {host.DescribeDpi()} " +
                       $"sizeClass={sizeClass?.ToString() ?? "unset"} " +
                       $"scope={container?.ActualWidth:0}x{container?.ActualHeight:0}");
    }

    private bool HandlePreviewKeyDown(System.Windows.Forms.Keys key, bool control, bool shift, bool alt) =>
        _keyboardRegistry.TryHandleKeyDown(new KeyCombination(key, control, shift, alt));
}
