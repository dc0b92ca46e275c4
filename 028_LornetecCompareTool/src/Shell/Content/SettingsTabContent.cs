using Avalonia.Controls;
using log4net;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.SettingsUi.Settings;
using ElraVan.Hosting.Avalonia;
using Lornetec.WebFrame;
using Lornetec.WebFrame.PreWarm;
using System.Windows.Forms;

namespace Lornetec.CompareTool.Shell.Content;

/// <summary>
/// Content adapter exposing the live <see cref="SettingsViewModel"/>. Identity is singleton
/// by design: Settings UI owns one webview, so reopening reveals the same instance. The
/// content is not disposed on close so the page survives being hidden and shown again.
/// </summary>
internal sealed class SettingsTabContent(SettingsViewModel viewModel) : NativeTabContentBase("Settings", Log)
{
    /// <summary>
    /// Nothing here disposes the view model, because DisposeOnClose is false and the same instance
    /// must come back when Settings is reopened.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(SettingsTabContent));

    private readonly SettingsViewModel _viewModel = viewModel;

    public override TabKind Kind => TabKind.Settings;

    public override System.Windows.Forms.Control? Form => _viewModel.Form;

    public override IWebFrameHost? BrowserHost => _viewModel.BrowserHost;

    /// <summary>
    /// Closing only hides the tab. The single settings webview and its page state stay alive for
    /// the next open.
    /// </summary>
    public override bool DisposeOnClose => false;

    /// <summary>
    ///     Forces the view model to redraw on re-presentation, so the WebView does not stay
    ///     blank until the user resizes.
    /// </summary>
    public override void OnBecameVisible()
    {
        // The redraw runs before the base notification, so the WebView is repainted by the time
        // the rest of the visibility handling runs.
        _viewModel.ForceRedraw();
        base.OnBecameVisible();
    }

    protected override NativeControlHost CreateHost()
    {
        // Form is only null if the view model was never initialized or claimed, so creating a host
        // at that point throws and does not embed an empty control.
        return CefContentHost.Create(
            Name,
            Form ?? throw new InvalidOperationException(
                "Settings: SettingsViewModel.Form is null"),
            LogInfo,
            LogError);
    }

    /// <summary>
    ///     Re-attaches the existing form if there is one; otherwise tries to claim the pre-warmed
    ///     CEF host so the embed shows no white-then-settings blink. A spent or missing token
    ///     falls back to a normal create.
    /// </summary>
    private void AttachOrCreateForm()
    {
        // An existing form means the webview is already built. Initializing again would create a
        // second webview.
        if (_viewModel.Form is not null)
        {
            Log.Info("Settings: re-attaching existing form");
            return;
        }

        if (_viewModel.HasPreWarmedToken)
        {
            PreWarmedHostToken? token = _viewModel.PreWarmedToken;
            // HasPreWarmedToken and PreWarmedToken are read separately, so the token can still be
            // null here and is checked again.
            if (token is not null)
            {
                bool claimed = token.TryClaim();
                // Latency is formatted with the invariant culture so log lines read the same on
                // every locale. It shows "n/a" when the token has no ready time.
                Log.Info($"Settings: pre-warm claim={claimed} ready={token.IsReady} " +
                         $"latencyMs={token.ReadyLatencyMs?.ToString("F0", System.Globalization.CultureInfo.InvariantCulture) ?? "n/a"}");
                // A failed claim falls through to Initialize, so a spent or already-taken token
                // still ends in a working form.
                if (claimed)
                {
                    return;
                }
            }
        }

        _viewModel.Initialize();
    }
}
