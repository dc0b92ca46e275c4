/*
 * Shows the tenant's dialog in a modal window to open a file, save a file or sign in, then turns
 * the last accepted envelope into a QuaritraDialogResult. Open and Save resolve the configured
 * tenant URL first, while sign-in uses the URL the caller supplies. Each call builds bootstrap
 * HTML carrying the bridge script and a message policy bound to the tenant's scheme, host and
 * port. Sign-in reports update QuaritraSignInState while the dialog is open, and a succeeded
 * result marks the tenant signed in afterwards. Save also serves the local file at a per-call URL
 * on the tenant's host.
 */
using Lornetec.Dms.Quaritra;
using Lornetec.Dms.InputFile;
using Lornetec.Sweeper.UI.Shell.Dms.Dialogs;

namespace Lornetec.Sweeper.UI.Shell.Dms.QuaritraDialogs;

/// <summary>
/// Shell-side <see cref="IQuaritraDialogClient"/>. Builds the open / save
/// bootstrap, opens a modal <see cref="QuaritraDialogWindow"/>,
/// parses the result via
/// <see cref="QuaritraResultMapper"/>, and persists the signed-in flag
/// in <see cref="QuaritraSignInState"/>.
/// </summary>
internal sealed class ShellQuaritraDialogClient : IQuaritraDialogClient, IQuaritraSignIn
{
    /// <summary>
    /// This script is injected into the bootstrap. It posts only when the bridge object and its
    /// post function both exist, so without the bridge nothing is sent.
    /// </summary>
    private const string BridgeTransportScript =
        "var bridge = window.lornetecDialogBridge; if (bridge && typeof bridge.post === 'function') bridge.post(json);";

    private readonly Func<string> _tenantUrl;
    private readonly QuaritraSignInState _signInState;
    private readonly IDmsDialogBrowserSetup _browserSetup;
    /// <summary>
    /// When this is null, DefaultOpenExtensions supplies the open filter.
    /// </summary>
    private readonly IReadOnlyCollection<string>? _supportedExtensions;

    // Used when no supported extensions are configured.
    private static readonly string[] DefaultOpenExtensions =
    {
        "doc", "docx", "pdf", "ppt", "pptx", "xls", "xlsx", "rtf", "txt",
    };

    public ShellQuaritraDialogClient(
        Func<string> tenantUrl,
        QuaritraSignInState signInState,
        IDmsDialogBrowserSetup browserSetup,
        IReadOnlyCollection<string>? supportedExtensions = null)
    {
        _tenantUrl = tenantUrl;
        _signInState = signInState;
        _browserSetup = browserSetup;
        _supportedExtensions = supportedExtensions;
    }

    public QuaritraDialogResult Open()
    {
        var tenant = ResolveTenant();
        var result = ShowDialog(tenant, BuildOpenHtml(tenant),
            Culture.Shared.Quaritra_Dialog_OpenHeader);
        // Result is the tuple field, not a Task wait. ShowDialog has already blocked until the
        // window closed.
        return result.Result;
    }

    public QuaritraDialogResult Save(string filePath, string fileName)
    {
        var tenant = ResolveTenant();

        // N formats the GUID as 32 hex digits without hyphens, giving a different path for every
        // save. The window serves filePath at this URL at most once.
        var resource = new Uri(HostBase(tenant),
            $"/__lornetec-quaritra-output/{Guid.NewGuid():N}");

        var html = QuaritraBootstrapBuilder.BuildSave(
            tenant,
            Culture.Shared.Quaritra_Dialog_SaveTitle,
            fileName,
            resource,
            BridgeTransportScript,
            true);
        return ShowDialog(
                tenant,
                html,
                Culture.Shared.Quaritra_Dialog_SaveHeader,
                resource: new QuaritraDialogResource(resource, filePath))
            .Result;
    }

    /// <inheritdoc />
    public bool SignIn(Uri tenant)
    {
        var (result, signedIn) = ShowDialog(
            tenant,
            BuildOpenHtml(tenant),
            Culture.Shared.Quaritra_Dialog_SignInHeader,
            closeOnAuthenticated: true);

        // Returns true if any positive sign-in report arrived, even when the final result is
        // Cancelled. A later sign-out report does not clear reportedSignIn.
        return signedIn || result.Status == QuaritraDialogStatus.Succeeded;
    }

    private string BuildOpenHtml(Uri tenant)
    {
        return QuaritraBootstrapBuilder.BuildOpen(
            tenant,
            Culture.Shared.Quaritra_Dialog_OpenTitle,
            string.Empty,
            _supportedExtensions ?? DefaultOpenExtensions,
            BridgeTransportScript,
            true);
    }

    private Uri ResolveTenant()
    {
        var configured = _tenantUrl();
        // When TryNormalize returns null, InputFileException is thrown before any window opens.
        return QuaritraTenantUrl.TryNormalize(configured)
            ?? throw new InputFileException(
                Culture.Shared.Quaritra_TenantUrlNotConfigured);
    }
    
    /// <summary>
    /// Open the modal dialog and wait for it to close. The outcome is taken from the
    /// last message the policy accepted.
    /// </summary>
    private (QuaritraDialogResult Result, bool SignedIn) ShowDialog(
        Uri tenant,
        string html,
        string header,
        QuaritraDialogResource? resource = null,
        bool closeOnAuthenticated = false)
    {
        // Reports arrive from the bridge callback, so the flag is written with Interlocked and
        // read with Volatile.Read.
        var reportedSignIn = 0;
        // This local function shadows the instance method. The call below uses this. to reach the
        // two-argument overload, so the stored state follows every report.
        void RecordSignIn(bool signedIn)
        {
            if (signedIn)
                Interlocked.Exchange(ref reportedSignIn, 1);

            this.RecordSignIn(tenant, signedIn);
        }

        var hostBase = new Uri(tenant.GetLeftPart(UriPartial.Authority));
        var bridgeUrl = new Uri(hostBase, "/__lornetec-quaritra-host");
        // The sign-in types plus completed and error are accepted. completed and error end the
        // dialog, and cancel is handled as a cancellation.
        var policy = new DialogMessagePolicy(
            hostBase,
            acceptedTypes: new HashSet<string>(
                QuaritraBootstrapBuilder.SignInMessageTypes,
                StringComparer.Ordinal) { "completed", "error" },
            terminalTypes: new HashSet<string>(StringComparer.Ordinal)
                { "completed", "error" },
            cancellationTypes: new HashSet<string>(StringComparer.Ordinal)
                { "cancel" });
        // This call blocks until the window's collected envelopes are available. The host passes
        // the timeout into the factory.
        var messages = DmsDialogWindowHost.ShowDialog(
            "Renvobex 365",
            timeout => new QuaritraDialogWindow(
                bridgeUrl,
                html,
                header,
                policy,
                timeout,
                _browserSetup,
                resource,
                RecordSignIn,
                closeOnAuthenticated));
        // With no accepted envelopes the result is Cancelled with no files. Otherwise only the
        // last envelope is mapped, and earlier ones are ignored.
        var result = messages.Count == 0
            ? new QuaritraDialogResult(QuaritraDialogStatus.Cancelled, Array.Empty<QuaritraFileDescriptor>(), null)
            : QuaritraResultMapper.MapEnvelope(messages[^1], tenant);
        if (result.Status == QuaritraDialogStatus.Succeeded)
            _signInState.MarkSignedIn(tenant.AbsoluteUri);
        return (result, Volatile.Read(ref reportedSignIn) == 1);
    }

    internal void RecordSignIn(Uri tenant, bool signedIn)
    {
        if (signedIn)
            _signInState.MarkSignedIn(tenant.AbsoluteUri);
        else
            _signInState.MarkSignedOut(tenant.AbsoluteUri);
    }

    /// <summary>
    /// This is the same authority-only base used in ShowDialog, so the save URL shares the policy
    /// origin and the window's same-origin path check can match it.
    /// </summary>
    private static Uri HostBase(Uri tenant)
    {
        return new Uri(tenant.GetLeftPart(UriPartial.Authority));
    }
}
